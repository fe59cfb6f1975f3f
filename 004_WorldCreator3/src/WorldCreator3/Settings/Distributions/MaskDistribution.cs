/*
 * Keeps a single-channel float mask texture on the GPU for a distribution, plus an optional
 * reference copy, and moves their contents between GPU textures and plain float arrays so they can
 * be saved and restored. Unload reads both textures back into arrays. Load and Update rebuild the
 * textures from those arrays through staging textures, and the Data property gives JSON a live
 * readback of the mask. RebuildReference and ResetFromReference copy between the mask and its
 * reference, and GetLogic emits a shader line that samples the mask. The nested editor controls
 * build the edit panel, attach the scene's mask editor to this distribution, and detach it when
 * the selection changes or the panel is removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Annotations;
using SortableList;
using Markers;
using Newtonsoft.Json;
using SeedContracts;
using Veldrid;
using Vulkan;
using WorldCreator3.Render;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;

namespace WorldCreator3.Settings.Distributions;

using Properties = WorldCreator3.Properties;

[Label("maskdistribution")]
public class MaskDistribution : DistributionProperty, IDistributionData
{
    /// <summary>
    /// Each value is an exponent, not a pixel count: the side length is 1 &lt;&lt; value, so
    /// Resolution_1024 = 10 because 1 &lt;&lt; 10 = 1024.
    /// </summary>
    public enum MaskResolution
    {
        Resolution_512 = 9,
        Resolution_1024 = 10,
        Resolution_2048 = 11,
        Resolution_4096 = 12,
    }

    /// <summary>
    /// Exposes the integer Resolution as an enum so the editor panel can find this property by name
    /// and show it as a list. Setting it only changes the number; the textures take the new size on
    /// the next Update.
    /// </summary>
    public MaskResolution TextureResolution
    {
        get => (MaskResolution)Resolution;
        set => Resolution = (int)value;
    }

    /// <summary>
    /// The dimensions of the textures are 2^Resolution squared.
    /// </summary>
    public int Resolution;
    /// <summary>
    /// The dimensions of the textures are 2^Resolution squared.
    /// </summary>
    public int ReferenceResolution;

    /// <summary>
    /// Holds the data for loading, which forms a bridge between the GPU textures and the serializable properties.
    /// </summary>
    private float[] loadData;
    /// <summary>
    /// Counterpart of loadData for the reference mask. Unload fills it, and Update turns it into a
    /// new ReferenceMask and then clears it.
    /// </summary>
    private float[] referenceLoadData;

    /// <summary>
    /// The Mask Texture.
    /// </summary>
    [JsonIgnore]
    public Texture Mask { get; private set; }
    /// <summary>
    /// The Reference Mask.
    /// </summary>
    [JsonIgnore]
    public Texture ReferenceMask { get; private set; }

    /// <summary>
    /// The getter does a blocking GPU readback of Mask on every access and returns null when there
    /// is no mask. The setter only stores the array; it is uploaded when a later Load or Update
    /// creates the mask.
    /// </summary>
    public float[] Data
    {
        get => GetData(Mask);
        set => loadData = value;
    }

    /// <summary>
    /// Carries no data of its own. Its custom control attribute makes the property panel call
    /// EditorControls.Editor to build the mask editing UI.
    /// </summary>
    [JsonIgnore] 
    [CustomControl("Editor", typeof(EditorControls), nameof(EditorControls.Editor), true, PropertyChangedType = PropertyChangedType.Dynamic)]
    [Marker]
    public object Edit { get; set; }

    [JsonIgnore] public bool Created { get; private set; }

    /// <summary>
    /// One texture per distribution, matching what GetTextures yields and what GetLogic indexes.
    /// </summary>
    public int TextureCount => 1;

    /// <summary>
    /// Both exponents default to 10, which gives 1024 x 1024 textures.
    /// </summary>
    public MaskDistribution()
    {
        Resolution = 10;
        ReferenceResolution = 10;
    }

    /// <summary>
    /// Produces the shader statement that writes the mask sample into $input.m. The index comes
    /// from GetTextureIndex for this distribution's single texture and selects the entry in the
    /// masks array.
    /// </summary>
    public override string GetLogic()
    {
        int index = GetTextureIndex(0, TextureCount);
        return $"$input.m = raster(masks, {index});";
    }

    /// <summary>
    /// Sets the reference textures to reference mask with given resolution.
    /// </summary>
    /// <param name="reference">Reference mask to switch to.</param>
    /// <param name="res">Reference resolution to switch to.</param>
    public void SetReference(Texture reference, int res)
    {
        ReferenceMask = reference;
        ReferenceResolution = res;
    }

    public void SetMask(Texture mask)
    {
        // Assigning the texture that is already set must return early, or the dispose below would
        // destroy the texture being kept.
        if (Mask == mask) return;
        GraphicsDevice gd = WorldCreator.Renderer.Graphics;
        // Waits for the device to go idle so that no submitted command still uses the old mask
        // when it is disposed.
        gd.WaitForIdle();
        Mask?.Dispose();
        Mask = mask;
    }

    /// <summary>
    /// Updates the underlying textures.
    /// </summary>
    /// <param name="cl">Command List to use for updating.</param>
    /// <param name="overrideCreate">True to always create textures.</param>
    public void Update(CommandList cl, bool overrideCreate = false)
    {
        // Remembers whether the caller had the list recording, so that after the flushes and
        // temporary submissions below the list can be reopened in the same state.
        bool began = cl.CommandBufferBegun;
        GraphicsDevice gd = WorldCreator.Renderer.Graphics;
        // Unless creation is forced or Created is set, an existing mask is released once pending
        // commands on this list have finished.
        if (!overrideCreate && !Created)
        {
            // Delete resources if not used.
            if (Mask != null)
            {
                WorldCreator.Renderer.FlushCommandsAndWait(cl, began);
                Mask.Dispose();
                Mask = null;
            }
        }
        else
        {
            // Side length from the exponent: Resolution 11 gives 1u << 11 = 2048.
            uint maskSize = 1u << Resolution;
            // The texture is rebuilt when it is missing or when TextureResolution changed its
            // size; for example, a 1024 mask with Resolution set to 11 fails the 2048 width check.
            if (Mask == null || Mask.Width != maskSize)
            {
                WorldCreator.Renderer.FlushCommandsAndWait(cl, began);
                Mask?.Dispose();
                Texture mask = gd.ResourceFactory.CreateTexture(new TextureDescription(maskSize, maskSize, 1, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
                mask.Name = "Distribution_Mask";
                // This is reached only when there was no mask before. When resizing, Mask still
                // points at the old, disposed texture here, so this branch is skipped and the new
                // texture gets no upload.
                if (Mask == null)
                {
                    Texture stagingTex = gd.ResourceFactory.CreateTexture(new TextureDescription(maskSize, maskSize, 1, 1, 1, PixelFormat.R32_Float, TextureUsage.Staging, TextureType.Texture2D));
                    stagingTex.Name = "Distribution_MaskStaging";

                    MappedResource map = gd.Map(stagingTex, MapMode.Write);
                    // Four bytes per R32_Float texel, so 1024 x 1024 needs 4,194,304 bytes. The
                    // array starts zeroed, which leaves the mask empty when there is no stored
                    // data.
                    byte[] data = new byte[(int) (maskSize * maskSize) * 4];
                    if (loadData != null)
                    {
                        // The stored array must hold exactly maskSize² floats. Otherwise the error
                        // is logged and zeros are uploaded. loadData is cleared in both cases, so
                        // stored data is applied only once.
                        if (loadData.Length * 4 == data.Length) Buffer.BlockCopy(loadData, 0, data, 0, data.Length);
                        else Logger.Log("Stored mask differs in length.", LogType.Error);
                        loadData = null;
                    }

                    Marshal.Copy(data, 0, map.Data, data.Length);
                    gd.Unmap(stagingTex);

                    // The upload is submitted and waited on at once so the staging texture can be
                    // disposed safely. Afterwards the list is reopened only if the caller had it
                    // recording.
                    if (!began) cl.Begin();
                    cl.CopyTexture(stagingTex, mask);
                    cl.End();
                    WorldCreator.Renderer.Graphics.SubmitCommands(cl);
                    gd.WaitForIdle();
                    stagingTex.Dispose();
                    if (began) cl.Begin();
                }
                Mask = mask;
            }
            
            // The reference is recreated at the current maskSize, not at ReferenceResolution.
            // Stored reference data of a different length fails the check below, is logged, and is
            // replaced by zeros.
            if (referenceLoadData != null)
            {
                // Old reference was loaded from file, recalculate the actual reference.
                WorldCreator.Renderer.FlushCommandsAndWait(cl, began);

                ReferenceMask?.Dispose();

                Texture reference = gd.ResourceFactory.CreateTexture(new TextureDescription(
                    maskSize, maskSize, 1, 1, 1,
                    PixelFormat.R32_Float, TextureUsage.Sampled, TextureType.Texture2D));
                Texture stagingTex = gd.ResourceFactory.CreateTexture(new TextureDescription(
                    maskSize, maskSize, 1, 1, 1,
                    PixelFormat.R32_Float, TextureUsage.Staging, TextureType.Texture2D));
                reference.Name = "Distribution_Reference";
                stagingTex.Name = "Distribution_ReferenceStaging";

                MappedResource map = gd.Map(stagingTex, MapMode.Write);
                byte[] data = new byte[(int)(maskSize * maskSize) * 4];
                if (referenceLoadData != null)
                {
                    if (referenceLoadData.Length * 4 == data.Length) Buffer.BlockCopy(referenceLoadData, 0, data, 0, data.Length);
                    else Logger.Log("Stored mask differs in length.", LogType.Error);
                    referenceLoadData = null;
                }

                Marshal.Copy(data, 0, map.Data, data.Length);
                gd.Unmap(stagingTex);

                if (!began) cl.Begin();
                cl.CopyTexture(stagingTex, reference);
                cl.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(cl);
                gd.WaitForIdle();
                stagingTex.Dispose();
                if (began) cl.Begin();
                ReferenceMask = reference;
            }
        }
    }

    /// <summary>
    /// Rebuilds only when there is pending mask data, and forces creation so the data is uploaded
    /// even while Created is false.
    /// </summary>
    public override void Load(CommandList cl)
    {
        if (loadData != null)
            Update(cl, true);
    }

    /// <summary>
    /// Reads both textures back into arrays so that Load or Update can recreate them later. A
    /// missing texture gives a null array, which leaves nothing to restore.
    /// </summary>
    public override void Unload()
    {
        loadData = GetData(Mask);
        referenceLoadData = GetData(ReferenceMask);
    }

    /// <summary>
    /// Copies all textures to their reference counter part.
    /// </summary>
    /// <param name="cl">Command List to use for updating.</param>
    public void RebuildReference(CommandList cl)
    {
        // Replaces the reference with a GPU copy of the current mask, made with the given command
        // list. Mask must not be null here.
        ReferenceMask?.Dispose();
        ReferenceMask = Mask.Copy(cl);
        ReferenceResolution = Resolution;
    }

    /// <summary>
    /// Copies all textures from their reference counterpart.
    /// </summary>
    /// <param name="cl">Command List to use for updating.</param>
    public void ResetFromReference(CommandList cl)
    {
        // If the sizes differ, Resolution takes the reference's value and Update recreates Mask at
        // that size, so the copy below is between textures of equal size.
        if (ReferenceResolution != Resolution)
        {
            // Update resolution if not the same, causing textures to be recreated.
            Resolution = ReferenceResolution;
            Update(cl);
        }
        // Update the current textures with the reference values.
        cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);
        cl.CopyTexture(ReferenceMask, Mask);
        cl.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.ComputeShader);
    }

    /// <summary>
    /// Blocking readback: copies t into a staging texture with the same layout using a separate
    /// command list, waits, maps it and copies Width × Height floats. For a 1024 texture that is
    /// 1,048,576 values. A null texture gives null.
    /// </summary>
    public float[] GetData(Texture t)
    {
        if (t == null) return null;
        GraphicsDevice gd = WorldCreator.Renderer.Graphics;
        TextureDescription desc = new TextureDescription(t.Width, t.Height, t.Depth, t.MipLevels, t.ArrayLayers,
            t.Format, TextureUsage.Staging, TextureType.Texture2D);
        Texture staging = gd.ResourceFactory.CreateTexture(desc);
        CommandList cl = gd.ResourceFactory.CreateCommandList();
        // The first idle wait lets earlier work on t finish before the copy is recorded. The
        // second wait makes sure the staging texture holds the copy before it is mapped.
        gd.WaitForIdle();
        cl.Begin();
        cl.CopyTexture(t, staging);
        cl.End();
        gd.SubmitCommands(cl);
        gd.WaitForIdle();

        float[] result = new float[(int)(t.Width * t.Height)];
        MappedResource mapped = gd.Map(staging, MapMode.Read);
        Marshal.Copy(mapped.Data, result, 0, result.Length);
        gd.Unmap(staging);

        staging.Dispose();
        cl.Dispose();

        return result;
    }

    /// <summary>
    /// Yields nothing while no mask texture exists.
    /// </summary>
    public IEnumerable<Texture> GetTextures()
    {
        if (Mask != null)
            yield return Mask;
    }

    /// <summary>
    /// Holds the methods that the CustomControl attribute on Edit refers to by name.
    /// </summary>
    static class EditorControls
    {
        /// <summary>
        /// Builds the MaskEditor's own properties from its type, then adds two button rows. The
        /// rotate and mirror buttons act on mouse down; Clear, Fill and Import act on click.
        /// </summary>
        private static void BuildUI(MaskEditor editor, Control c)
        {
            UIBuilder.BuildUI(c, typeof(MaskEditor), null, new UIPropertyInfo(() => WorldCreator.SceneView.MaskEditor));
            Control line = c.AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Shrink, VerticalLayoutMode = LayoutMode.Absolute, AbsoluteHeight = 15, HorizontalAlignment = 0, Margin = new Margin(0, 10, 0, 0) });
            {
                Control rot90Neg = line.AddGet(new Control() { StyleName = "Button", Text = Properties.Strings.Button_CustomBaseShape_RotateNeg90, HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Fill, AbsoluteWidth = 70 });
                rot90Neg.OnMouseDown += (co, e) => editor.RotateLeft();
                Control rot90Pos = line.AddGet(new Control() { StyleName = "Button", Text = Properties.Strings.Button_CustomBaseShape_RotatePos90, HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Fill, AbsoluteWidth = 80, Margin = new Margin(5, 0, 0, 0) });
                rot90Pos.OnMouseDown += (co, e) => editor.RotateRight();
                Control flipY = line.AddGet(new Control() { StyleName = "Button", Text = $"{Properties.Strings.Word_Mirror_Verb} {Properties.Strings.Abbreviation_X_Coordinate}", HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Fill, AbsoluteWidth = 80, Margin = new Margin(5, 0, 0, 0) });
                flipY.OnMouseDown += (co, e) => editor.FlipX();
                Control flipZ = line.AddGet(new Control() { StyleName = "Button", Text = $"{Properties.Strings.Word_Mirror_Verb} {Properties.Strings.Abbreviation_Y_Coordinate}", HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Fill, AbsoluteWidth = 80, Margin = new Margin(5, 0, 0, 0) });
                flipZ.OnMouseDown += (co, e) => editor.FlipZ();
            }
            Control line2 = c.AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Shrink, VerticalLayoutMode = LayoutMode.Absolute, AbsoluteHeight = 20, HorizontalAlignment = 0, Margin = new Margin(0, 25, 0, 0) });
            {
                Control clear = line2.AddGet(new Control() { StyleName = "Button", Text = Properties.Strings.Word_Clear, HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Fill, AbsoluteWidth = 110 });
                clear.OnClick += (co, e) => editor.Clear();
                Control fill = line2.AddGet(new Control() { StyleName = "Button", Text = Properties.Strings.Word_Fill_BinaryTags, HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Fill, AbsoluteWidth = 110, Margin = new Margin(15, 0, 0, 0) });
                fill.OnClick += (co, e) => editor.Fill();
                Control import = line2.AddGet(new Control() { StyleName = "Button", Text = Properties.Strings.Word_Import_Verb, HorizontalLayoutMode = LayoutMode.Absolute, VerticalLayoutMode = LayoutMode.Fill, AbsoluteWidth = 110, Margin = new Margin(15, 0, 0, 0) });
                import.OnClick += (co, e) =>
                {
                    // MaskImportFolder is passed by ref as the dialog's folder, and the dialog is
                    // filtered to the listed image extensions. Only on success does the editor
                    // import the file and the file's directory get stored in LastMaskImportFolder.
                    if (FileDialog.OpenFile(ref WorldCreator.User.MaskImportFolder, out string path, new FileDialog.Filter(Properties.Strings.Word_ImageFile_Noun, "png", "tif", "hdr", "tga", "jpg", "bmp", "gif")))
                    {
                        editor.Import(path);
                        WorldCreator.User.LastMaskImportFolder = System.IO.Path.GetDirectoryName(path);
                    }
                };
            }
        }

        /// <summary>
        /// Builds the mask panel from two rows whose Enabled flags swap. isClosed holds the
        /// Edit/Close toggle and is enabled when a mask exists. isOpen holds the Edit button and
        /// the resolution selector and is enabled when there is no mask. Opening is registered as
        /// an undoable action.
        /// </summary>
        public static void Editor(UI.Control container)
        {
            IUIDataInfo info = container.GetFirstDataFunction();
            MaskDistribution distrib = info.GetObject() as MaskDistribution;

            container.Clear();
            Control isClosed = container.AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal, Enabled = distrib.Mask != null });
            Control close = isClosed.AddGet(new Control() { Name = "Close", Text = Properties.Strings.Word_Edit_Verb, LayoutMode = LayoutMode.Content, StyleName = "Button" });
            isClosed.AddGet(new Control() { LayoutMode = LayoutMode.Fill });
            Control isOpen = container.AddGet(new Control() { LayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal, Enabled = distrib.Mask == null });
            Control open = isOpen.AddGet(new Control() { Name = "Open", Text = Properties.Strings.Word_Edit_Verb, LayoutMode = LayoutMode.Content, StyleName = "Button" });
            Control maskData = container.AddGet(new Control() { LayoutDirection = LayoutDirection.Vertical, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink });

            open.OnClick += (c, e) =>
            {
                WorldCreator.DeferAction(() =>
                {
                    // After layout, scrolls the nearest scrollable ancestor so the container's
                    // bottom plus 5 px is in view, and never scrolls back up. Example: offset 100,
                    // container bottom 600, view bottom 550 gives 100 + 600 + 5 - 550 = 155.
                    UI.Control sv = container.FindParent(c => c.VerticalScroll);
                    sv.VerticalScrollOffset = (float)Math.Max(sv.VerticalScrollOffset + container.GlobalBounds.Bottom + 5f - sv.GlobalBounds.Bottom, sv.VerticalScrollOffset);
                });
                // The forward step attaches the editor and forces Update so any pending data is
                // uploaded. The backward step and the finished callback with a false flag flush
                // both the main and the generator command lists before disposing the mask, since
                // commands on either list may still use it.
                ActionManager.Get.Do(open.Text, () =>
                {
                    // Forward
                    isOpen.Enabled = false;
                    isClosed.Enabled = true;
                    close.Text = Properties.Strings.Word_Close_Verb;

                    WorldCreator.SceneView.MaskEditor.MaskDistribution = distrib;
                    WorldCreator.SceneView.MaskEditor.PropertyChangedType = info.ControlAttribute.PropertyChangedType;
                    distrib.Update(WorldCreator.Renderer.MainCommandList, true);
                    maskData.ClearAndDelete();
                    BuildUI(WorldCreator.SceneView.MaskEditor, maskData);
                    
                    // The fallback texture uses the same size rule as Update and is created only
                    // if forcing the update left no mask.
                    uint texSize = 1u << distrib.Resolution;
                    if (distrib.Mask == null)
                    {
                        distrib.Mask = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription(texSize, texSize, 1, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
                        distrib.Mask.Name = "EditorDistributionMask";
                    }
                    WorldCreator.SceneView.MaskEditor.Create();
                    WorldCreator.Change(info.ControlAttribute.PropertyChangedType);
                }, () =>
                {
                    // Backward
                    isOpen.Enabled = true;
                    isClosed.Enabled = false;

                    CommandList cl = WorldCreator.Renderer.MainCommandList;
                    WorldCreator.Renderer.FlushCommandsAndWait(cl, cl.CommandBufferBegun);
                    cl = WorldCreator.Generator.GeneratorData.CommandList;
                    WorldCreator.Renderer.FlushCommandsAndWait(cl, cl.CommandBufferBegun);
                    distrib.Mask?.Dispose();
                    distrib.Mask = null;

                    WorldCreator.SceneView.MaskEditor.MaskDistribution = null;
                    WorldCreator.Change(info.ControlAttribute.PropertyChangedType);
                }, false, b =>
                {
                    // Finished
                    if (!b)
                    {
                        isOpen.Enabled = false;
                        isClosed.Enabled = true;

                        CommandList cl = WorldCreator.Renderer.MainCommandList;
                        WorldCreator.Renderer.FlushCommandsAndWait(cl, cl.CommandBufferBegun);
                        cl = WorldCreator.Generator.GeneratorData.CommandList;
                        WorldCreator.Renderer.FlushCommandsAndWait(cl, cl.CommandBufferBegun);
                        distrib.Mask?.Dispose();
                        distrib.Mask = null;
                    }
                });
            };

            // The selector sits in the isOpen row, so the size can be changed only while no mask
            // exists. With PropertyChangedType.Nothing, a selection triggers no regeneration; the
            // size is applied when the next forced Update creates the mask.
            SortableListAttribute resolutionAttribute = new SortableListAttribute("Resolution", PropertyChangedType.Nothing, true);
            PropertyInfo resolutionProperty = typeof(MaskDistribution).GetProperty(nameof(TextureResolution));
            Control resolution = isOpen.AddGet(resolutionAttribute.Create(new UIPropertyInfo(() => distrib, () => distrib, resolutionProperty, resolutionProperty, PropertyChangedType.Nothing)));
            resolution.LayoutMode = LayoutMode.Shrink;
            resolution.Margin = new Margin(15, 2, 0, 0);
            resolution.LayoutDirection = LayoutDirection.None;
            resolution.OverrideProperties.Add("HorizontalLayoutMode");
            resolution.OverrideProperties.Add("VerticalLayoutMode");
            resolution.OverrideProperties.Add("Margin");
            resolution.OverrideProperties.Add("LayoutDirection");

            // Toggles the editor without touching the mask texture. With no distribution attached,
            // it reattaches this one, rebuilds the controls and scrolls them into view; otherwise
            // it detaches the editor and shows Edit again. maskData is cleared in both cases.
            close.OnClick += (c, e) =>
            {
                maskData.Clear();
                if (WorldCreator.SceneView.MaskEditor.MaskDistribution == null)
                {
                    WorldCreator.SceneView.MaskEditor.MaskDistribution = distrib;
                    WorldCreator.SceneView.MaskEditor.PropertyChangedType = info.ControlAttribute.PropertyChangedType;
                    distrib.Update(WorldCreator.Renderer.MainCommandList, true);
                    BuildUI(WorldCreator.SceneView.MaskEditor, maskData);
                    close.Text = Properties.Strings.Word_Close_Verb;

                    WorldCreator.DeferAction(() =>
                    {
                        UI.Control sv = container.FindParent(c => c.VerticalScroll);
                        sv.VerticalScrollOffset = (float)Math.Max(sv.VerticalScrollOffset + container.GlobalBounds.Bottom + 5f - sv.GlobalBounds.Bottom, sv.VerticalScrollOffset);
                    });
                }
                else
                {
                    close.Text = Properties.Strings.Word_Edit_Verb;
                    WorldCreator.SceneView.MaskEditor.MaskDistribution = null;
                }
            };

            // Detaches the editor and clears its controls but keeps the mask. The four handlers
            // below call it when the tab, property, biome or filter selection changes.
            void ResetEditor()
            {
                maskData.Clear();
                close.Text = Properties.Strings.Word_Edit_Verb;
                WorldCreator.SceneView.MaskEditor.MaskDistribution = null;
            }

            void OnTabChanged(PropertyTab tab) => ResetEditor();
            void OnPropertySelectedChanged(BiomeProperty property) => ResetEditor();
            void OnBiomeChanged(Biome biome) => ResetEditor();
            void OnFilterChanged(FilterProperties filter) => ResetEditor();

            WorldCreator.Properties.OnTabSelectionChanged += OnTabChanged;
            // This would be usually included by the biome properties settings event.
            // However, this panel is also used in the node editor, causing the controls to fail.
            WorldCreator.Properties.BiomeSettings.OnPropertySelected += OnPropertySelectedChanged;
            WorldCreator.Properties.BiomeSettings.OnBiomeSelected += OnBiomeChanged;
            WorldCreator.Properties.BiomeSettings.OnFilterSelected += OnFilterChanged;

            // The handlers are removed when the container goes away, so these long-lived events
            // stop calling into a discarded panel. The editor is detached at the same time.
            container.OnRemoved += control =>
            {
                WorldCreator.SceneView.MaskEditor.MaskDistribution = null;
                WorldCreator.Properties.OnTabSelectionChanged -= OnTabChanged;
                WorldCreator.Properties.BiomeSettings.OnPropertySelected -= OnPropertySelectedChanged;
                WorldCreator.Properties.BiomeSettings.OnBiomeSelected -= OnBiomeChanged;
                WorldCreator.Properties.BiomeSettings.OnFilterSelected -= OnFilterChanged;
            };
        }
    }
}
