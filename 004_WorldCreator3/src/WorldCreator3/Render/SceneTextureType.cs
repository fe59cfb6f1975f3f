using WorldCreator3.Settings;

namespace WorldCreator3.Render;

/// <summary>
/// The texture slots the scene packs for each material layer. The material maps take the value of
/// the ImportTextureType of the same name, because GetTextureType casts one to the other.
/// </summary>
public enum SceneTextureType
{
	Albedo = (int)ImportTextureType.Albedo,
	Roughness = (int)ImportTextureType.Roughness,
	Normal = (int)ImportTextureType.Normal,
	AmbientOcclusion = (int)ImportTextureType.AmbientOcclusion,
	Displacement = (int)ImportTextureType.Displacement,
	Gradient,
	GradientWeight,
}
