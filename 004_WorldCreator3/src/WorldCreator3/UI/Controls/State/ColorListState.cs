/*
 * Drives a list of texture/color entries for the selected biome. ColorListItem binds one list row:
 * it finds named child controls and paints the entry's albedo thumbnail, tinted by a gradient of
 * the entry's color, into one of them. It also outlines the row when the row's entry is the
 * globally selected texture. ColorListState rebuilds the rows from SelectedBiome.TextureProperties
 * and turns paste, duplicate, remove, move, select and add into ActionManager actions. Each action
 * has a do and an undo delegate that change the list and raise TextureDistributionChanged. Refresh
 * subscribes to OnBiomeSelected so the list is rebuilt on biome change, and Release unsubscribes.
 */
using System.Drawing;
using System.Numerics;
using Annotations;
using CollectionExtensions;
using SkiaSharp;
using Startup;
using Veldrid;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State;

[Label("coloritem")]
public class ColorListItem : ControlState
{
    private string colorControlName;
    private TextureProperties textureProps;
    private string toggleControlName;
    private string selectionControlName;

    private Control selectionControl;

    private Control toggleControl;
    private bool selected;

    private Control colorControl;

    private SKPaint paint;

    /// <summary>
    /// Cache keys for the paint's shader: RenderColor rebuilds the shader only when the thumbnail
    /// reference, the color or the integer width differs from these.
    /// </summary>
    private SKImage lastThumbnail;
    private SKColor lastColor;
    private int lastWidth;

    /// <summary>
    /// Each name setter calls Refresh so the child control lookups are redone with the new name.
    /// </summary>
    [UIEditorAttributeString(null)]
    public string SelectionControl
    {
        get => selectionControlName;
        set
        {
            selectionControlName = value;
            Refresh();
        }
    }

    [UIEditorAttributeString(null)]
    public string ColorControl
    {
        get => colorControlName;
        set
        {
            colorControlName = value;
            Refresh();
        }
    }

    [UIEditorAttributeString(null)]
    public string ToggleControl
    {
        get => toggleControlName;
        set
        {
            toggleControlName = value;
            Refresh();
        }
    }

    /// <summary>
    /// Binds to one control only: rebinding the same control does nothing, and binding a different
    /// one throws. The highlight handler is attached here once, not in Refresh.
    /// </summary>
    public override void SetControl(Control control)
    {
        if (this.control == control) return;
        if (this.control != null) throw new NotSupportedException();
        this.control = control;

        this.control.OnAfterRenderAll += AfterRenderAll;

        Refresh();
    }

    public override void Refresh()
    {
        // Detaches RenderColor from the previous color control first, so repeated Refresh calls
        // never attach the handler twice.
        Release();

        colorControl = control?.FindControl(c => c.Name == colorControlName, true, true);
        selectionControl = control?.FindControl(c => c.Name == selectionControlName, true, true);
        textureProps = control?.GetFirstDataFunction(true)?.GetObject() as TextureProperties;
        toggleControl = control?.FindControl(c => c.Name == toggleControlName, true, true);

        if (colorControl != null) colorControl.OnAfterRenderControl += RenderColor;

        if (toggleControl != null && textureProps != null)
        {
            // Binds the toggle to the RandomTilingSettings property of this entry's Settings, so
            // editing it raises TextureDistributionChanged.
            toggleControl.DataObjectFunc = new UIPropertyInfo(() => textureProps.Settings, textureProps.Settings.GetType().GetProperty("RandomTilingSettings"), new ControlAttributeEmpty(PropertyChangedType.TextureDistributionChanged));

        }

        UpdateUI();
    }

    /// <summary>
    /// Runs after the whole control has rendered, so the highlight outline (1.5 px stroke, corner
    /// radius 5) is drawn on top of the children.
    /// </summary>
    private void AfterRenderAll(UIRenderInfo arg1, Control arg2)
    {
        if (selected)
        {
            using var p = new SKPaint { Color = WorldCreator.User.Highlight, IsStroke = true, IsAntialias = true, StrokeWidth = 1.5f };
            arg1.Canvas.DrawRoundRect(new SKRoundRect(selectionControl.GlobalBounds.ToSkiaRect(), 5), p);
        }
    }

    private void RenderColor(UIRenderInfo arg1, Control arg2)
    {
        if (textureProps == null) return;

        paint ??= new();

        var rect = arg2.GlobalBounds;

        SKImage thumbnail;
        // Texture materials take the thumbnail from the imported albedo asset; any other material
        // type asks SubstanceInfo for its albedo thumbnail. Either may yield null.
        if (textureProps.Settings.Textures.MaterialType == MaterialType.Textures)
        {
            var ap = textureProps.Settings.Textures.GetAssetPath(ImportTextureType.Albedo);
            thumbnail = WorldCreator.ContentManager.GetTexture(new AssetPath(ap?.Path, false, ap?.RawImportSettings), true, false, PropertyChangedType.TextureSettingsChanged)?.Thumbnail;
        }
        else thumbnail = textureProps.Settings.Textures.SubstanceInfo?.GetThumbnail(ImportTextureType.Albedo);

        if (thumbnail != lastThumbnail || lastColor != textureProps.Settings.Color || (int)rect.Width != lastWidth)
        {
            // The old shader is released before a new paint replaces it.
            paint.Shader?.Dispose();

            SKShader shader1;
            if (thumbnail != null)
                shader1 = SKShader.CreateImage(
                    thumbnail,
                    SKShaderTileMode.Repeat,
                    SKShaderTileMode.Repeat);
            else shader1 = SKShader.CreateColor(SKColors.White);

            var color = textureProps.Settings.Color;
            // Rebuilding from RGB alone drops the stored alpha, so the tint is always opaque at
            // its center.
            color = new SKColor(color.Red, color.Green, color.Blue);

            var transparent = new SKColor(color.Red, color.Green, color.Blue, 0);

            // The gradient's center lies above and to the right of the control, and the color
            // fades outward from there. For a width of 200 the center is (300, -100) with radius
            // 300. Full color reaches 150 px from the center and fades to transparent at 300.
            var shader2 = SKShader.CreateRadialGradient(new SKPoint(rect.Width + 100f, -rect.Width * 0.5f),
                rect.Width + 100f,
                new[]
                {
                    color,
                    color,
                    transparent
                },
                new float[]
                {
                    0, 0.5f,
                    1f
                },
                SKShaderTileMode.Clamp);

            // Modulate multiplies the thumbnail by the gradient per channel, alpha included, so
            // the tile is tinted and fades out where the gradient turns transparent.
            paint = new SKPaint
            {
                Shader =
                    SKShader.CreateCompose(shader1, shader2, SKBlendMode.Modulate)
            };

            lastColor = textureProps.Settings.Color;
            lastThumbnail = thumbnail;
            lastWidth = (int)rect.Width;
        }

        var parentPos = rect.Position;

        arg1.Canvas.Save();
        // Clips to the control's rounded bounds, then translates so the shader coordinates, and
        // with them the gradient center, are relative to the control's top-left corner. Save and
        // Restore undo both changes for later drawing.
        arg1.Canvas.ClipRoundRect(new SKRoundRect(rect.ToSkiaRect(), 5), SKClipOperation.Intersect, true);
        arg1.Canvas.Translate(parentPos.X, parentPos.Y);
        arg1.Canvas.DrawRect(new SKRect(0, 0, rect.Width, rect.Height), paint);
        arg1.Canvas.Restore();
    }

    /// <summary>
    /// Only the color render handler is detached; the AfterRenderAll subscription made in
    /// SetControl stays.
    /// </summary>
    public override void Release()
    {
        if (colorControl != null) colorControl.OnAfterRenderControl -= RenderColor;
    }

    public override void UpdateUI()
    {
        if (selectionControl == null) return;

        if (WorldCreator.Properties.BiomeSettings.SelectedTexture != null)
        {
            // A row is selected when the global SelectedTexture is this row's bound data object.
            // The style name switches the row's look to match.
            selected = WorldCreator.Properties.BiomeSettings.SelectedTexture == control?.GetFirstDataFunction(true)?.GetObject();
            selectionControl.StyleName = selected ? "itemmodified" : "item";
        }
        else
        {
            selected = false;
            selectionControl.StyleName = "item";
        }
    }

    public override void UpdateData(bool recordAction) { }
}

[Label("colorlist")]
public class ColorListState : ModifyListState
{
    public override void Copy()
    {
        // air holds the current row control, set by UpdateUI to the row of the selected texture.
        if (air?.GetFirstDataFunction(true).GetData() is TextureProperties textureProperties)
        {
            ObjectClipboard.Copy(textureProperties);
        }
    }

    public override void Paste()
    {
        if (ObjectClipboard.Paste<TextureProperties>() is not { } pasted) return;

        if (air?.GetFirstDataFunction(true).GetData() is not TextureProperties tex) tex = null;
        var texProps = WorldCreator.Properties.BiomeSettings.SelectedBiome?.TextureProperties;
        if (texProps == null) return;

        // Pastes just after the current row's entry, or at the end when there is none. For
        // example, with three entries and the current one at index 1, the paste goes to index 2.
        var pasteIndex = tex == null ? texProps.Count : texProps.IndexOf(tex) + 1;
        if (pasteIndex < 0) pasteIndex = texProps.Count;

        ActionManager.Get.Do(ActionType.Paste, () =>
        {
            ListExtensions.InsertOrAppend(texProps, pasted, pasteIndex);
            // The GPU rebuild is deferred to the graphics action queue, and the undo delegate
            // calls Clear on the entry.
            WorldCreator.DeferGraphicsAction(cl => pasted.Rebuild(cl));
            WorldCreator.Change(WorldCreator3.Settings.PropertyChangedType.TextureDistributionChanged);
        }, () =>
        {
            texProps.Remove(pasted);
            pasted.Clear();
            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
        }, false, done => { if (!done) pasted.Dispose(); });
    }

    public override void Release()
    {
        base.Release();

        WorldCreator.Properties.BiomeSettings.OnBiomeSelected -= BiomeSelected;
    }

    protected override void Duplicate(Control c)
    {
        var texProps = c.GetFirstDataFunction(true).GetData() as TextureProperties;

        var texPropsList = WorldCreator.Properties.BiomeSettings.SelectedBiome?.TextureProperties;
        // Inserts the copy after the source, or at the source's own index when Invert is set. An
        // index of 2 gives 3, or 2 when inverted. The result is null when no biome is selected.
        var index = texPropsList?.IndexOf(texProps) + (Invert ? 0 : 1);

        if (index != null && texProps != null)
        {
            var dup = Helper.WcDuplicate(texProps);

            ActionManager.Get.Do(ActionType.Duplicate, () =>
            {
                // An index equal to Count appends, because Insert at Count is replaced by Add.
                if (index == texPropsList.Count) texPropsList.Add(dup);
                else texPropsList.Insert(index.Value, dup);

                WorldCreator.DeferGraphicsAction(cl => dup.Rebuild(cl));
                WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
            }, () =>
            {
                texPropsList.Remove(dup);
                dup.Clear();
                WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
            }, false, done => { if (!done) dup.Dispose(); });
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        WorldCreator.Properties.BiomeSettings.OnBiomeSelected += BiomeSelected;
    }

    protected override void Remove(Control c, bool recordAction)
    {
        var texProps = WorldCreator.Properties.BiomeSettings.SelectedBiome?.TextureProperties;
        var texProp = c.GetFirstDataFunction(true).GetData() as TextureProperties;

        // The index is captured before removal so undo can put the entry back at its old position.
        var index = texProps.IndexOf(texProp);

        // Without recording, the entry is removed and cleared at once, with no undo.
        if (!recordAction)
        {
            texProps.Remove(texProp);
            texProp.Clear();
            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
        }
        else ActionManager.Get.Do(ActionType.Remove, () =>
        {
            texProps.Remove(texProp);
            texProp.Clear();
            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
        }, () =>
        {
            if (texProps.Count == index) texProps.Add(texProp);
            else texProps.Insert(index, texProp);

            WorldCreator.DeferGraphicsAction(cl => texProp.Rebuild(cl));
            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
        });
    }

    public override void UpdateUI()
    {
        if (container == null) return;

        // Every row's state is released before the rows are deleted, so no render handlers stay
        // attached. Then one templated row is created per entry.
        foreach (Control control in container) control.State?.Release();
        container.ClearAndDelete();

        var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;

        if (biome != null && container != null)
        {
            Control selection = null;
            foreach (var prop in biome.TextureProperties)
            {
                var c = new Control();
                c.TemplateControl = itemTemplate;
                // Each row reads its own entry through the closure over the loop variable.
                c.DataObjectFunc = new UIPropertyInfo(() => prop);

                c.SetCustomProperty("Name", Strings.Word_Color_Noun);
                c.OverrideProperties.Add(nameof(ColorListItem.SelectionControl));
                c.IgnoreInTemplate = true;
                c.DelayDragging = true;

                AddElement(c);

                if (prop == WorldCreator.Properties.BiomeSettings.SelectedTexture) selection = c;
            }

            // The row of the selected texture becomes air, the target for Copy and Paste.
            if (selection != null) air = selection;
        }
    }

    public override void UpdateData(bool recordAction) { }

    protected override void OnControlMoved(Control c, int insertIndex)
    {
        var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;

        if (biome == null) return;

        var texProp = c.GetFirstDataFunction(true).GetData() as TextureProperties;
        var texPropIndex = biome.TextureProperties.IndexOf(texProp);

        // Removing the entry first shifts later positions down by one. Moving index 1 to
        // insertIndex 4 in five entries yields a final index of 3.
        if (insertIndex > texPropIndex) insertIndex--;

        ActionManager.Get.Do(ActionType.Move, () =>
        {
            biome.TextureProperties.RemoveAt(texPropIndex);

            if (insertIndex == biome.TextureProperties.Count) biome.TextureProperties.Add(texProp);
            else biome.TextureProperties.Insert(insertIndex, texProp);

            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
        }, () =>
        {
            // Undo reverses the move: it removes from the final index and reinserts at the
            // original one.
            biome.TextureProperties.RemoveAt(insertIndex);

            if (texPropIndex == biome.TextureProperties.Count) biome.TextureProperties.Add(texProp);
            else biome.TextureProperties.Insert(texPropIndex, texProp);

            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
        });
    }

    void BiomeSelected(Biome obj)
    {
        UpdateUI();
    }

    protected override void Select(Control c, InputEvent e, bool recordAction)
    {
        // The previous selection is kept so undo can restore it. Only the recorded path refreshes
        // the row controls' UI.
        var oldTexProps = WorldCreator.Properties.BiomeSettings.SelectedTexture;
        var texProps = c?.GetFirstDataFunction(true).GetObject() as TextureProperties;

        if (!recordAction)
        {
            WorldCreator.Properties.BiomeSettings.SelectedTexture = texProps;
        }
        else ActionManager.Get.Do(ActionType.Select, () =>
        {
            WorldCreator.Properties.BiomeSettings.SelectedTexture = texProps;
            container.UpdateControlsUI();
        }, () =>
        {
            WorldCreator.Properties.BiomeSettings.SelectedTexture = oldTexProps;
            container.UpdateControlsUI();
        });
    }

    protected override void Add(Control c, InputEvent e, bool recordAction)
    {
        // The new entry is always appended to the selected biome's list, which must exist here.
        var texProps = new TextureProperties();

        var texPropsList = WorldCreator.Properties.BiomeSettings.SelectedBiome.TextureProperties;

        if (!recordAction)
        {
            texPropsList.Add(texProps);
            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
            UpdateUI();
        }
        else
        {
            // The add and the following selection are grouped, so a single undo reverts both.
            ActionManager.Get.OpenGroup(ActionType.Add);

            // When the add ends up not done, only the new entry's root distribution is disposed.
            ActionManager.Get.Do(ActionType.Add, () => { texPropsList.Add(texProps); WorldCreator.DeferGraphicsAction(cl => texProps.Rebuild(cl)); WorldCreator.Change(PropertyChangedType.TextureDistributionChanged); UpdateUI(); }, () => { texPropsList.Remove(texProps); texProps.Clear(); WorldCreator.Change(PropertyChangedType.TextureDistributionChanged); UpdateUI(); }, false, wasDone => { if (!wasDone) texProps.Distribution.RootDistribution.Dispose(); });

            // After adding, the container's first row is selected as part of the same group.
            Select(container[0], e, true);

            ActionManager.Get.CloseGroup();
        }
    }
}
