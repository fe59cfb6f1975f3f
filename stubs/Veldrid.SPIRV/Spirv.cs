// Stand-in for Veldrid.SPIRV (not served by any registry): there is no shader compiler. Shaders are
// created from whatever bytes they are given, except that a vertex/fragment pair with a missing
// (empty) stage is refused as the real cross-compiler refuses it, GLSL "compilation" hands back the
// source text's bytes unchanged, and reflection finds no vertex inputs and no resource sets.
using System.Text;

namespace Veldrid.SPIRV
{
	public class CrossCompileOptions
	{
		public bool FixClipSpaceZ, InvertVertexOutputY;

		public CrossCompileOptions(bool fixClipSpaceZ, bool invertVertexOutputY)
		{
			FixClipSpaceZ = fixClipSpaceZ;
			InvertVertexOutputY = invertVertexOutputY;
		}
	}

	public enum CrossCompileTarget { HLSL, GLSL, ESSL, MSL }

	public class GlslCompileOptions
	{
		public static GlslCompileOptions Default => new GlslCompileOptions();
	}

	public class SpirvCompilationResult
	{
		public byte[] SpirvBytes { get; }
		internal SpirvCompilationResult(byte[] bytes) => SpirvBytes = bytes;
	}

	public class SpirvReflection
	{
		public VertexElementDescription[] VertexElements { get; } = Array.Empty<VertexElementDescription>();
		public ResourceLayoutDescription[] ResourceLayouts { get; } = Array.Empty<ResourceLayoutDescription>();
	}

	public class VertexFragmentCompilationResult
	{
		public SpirvReflection Reflection { get; } = new SpirvReflection();
	}

	public static class SpirvCompilation
	{
		public static SpirvCompilationResult CompileGlslToSpirv(string sourceText, string fileName, ShaderStages stage, GlslCompileOptions options)
			=> new SpirvCompilationResult(Encoding.UTF8.GetBytes(sourceText));

		public static VertexFragmentCompilationResult CompileVertexFragment(byte[] vsBytes, byte[] fsBytes, CrossCompileTarget target, CrossCompileOptions options)
			=> new VertexFragmentCompilationResult();
	}

	public static class ResourceFactoryExtensions
	{
		public static Shader[] CreateFromSpirv(this ResourceFactory factory, ShaderDescription vertexShaderDescription, ShaderDescription fragmentShaderDescription, CrossCompileOptions options)
			=> vertexShaderDescription.ShaderBytes is not { Length: > 0 } || fragmentShaderDescription.ShaderBytes is not { Length: > 0 }
				? throw new ArgumentException("A missing shader stage has no module to cross-compile.")
				: new[] { factory.CreateShader(vertexShaderDescription), factory.CreateShader(fragmentShaderDescription) };

		public static Shader CreateFromSpirv(this ResourceFactory factory, ShaderDescription computeShaderDescription, CrossCompileOptions options)
			=> factory.CreateShader(computeShaderDescription);
	}
}
