/*
 * Owns the GPU textures used to compute distributions: a working texture array and a single-layer
 * final texture, each with a view. Both textures are R32_Float and usable as sampled or storage.
 * Update chooses a resolution and layer count, either from a given pipeline or from every active
 * biome filter, and recreates all four resources only when the working texture no longer matches.
 * Release disposes them and clears the references.
 */
using Veldrid;
using static WorldCreator3.WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Settings.Distributions;

public class DistributionResources
{
 private static TerrainBase TerrainBase => WorldCreator.Properties.TerrainBase;
 private static BiomeSettings BiomeSettings => WorldCreator.Properties.BiomeSettings;

 public Texture WorkingTexture { get; private set; }
 public Texture FinalTexture { get; private set; }
 public TextureView WorkingTextureView { get; private set; }
 public TextureView FinalTextureView { get; private set; }

 /// <summary> Updates the distribution working and final textures to match the current biomes
 /// </summary>
 /// <returns>Returns true if the distribution textures have been updated</returns>
 public bool Update(FilterDistributionPipeline pipeline = null)
 {
  // The count starts at 1 and is combined with Max in both branches, which keeps it at one layer
  // or more.
  var workingTextureCount = 1;
  StoreVector2<uint> resolution;
  if (pipeline != null)
  {
   resolution = TerrainBase.GetFinalTerrainResolution();
   workingTextureCount = pipeline.MaxWorkingTextures.Max(1);
  }
  else
  {
   var levelStep = 0;
   foreach (var filterTuple in BiomeSettings.GetActiveFilterProperties())
   {
    if (filterTuple.Item1.Settings.Filter == null)
     continue;

    // Each filter's pipeline is set from the tuple's second item and the root distribution (null
    // when there is no Distribution) before MaxWorkingTextures is read, so the count reflects the
    // current setup.
    filterTuple.Item1.Settings.Filter.DistributionPipeline.Set(filterTuple.Item2,
     filterTuple.Item1.Distribution?.RootDistribution);
    workingTextureCount = filterTuple.Item1.Settings.Filter.DistributionPipeline.MaxWorkingTextures.Max(workingTextureCount);
    levelStep = filterTuple.Item1.Settings.Filter.GetHighestLevelStep().Max(levelStep);
   }

   // The highest step across filters is capped at the terrain's step count. For example, filters
   // at steps 3 and 5 with StepCount 4 resolve to step 4.
   levelStep = levelStep.Min(TerrainBase.StepCount);
   resolution = TerrainBase.GetTerrainResolutionFromStep(levelStep);
  }

  // Only the working texture is checked, because the final texture is always recreated alongside
  // it at the same resolution. A match returns false without touching anything.
  if (WorkingTexture != null && WorkingTexture.Width == resolution.X && WorkingTexture.Height == resolution.Y &&
      WorkingTexture.ArrayLayers == workingTextureCount)
   return false;


  var graphics = Renderer.Graphics;
  // Waiting for idle keeps the old textures from being disposed while submitted GPU work may still
  // use them.
  graphics.WaitForIdle();

  // Each view is disposed before the texture it was created from.
  WorkingTextureView?.Dispose();
  WorkingTexture?.Dispose();
  FinalTextureView?.Dispose();
  FinalTexture?.Dispose();

  WorkingTexture = graphics.ResourceFactory.CreateTexture(
   TextureDescription.Texture2D(resolution.X, resolution.Y, 1, (uint)workingTextureCount, PixelFormat.R32_Float,
    TextureUsage.Sampled | TextureUsage.Storage));
  FinalTexture = graphics.ResourceFactory.CreateTexture(
   TextureDescription.Texture2D(resolution.X, resolution.Y, 1, 1, PixelFormat.R32_Float,
    TextureUsage.Sampled | TextureUsage.Storage));
  WorkingTextureView = graphics.ResourceFactory.CreateTextureView(WorkingTexture);
  FinalTextureView = graphics.ResourceFactory.CreateTextureView(FinalTexture);

  WorkingTexture.Name = "DistributionWorkingTexture";
  WorkingTextureView.Name = "DistributionWorkingTextureView";
  FinalTexture.Name = "DistributionFinalTexture";
  FinalTextureView.Name = "DistributionFinalTextureView";
  return true;
 }

 public void Release()
 {
  // Clearing the references after disposal makes the next Update fail its match check and rebuild
  // every resource.
  var graphics = Renderer.Graphics;
  WorkingTextureView?.Dispose();
  WorkingTexture?.Dispose();
  FinalTextureView?.Dispose();
  FinalTexture?.Dispose();
  WorkingTexture = null;
  WorkingTextureView = null;
  FinalTexture = null;
  FinalTextureView = null;
 }
}
