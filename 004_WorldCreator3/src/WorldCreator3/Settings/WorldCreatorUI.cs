/*
 * Builds the editor window's control tree: a toolbar column, a quick-settings bar, and a
 * fixed-width side panel whose tabs hold the biome editor, lighting, export and user settings.
 * Most sections are generated by UIBuilder from a type and a getter into the static WorldCreator
 * state. They are cleared and rebuilt when a selection event on BiomeSettings or Export fires
 * (biome, property, filter, texture, preset, pipeline). Data edits go through ActionManager as
 * do/undo delegate pairs, sometimes wrapped in a group, and then call WorldCreator.Change with a
 * PropertyChangedType flag so dependent views and the generator react. Per-frame render hooks draw
 * the blurred panel backdrop, the two progress bars and the grayscale overlay shown while
 * exporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Configuration;
using Dispatch;
using DistributionEditor;
using Newtonsoft.Json;
using PresetEditing;
using SettingsControls;
using SkiaSharp;
using StringExtensions;
using Veldrid.Sdl2;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Export;
using WorldCreator3.Render;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Base;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;
using Control = WorldCreator3.UI.Control;
using Logger = WorldCreator3.Util.Logger;
using Strings = WorldCreator3.Properties.Strings;

namespace WorldCreator3.Settings;

/// <summary>
/// Holds no instance state: everything a panel needs between events lives in lambdas and local
/// functions that capture the controls and variables created by the method that built that panel.
/// </summary>
public static class WorldCreatorUI {
    /// <summary>
    /// Shared padding for the top-level tab panels (settings, biomes, lighting, export).
    /// </summary>
    private static readonly Margin PanelMargin = new(7);
    /// <summary>
    /// Shared spacing placed under a title row before the list or content that follows it.
    /// </summary>
    private static readonly Margin TitleMargin = new(0, 6, 0, 0);

    /// <summary>
    /// Keyboard shortcuts for the whole window, wired to the root control in Build: Ctrl+Z undoes,
    /// Ctrl+Y redoes and Ctrl+S saves. Only the LeftControl modifier flag is tested. Any key state
    /// other than Up triggers, so a held key that reports repeated non-Up events repeats the
    /// action.
    /// </summary>
    private static void KeyInput(Control control, InputEvent ev) {
        if (ev is {Key: SDL_Keycode.SDLK_z, KeyState: not InputState.Up}
            && ev.ModifierKeys.HasFlag(SDL_Keymod.LeftControl)) {
            // When there is nothing to undo, Undo returns false and the handler stops, so no popup
            // is shown and the UI is not refreshed for an empty undo stack.
            bool undo = ActionManager.Get.Undo();
            if (!undo) return;
            // After a successful undo the canvas popup is shown and the whole UI is refreshed,
            // because the undone delegate may have changed data that many bound controls display.
            control.Canvas.ShowPopup();
            WorldCreator.UIManager.UpdateUI();
            return;
        }

        if (ev is {Key: SDL_Keycode.SDLK_y, KeyState: not InputState.Up}
            && ev.ModifierKeys.HasFlag(SDL_Keymod.LeftControl)) {
            // Same flow as undo: the popup and UI refresh happen only when Redo reports that
            // something was redone.
            bool redo = ActionManager.Get.Redo();
            if (!redo) return;
            control.Canvas.ShowPopup();
            WorldCreator.UIManager.UpdateUI();
            return;
        }

        // Saving has no result check and no UI refresh; the handler simply falls through after the
        // call.
        if (ev is {Key: SDL_Keycode.SDLK_s, KeyState: not InputState.Up}
            && ev.ModifierKeys.HasFlag(SDL_Keymod.LeftControl)) {
            WorldCreator.Save();
        }
    }

    /// <summary>
    /// Fills the given root control with three columns laid out left to right: the toolbar, an area
    /// holding the quick-settings bar, and the tabbed side panel. The final block adds the thin
    /// progress fringe under the tabs.
    /// </summary>
    public static void Build(Control control) {
        control.LayoutDirection = LayoutDirection.Horizontal;
        // The root ignores picking so that clicks on its empty area are not taken by this layout
        // container.
        control.IgnorePicking = true;

        // Removing the handler before adding it keeps exactly one KeyInput subscription if Build
        // runs more than once on the same control; otherwise each shortcut would fire once per
        // call.
        control.OnKeyInput -= KeyInput;
        control.OnKeyInput += KeyInput;

        // The left toolbar column has a fixed width of 150 and fills the height; its content is
        // generated from the Toolbar type.
        Control toolbarBar = control.AddGet(new() {
            HorizontalLayoutMode = LayoutMode.Absolute,
            VerticalLayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            AbsoluteWidth = 150,
            IgnorePicking = true,
            Margin = new(10, 20, 0, 0)
        });
        UIBuilder.BuildUI(toolbarBar, typeof(Toolbar));
        // The middle area fills the remaining width but has no layout direction, so its children
        // are placed by their own alignment instead of being stacked.
        Control right = control.AddGet(new() {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.None,
            Name = ("PrecisionGroupBox"),
            IgnorePicking = true,
        });
        // The quick-settings bar shrinks to its content and uses alignment 1 on both axes inside
        // the middle area, bound to the QuickSettingsBar.Get instance.
        Control quickbar = right.AddGet(new() {
            LayoutMode = LayoutMode.Shrink,
            HorizontalAlignment = 1,
            VerticalAlignment = 1,
            Margin = new(0, 0, 5, 20)
        });
        UIBuilder.BuildUI(quickbar, typeof(QuickSettingsBar), null, new UIPropertyInfo(() => QuickSettingsBar.Get));

        // The side panel has a fixed width of 425 and fills the height. It hosts the tab view and,
        // underneath it, the progress fringe.
        Control wrapping = control.AddGet(new() {
            HorizontalLayoutMode = LayoutMode.Absolute,
            VerticalLayoutMode = LayoutMode.Fill,
            AbsoluteWidth = 425,
            LayoutDirection = LayoutDirection.Vertical,
            StyleName = ("Background"),
            Name = ("Panel"),
            IgnorePicking = true,
            Margin = new(0, 20, 20, 20),
            Padding = new(0, 5, 0, 0)
        });
        // Runs before the side panel is drawn each frame. With the transparent menu off it
        // restores the opaque style and draws nothing extra. Otherwise it blurs what is already on
        // the surface behind the panel and draws that as the backdrop, then switches the style to
        // the transparent variant. Because the style is set again on every frame, toggling the
        // user option takes effect on the next frame.
        wrapping.OnBeforeRenderControl += (info, control) => {
            if (!WorldCreator.User.TransparentMenu) {
                wrapping.StyleName = "Background";
                return;
            }
            // The blur sigma scales linearly with the user's blur strength, for example 0.5 gives
            // RoundInt(90) = 90 on both axes, and 0 gives no blur.
            int blurKernelSize = FloatExtensions.RoundInt(180 * WorldCreator.User.BlurStrength);
            // The bounds are floored to whole pixels for the snapshot rectangle, and the image is
            // then drawn back at the unrounded Left and Top.
            RectF bounds = control.GlobalBounds;
            // Only the area under the panel is copied from the surface, so the blur reads just the
            // pixels the panel covers. The crop rect keeps the filter's output inside the panel
            // bounds.
            SKRectI rect = new SKRectI(FloatExtensions.FloorInt(bounds.Left), FloatExtensions.FloorInt(bounds.Top),
                FloatExtensions.FloorInt(bounds.Right), FloatExtensions.FloorInt(bounds.Bottom));
            using SKImage backdrop = info.Surface.Snapshot(rect)!;
            using SKPaint filter = new SKPaint {
                ImageFilter = SKImageFilter.CreateBlur(blurKernelSize, blurKernelSize, SKShaderTileMode.Clamp, null,
                    new SKImageFilter.CropRect(control.GlobalBounds.ToSkiaRect()))
            };

            // Save and the Restore below bracket the clip, so the rounded clip does not remain on
            // the canvas for the rest of the frame.
            info.Canvas.Save();
            // When the style's first draw element is a box shape, the backdrop is clipped to a
            // rounded rectangle with that shape's roundness, matching the panel's corners. With no
            // draw elements, or another shape, the backdrop keeps square corners.
            if (control.Style.DrawElements.Count > 0 && control.Style.GetDrawElement(0)?.ShapeObject is BoxShape shapeObject)
                info.Canvas.ClipRoundRect(new SKRoundRect(control.GlobalBounds.ToSkiaRect(), shapeObject.Roundness), SKClipOperation.Intersect, true);

            // The snapshot result is checked before drawing, so a frame with no image skips the
            // draw but still restores the canvas and sets the style.
            if (backdrop != null)
                info.Canvas.DrawImage(backdrop, bounds.Left, bounds.Top, filter);

            info.Canvas.Restore();
            wrapping.StyleName = "TransparentBackground";
        };
        // The tab view fills the panel and shows its tabs as icons. Each tab button uses the
        // Button template.
        TabView tabView = wrapping.AddGet(new TabView(LayoutMode.Fill, 1, (c) => c.TemplateControl = ("Button"), true) {
            LayoutMode = LayoutMode.Fill,
            IconMode = true,
        });
        // A title whose text is hidden has none: its tab shows the key, as plain keys show theirs
        // (the tab view keys its tabs by title).
        tabView.AddCategory(Strings.MenuCategory_Biomes, (""), GenerateBiomeEditorPanel())
            .Tag = PropertyTab.Biomes;
        tabView.AddCategory(Strings.MenuCategory_Lighting, (""), GenerateLightingPanel())
            .Tag = PropertyTab.Lighting;
        tabView.AddCategory(Strings.MenuCategory_Export, (""), GenerateExportPanel())
            .Tag = PropertyTab.Save;
        tabView.AddSpace();
        tabView.AddCategory(Strings.MenuCategory_Settings, (""), GenerateSettingsPanel())
            .Tag = PropertyTab.Settings;
        // Every category above gets a PropertyTab tag, and this handler casts that tag back to
        // PropertyTab to keep WorldCreator.Properties.SelectedPropertyTab in step with the visible
        // tab.
        tabView.OnTabChanged += tab => WorldCreator.Properties.SelectedPropertyTab = (PropertyTab) tab!.Tag;


        // A 10-pixel strip at the bottom of the side panel. It shows a bar that follows
        // WorldCreator.CurrentProgress.
        Control fringeProgress = wrapping.AddGet(new Control() {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Absolute,
            AbsoluteHeight = 10,
        });
        // Animated bar fill shared across frames by the render lambda. 0 means empty, and values
        // of 1 and above mean full.
        float fringeProgressWidth = 0;
        // The progress enumerator seen on the previous frame. A different reference, including a
        // change to or from null, restarts the animation from an empty bar.
        IEnumerator<float>? fringeProgressPos = null;
        // Each frame the bar width moves toward the current progress at 5 units per second and
        // never passes it. With a 0.016 second frame it grows by 0.08 per frame, so a full sweep
        // takes about 0.2 seconds. If progress.Current is 0.3 the bar stops at 30 percent until
        // progress moves on.
        fringeProgress.OnAfterRenderControl += (info, c) => {
            IEnumerator<float>? progress = WorldCreator.CurrentProgress;
            // When a job ends, CurrentProgress changes to null, so the width resets to 0. The bar
            // then sweeps once from empty to full and stops drawing. The same single sweep happens
            // on the first frames after startup.
            if (fringeProgressPos != progress) {
                fringeProgressPos = progress;
                fringeProgressWidth = 0;
            }

            // Nothing is drawn once there is no job and the sweep has finished. This is the only
            // case that skips drawing.
            if (progress == null && fringeProgressWidth >= 1f) return;

            using SKPaint paint = new SKPaint { Color = WorldCreator.User.MainBackground };
            // A solid blur mask softens the edges of both rectangles drawn with this paint: the
            // background strip and the colored bar.
            paint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 5f);
            RectF bounds = c.GlobalBounds;
            info.Canvas.Save();
            // The clip is the whole side panel rounded with a radius of 10, not the strip itself,
            // so the strip follows the panel's rounded bottom corners.
            info.Canvas.ClipRoundRect(new SKRoundRect(wrapping.GlobalBounds.Round().ToSkiaRect(), 10f), SKClipOperation.Intersect, true);
            info.Canvas.DrawRect(bounds.ToSkiaRect(), paint);
            // The bar keeps the hue of the user's highlight color but uses fixed saturation 70 and
            // lightness 50, so it keeps the same strength whatever highlight shade the user picks.
            paint.Color = SKColor.FromHsl(WorldCreator.User.Highlight.Hue, 70f, 50f, 255);
            // Only the width is scaled, from the left edge, using the saturated fraction. Values
            // above 1 left over from the animation therefore never draw beyond the strip.
            bounds.Width *= FloatExtensions.Saturate(fringeProgressWidth);
            info.Canvas.DrawRect(bounds.ToSkiaRect(), paint);
            info.Canvas.Restore();
            // The step happens after drawing, so the value drawn on a frame is the one computed on
            // the frame before.
            fringeProgressWidth = FloatExtensions.Min(fringeProgressWidth + WorldCreator.DeltaTime * 5f,
                progress != null ? progress.Current : 1f);
        };
    }

    /// <summary>
    /// User settings tab: a padded panel containing one vertically scrolling, clipped area whose
    /// controls UIBuilder generates from the User type.
    /// </summary>
    private static Control GenerateSettingsPanel() {
        Control result = new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Padding = PanelMargin
        };

        Control content = result.AddGet(new Control() {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            VerticalScroll = (true),
            Name = ("MainPanel"),
            ClipContent = true
        });

        // The binding is a lambda that reads WorldCreator.User, so the UI goes through that getter
        // instead of holding a fixed reference.
        UIBuilder.BuildUI(content, typeof(User), null, new UIPropertyInfo(() => WorldCreator.User));

        return result;
    }

    /// <summary>
    /// Adds a full-width Generate button that starts WorldCreator.Generate on click. It is only
    /// enabled while the realtime generator is off, because in realtime mode generation does not
    /// need a manual trigger.
    /// </summary>
    private static void AddGenerateButton(Control parent) {
        Control generateButton = parent.AddGet(new Control {
            StyleName = (""),
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Absolute,
            AbsoluteHeight = 35,
            Margin = new(0, 8, 0, 0),
            Text = Strings.Word_Generate_Verb,
            Enabled = !WorldCreator.User.RealtimeGenerator
        });
        generateButton.OnClick += (c, e) => WorldCreator.Generate();

        void setEnabledFromRealtime(bool realtime) => generateButton.Enabled = !realtime;

        // The button follows later realtime toggles through this event subscription.
        WorldCreator.User.OnRealtimeGeneratorToggled += setEnabledFromRealtime;
        // The subscription is removed when the button is deleted. Without this, the long-lived
        // User object would keep a handler that reaches the deleted control and would keep
        // toggling it.
        generateButton.OnDelete += c => WorldCreator.User.OnRealtimeGeneratorToggled -= setEnabledFromRealtime;
    }

    /// <summary>
    /// Adds and returns a full-width box that shrinks vertically around its children, which are
    /// stacked vertically. Most sections in this file are wrapped in one.
    /// </summary>
    public static Control AddContainer(Control c) {
        return c.AddGet(new() {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical,
            StyleName = ("Box"),
            Margin = new Margin(0, 0, 0, 6),
            Padding = new Margin(6)
        });
    }

    /// <summary>
    /// Biome tab. A clipped content column holds the global terrain settings, the biome tree and
    /// the biome settings, followed by six property panels of which at most one is enabled at a
    /// time. The Generate button sits under the content column.
    /// </summary>
    private static Control GenerateBiomeEditorPanel() {
        Control result = new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Padding = PanelMargin,
        };

        Control content = result.AddGet(new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            ClipContent = true,
            ExcludeSelfClip = true
        });

        // The button is added to the outer panel after the content column, so in the vertical
        // layout it appears below all the biome content.
        AddGenerateButton(result);

        Control global = AddContainer(content);
        AddTitle(global, Strings.Property_Global, true, false);

        UIBuilder.BuildUI(global, typeof(TerrainBase), null, new UIPropertyInfo(() => WorldCreator.Properties.TerrainBase));
        // An empty fill control at the end of the global box takes up the box's spare space.
        global.Add(new Control { LayoutMode = LayoutMode.Fill });

        Control biomesContainer = AddContainer(content);
        // AddTitleWithButton returns only the button; the title itself stays inside the header row
        // it creates.
        Control addBiomeButton = AddTitleWithButton(biomesContainer, Strings.MenuCategory_Biomes,
            Strings.Button_Biomes_AddBiome);
        TreeView<Biome> tree = biomesContainer.AddGet(new TreeView<Biome>() {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            Name = (""),
            ClipContent = true,
            Margin = TitleMargin
        });
        // Files dropped from the OS are accepted only when the name ends in one of the three biome
        // extensions; for these the callback returns WorldCreator.Properties.LoadBiome(path). Any
        // other file returns null. The second argument is the change type for dropped biomes.
        tree.SetDropFromOSCallback(s => s.EndsWith(BiomeSettings.GzBiomesExtension)
                                        || s.EndsWith("." + BiomeSettings.BiomesExtension)
                                        || s.EndsWith("." + Biome.PackedBiomeExtension)
                                            ? WorldCreator.Properties.LoadBiome(s)
                                            : null, PropertyChangedType.AllChanged);
        tree.SetCustomProperty("Event", PropertyChangedType.TextureDistributionChanged);
        // The tree is filled from the current root biome when the panel is built. SetupBaseShape
        // calls Set again when an import replaces the root.
        tree.Set(new TreeViewElementBiome(WorldCreator.Properties.BiomeSettings.RootBiome), false, false);

        UIBuilder.BuildUI(content, typeof(BiomeSettings), null, new UIPropertyInfo(() => WorldCreator.Properties.BiomeSettings));

        // Adds a new child biome as an undoable action. The child is built and prepared by
        // AfterDeserialization once, when the button is clicked. The do and undo closures then
        // share that instance, so redo inserts the same object that undo removed.
        addBiomeButton.OnClick += (c, e) => {
            BiomeSettings settings = WorldCreator.Properties.BiomeSettings;
            Biome toBeAdded = new();
            toBeAdded.AfterDeserialization();
            // The parent is fixed at click time: the selected biome, or the root when nothing is
            // selected. A later change of selection does not move where redo puts the child.
            Biome parent = settings.SelectedBiome ?? settings.RootBiome;
            ActionManager.Get.Do("", () => {
                parent.Add(toBeAdded);
                WorldCreator.Change(PropertyChangedType.BiomeDistributionChanged);
            }, () => {
                parent.Remove(toBeAdded);
                WorldCreator.Change(PropertyChangedType.BiomeDistributionChanged);
            }, false, null);
        };
        // The tree reports a pair, and the biome of its second element becomes the selected biome,
        // which raises the OnBiomeSelected handlers that the panels below subscribe to.
        tree.OnSelected += tuple => WorldCreator.Properties.BiomeSettings.SelectedBiome = tuple.Item2.Item;

        // Each of these factories subscribes to BiomeSettings events itself. Creating them is
        // enough to keep them in step with the selection.
        Control biomeTab = SetupBaseShape(tree);
        Control map = createMapPanel();
        Control customBaseShape = createCustomBaseShapePanel();
        Control filters = createFiltersPanel();
        Control materials = createMaterialsPanel();
        Control foliage = new Control {
            Name = "",
        };

        content.Add(biomeTab);
        content.Add(map);
        content.Add(customBaseShape);
        content.Add(filters);
        content.Add(materials);
        content.Add(foliage);

        // Subscribed before the state is reset below, so a selection-change event raised by the
        // reset already updates the panels.
        WorldCreator.Properties.BiomeSettings.OnPropertySelected += switchPropertyPanel;
        // The selected property and the selected biome are reset when the panel is built, so the
        // editor starts with nothing selected.
        WorldCreator.Properties.BiomeSettings.SelectedProperty = BiomeProperty.None;
        WorldCreator.Properties.BiomeSettings.SelectedBiome = null!;

        // A fill control with a tiny fill share closes the column. It takes up spare height
        // without pushing the enabled panel out of place.
        content.Add(new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Fill,
            VerticalFillPercentage = 0.0001f
        });

        // The explicit call disables every panel whether or not the setters above raised an event.
        switchPropertyPanel(BiomeProperty.None);

        return result;

        // First disables all six panels, then enables only the one matching the property.
        // BiomeProperty.None, and any value not listed in the switch, leaves all six disabled.
        void switchPropertyPanel(BiomeProperty property) {
            biomeTab.Enabled = false;
            map.Enabled = false;
            customBaseShape.Enabled = false;
            filters.Enabled = false;
            materials.Enabled = false;
            foliage.Enabled = false;

            switch (property) {
                case BiomeProperty.Map:
                    map.Enabled = true;
                    break;
                case BiomeProperty.CustomBaseShape:
                    customBaseShape.Enabled = true;
                    break;
                case BiomeProperty.Filters:
                    filters.Enabled = true;
                    break;
                case BiomeProperty.Materials:
                    materials.Enabled = true;
                    break;
                case BiomeProperty.Biome:
                    biomeTab.Enabled = true;
                    break;
                case BiomeProperty.Foliage:
                    foliage.Enabled = true;
                    break;
            }
        }
    }

    private static void AddMarginBottom(Control a, float v = 10, float height = 10) {
    }

    /// <summary>
    /// Builds a Button-styled control sized to its text with alignment 1 and a small margin. It is
    /// not attached to any parent, so callers add it themselves.
    /// </summary>
    public static Control CreateSmallButton(string text) =>
        new Control {
            StyleName = "Button",
            Text = text,
            LayoutMode = LayoutMode.Content,
            HorizontalAlignment = 1,
            Margin = new(2f, 2f, 0, 0),
        };

    /// <summary>
    /// Builds a header row whose children are not stacked, because it has no layout direction: the
    /// title and the small button are each placed by their own alignment. Returns the button so
    /// that callers can attach OnClick.
    /// </summary>
    public static Control AddTitleWithButton(Control container, string title, string buttonText) {
        Control panel = container.AddGet(new Control() {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.None,
            Margin = (new(0f, 0f, 0f, 0f)),
        });

        Control header = AddTitle(panel, title, false, false);
        // The header's Margin is listed among its OverrideProperties before the vertical alignment
        // is set to 0.
        header.OverrideProperties.Add("Margin");
        header.VerticalAlignment = 0;

        Control button = panel.AddGet(CreateSmallButton(buttonText));
        return button;
    }


    /// <summary>
    /// Adds a Button-styled control that is as wide as its text and has a fixed height, 20 by
    /// default, with alignment 1.
    /// </summary>
    private static Control AddButton(Control container, string buttonText, float height = 20) {
        Control button = container.AddGet(new Control {
            StyleName = "Button",
            Text = buttonText,
            HorizontalLayoutMode = LayoutMode.Content,
            VerticalLayoutMode = LayoutMode.Absolute,
            AbsoluteHeight = height,
            HorizontalAlignment = 1,
            Margin = new(0, (0), 0, (0)),
        });
        return button;
    }

    /// <summary>
    /// Biome settings panel, enabled for BiomeProperty.Biome. It has a title row with Export and
    /// Import buttons and a scrolling list generated for the selected biome and each of its
    /// children's distribution settings. The tree is passed in so that importing a new root biome
    /// can reset it.
    /// </summary>
    private static Control SetupBaseShape(TreeView<Biome> baseShapeTreeView) {
        Control tileable = AddContainer(
            new Control {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Name = ("TitlePanel"),
            });
        AddMarginBottom(tileable);

        Control titleRow = tileable.AddGet(new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Horizontal
        });
        Control title = titleRow.AddGet(new Control {
            TemplateControl = ("Header")
        });
        // The header template takes its text from the Description+ custom property. The reset
        // handle resets the controls in the container that follows the header.
        title.SetCustomProperty("Description+", Strings.MenuCategory_Settings);
        addResetPanelHandle(title, true);
        titleRow.Add(new Control { LayoutMode = LayoutMode.Fill });

        Control exText = titleRow.AddGet(CreateSmallButton(Strings.MenuCategory_Export));
        Control imText = titleRow.AddGet(CreateSmallButton(Strings.Word_Import_Verb));
        imText.Margin = new(5, 2, 0, 0);
        // Exports the selected biome to a file chosen in a save dialog. The suggested name is the
        // biome's name plus the biome extension; with no selection the name part is empty. A
        // cancelled dialog returns early. Exceptions thrown while saving are logged and not
        // rethrown.
        exText.OnClick += (c, e) => {
            if (!FileDialog.SaveFile(ref WorldCreator.User.BiomeSaveFolder,
                    WorldCreator.Properties.BiomeSettings.SelectedBiome?.Name + "." + BiomeSettings.BiomesExtension, out var result,
                    new FileDialog.Filter(Strings.File_WorldCreatorBiome, BiomeSettings.BiomesExtension))) return;
            try {
                WorldCreator.Properties.SaveBiome(WorldCreator.Properties.BiomeSettings.SelectedBiome, result.Item1);
            } catch (Exception ex) {
                Logger.Log(Strings.Exception_SaveFailed, ex, LogType.Error);
            }
        };
        // Replaces the selected biome with a biome loaded from a file, as one undoable action. Do
        // unloads the old biome and puts the new one in its place. Undo unloads the new biome and
        // restores the old one. With no biome selected, reading its Parent throws, and the catch
        // logs that exception as a load failure.
        imText.OnClick += (c, e) => {
            if (!FileDialog.OpenFile(ref WorldCreator.User.ProjectSaveFolder, out string result, new FileDialog.Filter(
                    Strings.File_WorldCreatorProject + "/" + Strings.File_WorldCreatorBiome, BiomeSettings.UnpackedBiomesExtension, BiomeSettings.BiomesExtension))) return;
            try {
                Biome biome = WorldCreator.Properties.LoadBiome(result);
                Biome previousBaseShape = WorldCreator.Properties.BiomeSettings.SelectedBiome!;
                var parent = previousBaseShape.Parent;
                ActionManager.Get.Do("", () => {
                        previousBaseShape.Unload();
                        // A biome without a parent is the root, so it is replaced through
                        // RootBiome and the tree is reset to the new root. Any other biome is
                        // swapped in place in its parent.
                        if (parent == null) {
                            WorldCreator.Properties.BiomeSettings.RootBiome = biome;
                            baseShapeTreeView.Set(new TreeViewElementBiome(biome), false, false);
                        } else {
                            // The old biome is found by reference, not by equality, so a sibling
                            // that compares equal is never the one replaced. Removing and
                            // inserting at the same index keeps the sibling order: replacing the
                            // middle of three children leaves the new biome at index 1.
                            int pos = 0;
                            for (int index = 0; index < parent.Count; index++) {
                                if (!ReferenceEquals(parent[index], previousBaseShape)) continue;
                                pos = index;
                                break;
                            }

                            parent.RemoveAt(pos);
                            parent.Insert(pos, biome);
                        }

                        WorldCreator.Properties.BiomeSettings.SelectedBiome = biome;

                        WorldCreator.Change(PropertyChangedType.AllChanged);
                    },
                    () => {
                        biome.Unload();
                        if (parent == null) {
                            WorldCreator.Properties.BiomeSettings.RootBiome = previousBaseShape;
                            baseShapeTreeView.Set(new TreeViewElementBiome(previousBaseShape), false, false);
                        } else {
                            // Undo searches for the new biome by reference in the same parent and
                            // puts the previous biome back at that index.
                            int pos = 0;
                            for (int index = 0; index < parent.Count; index++) {
                                if (!ReferenceEquals(parent[index], biome)) continue;
                                pos = index;
                                break;
                            }

                            parent.RemoveAt(pos);
                            parent.Insert(pos, previousBaseShape);
                        }

                        WorldCreator.Properties.BiomeSettings.SelectedBiome = previousBaseShape;
                        WorldCreator.Change(PropertyChangedType.AllChanged);
                    },
                    false,
                    wasDone => {
                        if (wasDone) previousBaseShape.Dispose();
                        else biome.Dispose();
                    });
            } catch (Exception ex) {
                Logger.Log(Strings.Exception_LoadFailed, ex, LogType.Error);
            }
        };

        // Scrolling list rebuilt for the selected biome. The Padding gives it space at the end of
        // its content.
        Control biomeContainer = tileable.AddGet(new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical,
            VerticalScroll = true,
            ClipContent = true,
            Padding = new Margin(0, 0, 0, 6)
        });
        // Set by hierarchy changes and consumed on the next render of the tree, so several changes
        // in one frame cause only one rebuild.
        bool needsRebuild = false;

        // Clears the list and, for a non-null biome, builds the Biome UI. It then adds a title and
        // distribution settings for each direct child. A null biome leaves the list empty and
        // disabled.
        void rebuildBiomeList(Biome biome) {
            biomeContainer.ClearAndDelete();
            if (biome == null) {
                biomeContainer.Enabled = false;
                return;
            }

            biomeContainer.Enabled = true;
            UIBuilder.BuildUI(biomeContainer, typeof(Biome), null, new UIPropertyInfo(() => biome));
            foreach (Biome child in biome) {
                // The index is read on each pass, but the child blocks are added to `last` and not
                // to the list itself. The count does not change, so every child ends up inside the
                // control that BuildUI added last.
                Control last = biomeContainer[biomeContainer.Count - 1];
                Control childTitle = AddTitle(last, child.Name, true, false);
                childTitle.Margin = new Margin(0, 10, 0, 0);
                // The child's title gets Tag listed among its OverrideProperties.
                childTitle.OverrideProperties.Add("Tag");
                UIBuilder.BuildUI(last, typeof(Biome.BiomeDistributionSettings), null, new UIPropertyInfo(() => child.BiomeDistribution));
            }

            // The biome overlay depends on this biome's data, so it is refreshed only while
            // ShowBiomes is on.
            if (WorldCreator.Properties.Scene.ShowBiomes) WorldCreator.Change(PropertyChangedType.TextureSettingsChanged);
        }

        baseShapeTreeView.OnHierarchyChanged += () => needsRebuild = true;
        // The deferred rebuild always reads the biome selected at render time, not the one
        // selected when the hierarchy changed.
        baseShapeTreeView.OnBeforeRenderControl += (info, control) => {
            if (needsRebuild) rebuildBiomeList(WorldCreator.Properties.BiomeSettings.SelectedBiome);
            needsRebuild = false;
        };
        WorldCreator.Properties.BiomeSettings.OnBiomeSelected += rebuildBiomeList;
        // The selection handler is removed together with the list, so the long-lived BiomeSettings
        // does not keep calling it for deleted controls.
        biomeContainer.OnDelete += c => WorldCreator.Properties.BiomeSettings.OnBiomeSelected -= rebuildBiomeList;

        return tileable;
    }

    /// <summary>
    /// Map panel, enabled for BiomeProperty.Map. It is rebuilt on every biome selection with a map
    /// preview, the MapInfo settings and a button that requests the satellite map at full
    /// resolution.
    /// </summary>
    private static Control createMapPanel() {
        Control container = AddContainer(new Control {
            VerticalLayoutMode = LayoutMode.Shrink,
            HorizontalLayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Name = (""),
        });
        AddMarginBottom(container);
        AddTitle(container, Strings.Property_Map, false, false);

        WorldCreator.Properties.BiomeSettings.OnBiomeSelected += biome => {
            // ClearAndDelete also removes the title, so the title is added again before the null
            // check. This way a deselected biome still shows the heading.
            container.ClearAndDelete();
            AddTitle(container, Strings.Property_Map, false, false);
            if (biome == null) return;

            container.AddGet(new Control {
                Margin = TitleMargin
            });
            Control mapPanel = container.AddGet(new Control {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Margin = new(0, 10, 0, 0)
            });
            mapPanel.AddGet(new MapPreviewControl(biome) {
                HorizontalLayoutMode = LayoutMode.Fill,
                StyleName = ("")
            });
            UIBuilder.BuildUI(mapPanel, typeof(MapInfo), null, new UIPropertyInfo(() => biome.Map));
            Control satelliteButton = mapPanel.AddGet(new Control {
                StyleName = "Button",
                Text = (""),
                HorizontalLayoutMode = LayoutMode.Content,
                VerticalLayoutMode = LayoutMode.Absolute,
                AbsoluteHeight = 20,
                HorizontalAlignment = 0,
                Margin = new(0, 10, 0, 0)
            });
            // The full-resolution flag is set first, so the satellite update that follows runs
            // with it already on.
            satelliteButton.OnClick += (c, e) => {
                WorldCreator.Properties.TerrainBase.FullSatelliteResolution = true;
                WorldCreator.Generator.UpdateSatelliteMap();
            };
        };

        return container;
    }

    /// <summary>
    /// Custom base shape panel, enabled for BiomeProperty.CustomBaseShape. The title button creates
    /// or deletes the selected biome's custom base shape. The controls under it are rebuilt on each
    /// biome selection and shown only while a shape exists.
    /// </summary>
    private static Control createCustomBaseShapePanel() {
        Control tileable = AddContainer(new Control {
            VerticalLayoutMode = LayoutMode.Shrink,
            HorizontalLayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Name = (""),
        });
        AddMarginBottom(tileable);

        Control customCreateButton = AddTitleWithButton(tileable, Strings.MenuCategory_CustomBaseShape,
            Strings.Word_Create_Verb);
        tileable.AddGet(new Control {
            Margin = TitleMargin
        });

        Control toHide = tileable.AddGet(new Control {
            VerticalLayoutMode = LayoutMode.Shrink,
            HorizontalLayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
        });

        // Synchronizes the panel with a biome's shape. It shows the editor controls only when the
        // shape exists, pushes the shape's state through the renderer's main command list, and
        // changes the title button between Create and Delete.
        void UpdateBaseShapePanel(Biome b) {
            toHide.Enabled = b.CustomBaseShape.Created;
            b.CustomBaseShape.Update(WorldCreator.Renderer.MainCommandList, false);

            customCreateButton.Text = b.CustomBaseShape.Created
                ? Strings.Word_Delete_Verb
                : Strings.Word_Create_Verb;
        }

        // Rebuilds every editor control for the newly selected biome. A null biome leaves the area
        // empty and disabled.
        WorldCreator.Properties.BiomeSettings.OnBiomeSelected += b => {
            toHide.ClearAndDelete();
            if (b == null!) {
                toHide.Enabled = false;
                return;
            }

            BaseShapeEditor baseShapeEditor = WorldCreator.SceneView.BaseShapeEditor;

            Control subdivisionPanel = toHide.AddGet(new Control {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Padding = new Margin(2),
            });
            subdivisionPanel.AddGet(new Control { TemplateControl = "Header" })
                .SetCustomProperty("Description+", Strings.Word_Subdivision_Noun);
            Control subMinus = subdivisionPanel.AddGet(new Control {
                StyleName = "Button",
                Text = "-",
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Content,
                AbsoluteWidth = 20,
                Margin = new(0)
            });
            Control subPlus = subdivisionPanel.AddGet(new Control {
                StyleName = "Button",
                Text = "+",
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Content,
                AbsoluteWidth = 20,
                Margin = new(5, 0, 0, 0)
            });
            Control subNumber = subdivisionPanel.AddGet(new Control {
                StyleName = "Button",
                Text = baseShapeEditor.GetSubdivision().ToString(),
                HorizontalLayoutMode = LayoutMode.Content,
                VerticalLayoutMode = LayoutMode.Content,
                VerticalAlignment = 0,
                Margin = new(10, 0, 0, 0),
            });

            // Clamps the subdivision to the range 2 to 10 before applying it, then refreshes the
            // heightmap browser and the number label. At 10, + asks for 11, gets 10, and still
            // reapplies and invalidates.
            void setSubdivision(int value) {
                value = value.Clamp(2, 10);
                baseShapeEditor.SetSubdivision(value);
                WorldCreator.SceneView.HeightmapBrowser.Invalidate();
                subNumber.Text = value.ToString()!;
            }

            // Both buttons react on mouse-down and read the editor's current subdivision each
            // time, so they step from the live value and not from the label.
            subMinus.OnMouseDown += (co, e) => setSubdivision(baseShapeEditor.GetSubdivision() - 1);
            subPlus.OnMouseDown += (co, e) => setSubdivision(baseShapeEditor.GetSubdivision() + 1);
            UIBuilder.BuildUI(toHide, typeof(CustomBaseShape), null,
                new UIPropertyInfo(() => b.CustomBaseShape));

            Control mapPanel = toHide.AddGet(new Control {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Margin = new(0f, (0f), 0, (0f)),
            });

            Control applyMap = AddButton(mapPanel, Strings.Button_CustomBaseShape_ApplyMap, 20);
            applyMap.HorizontalAlignment = 1;
            applyMap.Margin = new(0f, 15f, 0f, 0f);

            var baseShapeEditPanel = toHide.AddGet(new Control {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
            });
            UIBuilder.BuildUI(baseShapeEditPanel, typeof(BaseShapeEditor), null,
                new UIPropertyInfo(() => WorldCreator.SceneView.BaseShapeEditor));

            // Created on the first Apply click and then reused, so each later click passes the
            // same delegate instances to ActionManager.
            Action? doAction = null, undoAction = null;

            // Switches between map mode, where only the map panel is enabled, and editing mode,
            // where only the edit panel is enabled, and stores the choice in UseMap.
            // BaseShapeChanged is raised only when the value actually changes.
            void setMapEnabled(bool active) {
                bool oldactive = WorldCreator.Properties.BiomeSettings.SelectedBiome.CustomBaseShape.UseMap;
                mapPanel.Enabled = active;
                baseShapeEditPanel.Enabled = !active;
                WorldCreator.Properties.BiomeSettings.SelectedBiome.CustomBaseShape.UseMap = active;
                if (active != oldactive) WorldCreator.Change(PropertyChangedType.BaseShapeChanged);
                toHide.UpdateControlsUI();
            }

            MemberNameControl usemap = new MemberNameControl(Strings.Property_UseMap, PropertyChangedType.BaseShapeChanged);
            // The Use map toggle is placed at position 3 among the area's children and is not
            // appended. Its setter goes through setMapEnabled, so both panels follow the toggle.
            toHide.Insert(3, usemap.Create(
                new UIDataInfoDelegates((v) => setMapEnabled((bool)v), () => b.CustomBaseShape.UseMap,
                    false, PropertyChangedType.BaseShapeChanged)));

            // Apply is undoable. Do applies the map to the editor and leaves map mode; undo only
            // switches map mode back on.
            applyMap.OnClick += (c, e) => {
                ActionManager.Get.Do("", doAction ??= () => {
                    WorldCreator.SceneView.BaseShapeEditor.ApplyMap();
                    setMapEnabled(false);
                }, undoAction ??= () => {
                    setMapEnabled(true);
                }, false, null);
            };

            // Puts the panels in line with the stored flag. The value equals the current UseMap,
            // so this raises no change event.
            setMapEnabled(WorldCreator.Properties.BiomeSettings.SelectedBiome!.CustomBaseShape.UseMap);

            Control rightmargin = baseShapeEditPanel.AddGet(new Control {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Absolute,
                AbsoluteHeight = 15,
                Margin = new(0, 10, 0, 0)
            });
            Control rotateTooltip = rightmargin.AddGet(new Control {
                Name = "",
                TemplateControl = "Header",
                Text = Strings.Enum_EditModeType_Rotate
            });
            rotateTooltip.SetCustomProperty("Description+", Strings.Enum_EditModeType_Rotate);

            Control rotateLeft = rightmargin.AddGet(new Control {
                StyleName = "Button",
                Text = Strings.Button_CustomBaseShape_RotateNeg90,
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                AbsoluteWidth = 80
            });
            // Rotation buttons react on mouse-down and call the editor directly, without going
            // through ActionManager here.
            rotateLeft.OnMouseDown += (co, e) => WorldCreator.SceneView.BaseShapeEditor.RotateLeft();
            Control rotateRight = rightmargin.AddGet(new Control {
                StyleName = "Button",
                Text = Strings.Button_CustomBaseShape_RotatePos90,
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                AbsoluteWidth = 80,
                Margin = new(5, 0, 0, 0)
            });
            rotateRight.OnMouseDown += (co, e) => WorldCreator.SceneView.BaseShapeEditor.RotateRight();

            Control mirrorTooltip = baseShapeEditPanel.AddGet(new Control {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Absolute,
                AbsoluteHeight = 15,
                Margin = new(0, 10, 0, 0)
            });
            Control mirrorRow = mirrorTooltip.AddGet(new Control {
                Name = "",
                TemplateControl = "Header",
                Text = Strings.Word_Mirror_Verb
            });
            mirrorRow.SetCustomProperty("Description+", Strings.Word_Mirror_Verb);

            Control mirrorLeft = mirrorTooltip.AddGet(new Control {
                StyleName = "Button",
                Text = Strings.Word_Mirror_Verb + " " + Strings.Abbreviation_X_Coordinate,
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                AbsoluteWidth = 80
            });
            // The first mirror button calls FlipX and the second calls FlipZ.
            mirrorLeft.OnMouseDown += (co, e) => WorldCreator.SceneView.BaseShapeEditor.FlipX();
            Control mirrorRight = mirrorTooltip.AddGet(new Control {
                StyleName = "Button",
                Text = Strings.Word_Mirror_Verb + " " + Strings.Abbreviation_Y_Coordinate,
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                AbsoluteWidth = 80,
                Margin = new(5f, 0f, 0f, 0f)
            });
            mirrorRight.OnMouseDown += (co, e) => WorldCreator.SceneView.BaseShapeEditor.FlipZ();

            Control reset = baseShapeEditPanel.AddGet(new Control {
                HorizontalLayoutMode = LayoutMode.Shrink,
                VerticalLayoutMode = LayoutMode.Absolute,
                AbsoluteHeight = 20,
                HorizontalAlignment = 0,
                Margin = new(0, 25, 0, 0)
            });
            Control resetClear = reset.AddGet(new Control {
                StyleName = "Button",
                Text = Strings.Button_CustomBaseShape_Flatten,
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                AbsoluteWidth = 110
            });
            // Flatten calls Clear(true), and Reset calls ResetFromBaseShape(true), on the scene
            // view's base shape editor.
            resetClear.OnClick += (co, e) => WorldCreator.SceneView.BaseShapeEditor.Clear(true);
            Control resetFromBaseShape = reset.AddGet(new Control {
                StyleName = "Button",
                Text = Strings.Word_Reset_Verb,
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                AbsoluteWidth = 110,
                Margin = new(15, 0, 0, 0)
            });
            resetFromBaseShape.OnClick += (co, e) => WorldCreator.SceneView.BaseShapeEditor.ResetFromBaseShape(true);
            Control import = reset.AddGet(new Control {
                StyleName = "Button",
                Text = Strings.Word_Import_Verb,
                HorizontalLayoutMode = LayoutMode.Absolute,
                VerticalLayoutMode = LayoutMode.Fill,
                AbsoluteWidth = 110,
                Margin = new(15, 0, 0, 0)
            });
            import.OnClick += (co, e) => {
                // When a file is chosen, the image is imported into the editor and its folder is
                // stored as LastBaseShapeImportFolder. A cancelled dialog changes nothing.
                if (FileDialog.OpenFile(ref WorldCreator.User.BaseShapeImportFolder, out string path,
                        new FileDialog.Filter(Strings.Word_ImageFile_Noun,
                            new[] { "", "", "", "", "", "", "", "", "" }))) {
                    WorldCreator.SceneView.BaseShapeEditor.Import(path);
                    WorldCreator.User.LastBaseShapeImportFolder = Path.GetDirectoryName(path);
                }
            };

            // Called after all controls exist, so the visibility and the button text match the
            // newly selected biome.
            UpdateBaseShapePanel(b);
        };

        // Creating or deleting a shape runs in one action group. The editor call and the undoable
        // flag change are therefore undone together. Example: with Created false, Create() runs,
        // do sets Created true, and the button then reads Delete.
        customCreateButton.OnClick += (c, e) => {
            ActionManager.Get.OpenGroup("");
            // The biome is captured when the button is clicked, so undo and redo change that biome
            // even after the selection moves on.
            Biome selectedBiome = WorldCreator.Properties.BiomeSettings.SelectedBiome!;
            bool enabled = selectedBiome.CustomBaseShape.Created;
            if (enabled) {
                WorldCreator.SceneView.BaseShapeEditor.Delete();
            } else {
                WorldCreator.SceneView.BaseShapeEditor.Create();
            }

            ActionManager.Get.Do("", () => {
                selectedBiome.CustomBaseShape.Created = !enabled;
                UpdateBaseShapePanel(selectedBiome);
                WorldCreator.Change(PropertyChangedType.BaseShapeChanged);
            }, () => {
                selectedBiome.CustomBaseShape.Created = enabled;
                UpdateBaseShapePanel(selectedBiome);
                WorldCreator.Change(PropertyChangedType.BaseShapeChanged);
            }, false, null);
            ActionManager.Get.CloseGroup();
        };
        return tileable;
    }

    /// <summary>
    /// Filters panel, enabled for BiomeProperty.Filters. It has the filter list, a settings box for
    /// the selected filter with a preset bar, and the filter's distribution editor. The settings
    /// box stays disabled until a filter is selected.
    /// </summary>
    private static Control createFiltersPanel() {
        Control result = new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical,
            Name = ("Content"),
            ClipContent = true,
            ExcludeSelfClip = true
        };

        Control left = AddContainer(result);
        Control headerPanel = AddTitleWithButton(left, Strings.MenuCategory_Filters,
            Strings.Button_Filters_AddFilter);
        // The filter list comes from a Content template whose FilterListState names the item
        // container and item template. Its Tag points at the header's add button.
        left.AddGet(new Control {
            TemplateControl = "Content",
            Tag = headerPanel,
            Margin = TitleMargin,
            OverrideProperties = { nameof(Control.State) },
            State = new FilterListState { Container = "items", ItemTemplate = "filteritem" }
        }).OverrideProperties.Add("Tag");

        Control filterSettings = AddContainer(result);
        filterSettings.Name = ("");
        filterSettings.Enabled = false;
        AddMarginBottom(filterSettings, 0);
        AddTitle(filterSettings, Strings.MenuCategory_Settings, true, true);
        // The preset bar's save callback writes the current filter's serialized JSON to the chosen
        // path. With no selected filter it logs an error and writes no file.
        PresetSelectorBar presetControl = filterSettings.AddGet(new PresetSelectorBar(path => {
            string? json = WorldCreator.Properties.BiomeSettings.SelectedFilter?.Settings?.Filter is { } currentFilter
                ? Helper.SerializeWc<IFilter>(currentFilter)
                : null;
            if (json == null) Logger.Log("", LogType.Error);
            else File.WriteAllText(path, json);
        }));
        // Shared state of the preset flow. It holds the filter object being previewed, its JSON
        // from before the preview, and the JSON of the preset last loaded.
        string? savedFilterJson = null;
        string? loadedJson = null;
        IFilter? filter = null;

        // Records the selected filter and its serialized state. Later restores write that JSON
        // back into this same object.
        void SaveFilterState() {
            filter = WorldCreator.Properties.BiomeSettings.SelectedFilter?.Settings?.Filter;
            savedFilterJson = Helper.SerializeWc<IFilter>(filter);
        }

        // Applies a chosen preset to the filter in place. Any object that is not a text preset
        // restores the saved JSON. A preset with empty text is logged and ignored. PopulateObject
        // writes into the existing filter instance, so other references to that filter stay valid.
        void LoadFilterPreset(object o) {
            if (o is not PresetFileText presetObject) {
                JsonConvert.PopulateObject(savedFilterJson, filter, JsonSettingsProvider.GetDefaultSettings());
                WorldCreator.Change(PropertyChangedType.FilterChanged);
                return;
            }

            if (!presetObject.IsLoaded)
                presetObject.Load();

            if (string.IsNullOrEmpty(presetObject.TextData)) {
                Logger.Log("Cannot load texture settings, preset was not loaded correctly. The file is empty", LogType.Error);
                return;
            }

            loadedJson = presetObject.TextData;
            JsonConvert.PopulateObject(loadedJson, filter, JsonSettingsProvider.GetDefaultSettings());
            WorldCreator.Change(PropertyChangedType.FilterChanged);
        }

        // Runs when the preset popup closes. If nothing was selected, or no preset was loaded, it
        // restores the saved JSON. Otherwise it records an undo entry that moves between the
        // loaded and the saved JSON.
        void CombinedModeOrDistributionChanged(bool selected) {
            if (!selected || string.IsNullOrEmpty(loadedJson)) {
                JsonConvert.PopulateObject(savedFilterJson, filter, JsonSettingsProvider.GetDefaultSettings());
                WorldCreator.Change(PropertyChangedType.FilterChanged);
                return;
            }

            // The JSON strings and the filter are copied into locals, so this undo entry keeps its
            // own values after the shared variables change on the next popup.
            string newPreset = loadedJson;
            string? oldPreset = savedFilterJson;
            IFilter? targetFilter = filter;
            ActionManager.Get.Add("Combined Mode", () => {
                JsonConvert.PopulateObject(newPreset, targetFilter, JsonSettingsProvider.GetDefaultSettings());
                WorldCreator.Change(PropertyChangedType.FilterChanged);
                filterSettings.UpdateControlsUI();
            }, () => {
                JsonConvert.PopulateObject(oldPreset, targetFilter, JsonSettingsProvider.GetDefaultSettings());
                WorldCreator.Change(PropertyChangedType.FilterChanged);
                filterSettings.UpdateControlsUI();
            }, null);
            filterSettings.UpdateControlsUI();
        }

        presetControl.PresetsChanged += SaveFilterState;
        presetControl.PresetChosen += LoadFilterPreset;
        presetControl.PresetPopupClosed += CombinedModeOrDistributionChanged;
        filterSettings.VerticalScroll = true;
        filterSettings.ClipContent = true;

        // The outer box provides spacing; the variable is then pointed at an inner vertical
        // control, which is where the selected filter's settings are generated.
        Control filterSetting = AddContainer(filterSettings);
        filterSetting.Margin = new Margin(0, 5, 0, 0);
        filterSetting = filterSetting.AddGet(new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical
        });

        Control cc = AddContainer(filterSettings);
        cc.Margin = new Margin(0, 10, 0, 0);
        Control contentFilter = cc.AddGet(new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical
        });
        AddTitle(contentFilter, Strings.Property_Distribution, true, true);
        // The distribution editor reads and writes the selected filter's root distribution through
        // the getter and setter lambdas. The getter returns null when no filter is selected.
        DistributionControl filterFalloffDistribution = contentFilter.AddGet(new DistributionControl(() => WorldCreator.Properties.BiomeSettings.SelectedFilter?.Distribution.RootDistribution, a => WorldCreator.Properties.BiomeSettings.SelectedFilter.Distribution.RootDistribution = a) {
            VerticalScroll = false,
            ClipContent = false
        });
        contentFilter.SetCustomProperty("Event", PropertyChangedType.FilterChanged);

        // Runs on every filter selection. With no filter it disables the settings box. Otherwise
        // it rebinds the preset bar to the presets for the filter's concrete type, rebuilds the
        // settings UI and refreshes the distribution editor. While the heatmap is shown it is
        // refreshed before and after.
        void FilterPresetChanged() {
            FilterProperties? f = WorldCreator.Properties.BiomeSettings.SelectedFilter;
            if (WorldCreator.User.ShowHeatmap) WorldCreator.Change(PropertyChangedType.HeatmapChanged);
            if (f == null) {
                filterSettings.Enabled = false;
                return;
            }

            Type filterType = f.Settings.Filter.GetType();
            // Presets are listed per concrete filter type, so a filter of one type is only offered
            // presets for that same type.
            presetControl.DataObjectFunc = new UIDataInfoDelegates(null!, () => WorldCreator.User.PresetManager.GetFilterPresets(filterType), null, PropertyChangedType.Nothing);
            presetControl.UpdateControlsUI();
            filterSettings.Enabled = true;
            filterSetting.ClearAndDelete();
            UIBuilder.BuildUI(filterSetting, typeof(FilterSettings), null, new UIPropertyInfo(() => f.Settings));
            filterFalloffDistribution.UpdateControlsUI();
            if (WorldCreator.User.ShowHeatmap) WorldCreator.Change(PropertyChangedType.HeatmapChanged);
        }

        WorldCreator.Properties.BiomeSettings.OnFilterSelected += p => FilterPresetChanged();

        return result;
    }

    /// <summary>
    /// Adds a double-click reset to a header. It calls the reset Action stored as a custom property
    /// on each following control and stops at the first control marked NoReset. All resets run in
    /// one Reset group, so a single undo reverses all of them.
    /// </summary>
    private static void addResetPanelHandle(Control a, bool value = true) {
        a.OnDoubleClick += (control, ev) => {
            ActionManager.Get.OpenGroup("Reset");

            Control resetControl = a;
            // With value true the walk starts at the first child of the control after the header.
            // An empty container closes the group at once and resets nothing.
            if (value) {
                Control container = a.NextControl;
                if (container.Count == 0) {
                    ActionManager.Get.CloseGroup();
                    return;
                }

                resetControl = container[0];
                do {
                    if (resetControl.GetCustomProperty("NoReset", true) != null) break;
                    if (resetControl.GetCustomProperty("", false) is Action resetAction) resetAction();
                    resetControl = resetControl.NextControl;
                } while (resetControl != null);
            } else {
                // With value false the walk covers the header's own following siblings until the
                // end of the chain or a NoReset marker.
                while ((resetControl = resetControl.NextControl) != null) {
                    if (resetControl.GetCustomProperty("NoReset", true) != null) break;
                    if (resetControl.GetCustomProperty("", false) is Action resetAction) resetAction();
                }
            }

            ActionManager.Get.CloseGroup();
        };
    }

    /// <summary>
    /// Wraps a text description in a box that is added to the given container, and returns that box
    /// rather than the text control.
    /// </summary>
    private static Control AddInfoControl(Control container, string info) {
        container = AddContainer(container);
        container.AddGet(new Control {
            StyleName = "Description",
            Text = info,
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Content,
        });

        return container;
    }

    /// <summary>
    /// Adds a Header-template control whose text is set through the Description+ custom property,
    /// and gives it the double-click reset described above. resetNextContainer decides whether the
    /// reset walks into the next container or along the header's siblings.
    /// </summary>
    public static Control AddTitle(Control c, string text, bool resetable, bool resetNextContainer) {
        Control result = c.AddGet(new Control {
            TemplateControl = "Header",
        });

        result.SetCustomProperty("Description+", text);
        addResetPanelHandle(result, resetNextContainer);
        return result;
    }

    /// <summary>
    /// Adds a Heading-styled line of text with the same double-click reset.
    /// </summary>
    private static void AddTooltip(Control container, string s, bool resetable, bool resetNextContainer) {
        Control tooltip = container.AddGet(new Control {
            LayoutMode = LayoutMode.Content,
            Margin = new Margin(0, 5, 0, 10),
            StyleName = "Heading",
            Text = s,
        });
        addResetPanelHandle(tooltip, resetNextContainer);
    }

    /// <summary>
    /// Materials panel, enabled for BiomeProperty.Materials. It has the material list, a settings
    /// area with a preset bar for the selected texture, and that texture's distribution editor. The
    /// settings area stays disabled until a texture is selected.
    /// </summary>
    private static Control createMaterialsPanel() {
        Control result = new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Name = "Content",
            ClipContent = true,
            ExcludeSelfClip = true
        };

        Control leftContainer = AddContainer(result);
        Control materialHeaderPanel = AddTitleWithButton(leftContainer, Strings.MenuCategory_Materials,
            Strings.Button_Materials_Add);
        // The material list comes from the Content template with a ColorListState whose Invert
        // flag is set. Its Tag is the header's add button.
        Control materialPresetsTreeView = leftContainer.AddGet(new Control {
            TemplateControl = "Content",
            Tag = materialHeaderPanel,
            Margin = TitleMargin,
            OverrideProperties = { nameof(Control.State) },
            State = new ColorListState { Container = "items", ItemTemplate = "coloritem", Invert = true }
        });
        materialPresetsTreeView.OverrideProperties.Add("Tag");
        Control materialPresetPanel = result.AddGet(new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            VerticalScroll = true,
            ClipContent = true,
            Name = ("MaterialSettingsPanel"),
            Enabled = (false),
        });
        Control materialPresetPanelSettingsContainer = AddContainer(materialPresetPanel);
        AddTitle(materialPresetPanelSettingsContainer, Strings.MenuCategory_Settings, true, true);
        Control innerMaterialPresetPanel = new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical,
            Padding = new Margin(0, 5, 0, 5),
            ExcludeSelfClip = true
        };

        materialPresetPanelSettingsContainer.Add(innerMaterialPresetPanel);

        // Saves the selected texture's settings as a material preset file. Null settings skip the
        // save.
        PresetSelectorBar loadPreset = innerMaterialPresetPanel.AddGet(new PresetSelectorBar(path => {
            TextureSettings settings = WorldCreator.Properties.BiomeSettings.SelectedTexture.Settings;
            if (settings == null) return;
            PresetFileMaterial.Save(settings, path);
        }) {
            Margin = new(0f, 8f)
        });
        loadPreset.DataObjectFunc = new UIDataInfoDelegates(null!, () => WorldCreator.User.PresetManager.MaterialPresets, null, PropertyChangedType.Nothing);
        Control textureContainer = innerMaterialPresetPanel.AddGet(new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical
        });

        Control textureDistributionPanel = AddContainer(materialPresetPanel);
        AddTitle(textureDistributionPanel, Strings.Property_Distribution, true, true);

        DistributionControl textureDistributionControl = textureDistributionPanel.AddGet(new DistributionControl(() => WorldCreator.Properties.BiomeSettings.SelectedTexture?.Distribution.RootDistribution, a => WorldCreator.Properties.BiomeSettings.SelectedTexture.Distribution.RootDistribution = a) {
            VerticalScroll = false,
            ClipContent = false
        });
        // The distribution area is given the TextureDistributionChanged change type through its
        // Event custom property.
        textureDistributionPanel.SetCustomProperty("Event", PropertyChangedType.TextureDistributionChanged);

        // Preview state shared by the preset handlers: the texture being previewed, its settings
        // from before the preview, the settings built from the current preset, and the preset last
        // applied.
        TextureProperties? property = null;
        TextureSettings? oldSettings = null;
        TextureSettings? newSettings = null;
        PresetFileMaterial? lastLoadedPreset = null;
        // On each texture selection the selected distribution effect is cleared and the settings
        // UI is rebuilt. A null texture disables the whole settings panel.
        WorldCreator.Properties.BiomeSettings.OnTextureSelected += p => {
            WorldCreator.Properties.BiomeSettings.SelectedDistributionEffect = null!;
            textureContainer.ClearAndDelete();
            if (p == null) {
                materialPresetPanel.Enabled = false;
                return;
            }

            materialPresetPanel.Enabled = true;
            UIBuilder.BuildUI(textureContainer, typeof(TextureSettings), null, new UIPropertyInfo(() => p?.Settings));
            textureDistributionControl.UpdateControlsUI();

            if (WorldCreator.User.ShowHeatmap) WorldCreator.Change(PropertyChangedType.HeatmapChanged);
        };

        // A new material can affect textures, substances and gradients, so all three change flags
        // are raised in one call, and the bound controls are refreshed.
        void TextureSettingsOnSettingChanged() {
            WorldCreator.Change(PropertyChangedType.TextureSettingsChanged | PropertyChangedType.SubstanceChanged | PropertyChangedType.GradientChanged);
            textureContainer.UpdateControlsUI();
        }

        // Previews a preset by swapping the texture's Settings object. A null or unrecognised
        // object puts back the original settings and disposes the preview. Choosing a different
        // preset first aborts the running generator.
        void LoadPreset(object o) {
            PresetFileMaterial? presetObject = o as PresetFileMaterial;
            if (!ReferenceEquals(presetObject, lastLoadedPreset)) {
                WorldCreator.AbortGenerator(false);
                lastLoadedPreset = presetObject;
            }

            if (presetObject == null) {
                WorldCreator.AbortGenerator(false);
                property!.Settings = oldSettings!;
                newSettings?.Dispose();
                newSettings = null;
                TextureSettingsOnSettingChanged();
                return;
            }

            if (!presetObject.IsLoaded)
                presetObject.Load();

            Dictionary<string, string> encodedFiles = new();
            // Each new preview disposes the previous preview's settings before building the next
            // one, so at most one preview object is kept at a time.
            newSettings?.Dispose();
            // The material is deserialized with a project configuration rooted at the preset's
            // unpacked folder. Each load gets a new dictionary for encoded files.
            newSettings = JsonConvert.DeserializeObject<TextureSettings>(presetObject.SerializedMaterial,
                JsonSettingsProvider.ConfigureProject(presetObject.UnpackedPath, ProjectType.Package, ProjectType.Package, encodedFiles));
            property!.Settings = newSettings!;
            TextureSettingsOnSettingChanged();
        }

        // Records which texture is being previewed and its current settings, so that the original
        // can be put back later.
        loadPreset.PresetsChanged += () => {
            property = WorldCreator.Properties.BiomeSettings.SelectedTexture;
            oldSettings = property.Settings;
            newSettings = null;
        };
        loadPreset.PresetChosen += LoadPreset;
        // On close, the preview reference is dropped without being disposed. Whatever settings the
        // texture holds at that point stay in use by it.
        loadPreset.PresetPopupClosed += selected => {
            newSettings = null;
            lastLoadedPreset = null;
        };

        return result;
    }

    /// <summary>
    /// Lighting tab: a scrolling area generated from the Scene type and bound to
    /// WorldCreator.Properties.Scene.
    /// </summary>
    private static Control GenerateLightingPanel() {
        Control result = new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Padding = PanelMargin,
        };

        Control content = result.AddGet(new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            VerticalScroll = (true),
            Name = (""),
            ClipContent = true
        });

        UIBuilder.BuildUI(content, typeof(Scene), null, new UIPropertyInfo(() => WorldCreator.Properties.Scene));

        return result;
    }

    /// <summary>
    /// Export tab, with lists of presets and of the selected preset's pipelines, settings for the
    /// selected pipeline, folder and export buttons, and a progress bar. While an export runs, the
    /// scroll area is grayed out and its input is disabled.
    /// </summary>
    private static Control GenerateExportPanel() {
        Control result = new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Padding = PanelMargin,
        };

        Control scrollContainer = result.AddGet(new Control {
            LayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Vertical,
            Name = ("ScrollContainer"),
            VerticalScroll = true,
            ClipContent = true,
            Margin = new Margin(0, 0, 0, 6)
        });

        Control presetsContainer = AddContainer(scrollContainer);
        Control addPresetButton = AddTitleWithButton(presetsContainer, Strings.MenuCategory_ExportPresets, Strings.Button_Add);
        addPresetButton.Name = (Properties.DefaultAddButtonName);
        // The preset list is bound to a one-element array holding the selected preset, rebuilt
        // each time the getter runs.
        Control list = presetsContainer.AddGet(new Control {
            TemplateControl = ("ExportPresetList"),
            Margin = TitleMargin,
            DataObjectFunc = new UIDataInfoDelegates(null, () => new[] { WorldCreator.Properties.Export.SelectedPreset }, null)
        });
        // Each list gets its header's add button under the DefaultAddButtonName custom property,
        // matching the name given to the button.
        list.SetCustomProperty((Properties.DefaultAddButtonName), addPresetButton);
        list.OverrideProperties.Add("Tag");

        Control elementsContainer = AddContainer(scrollContainer);
        Control addElementButton = AddTitleWithButton(elementsContainer, Strings.MenuCategory_ExportElements, Strings.Button_Add);
        addElementButton.Name = (Properties.DefaultAddButtonName);
        list = elementsContainer.AddGet(new Control {
            TemplateControl = ("ExportList"),
            Margin = TitleMargin,
            DataObjectFunc = new UIDataInfoDelegates(null, () => WorldCreator.Properties.Export.SelectedPreset?.ExportPipelines, null)
        });
        list.SetCustomProperty((Properties.DefaultAddButtonName), addElementButton);
        list.OverrideProperties.Add("Tag");
        // The pipeline list stays disabled until a preset is selected.
        elementsContainer.Enabled = false;

        Control pipelineSettingsContainer = AddContainer(scrollContainer);
        pipelineSettingsContainer.Visible = false;
        AddTitle(pipelineSettingsContainer, Strings.MenuCategory_Settings, true, true);
        Control pipelineContainer = pipelineSettingsContainer.AddGet(new Control {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical
        });

        ExportPreset? selectedPreset = WorldCreator.Properties.Export.SelectedPreset;
        // The map-data notice is wrapped to a width of 70 characters and stays hidden until the
        // check below finds a pipeline that needs it.
        Control mapWarning = AddInfoControl(result, StringHelpers.Break(Strings.Map_ProductionUse, 70));
        mapWarning.Enabled = false;
        // Checked before every render. The notice is shown when at least one enabled pipeline of
        // the selected preset uses map data. Example: if the preset has two pipelines, one enabled
        // that uses map data and one disabled, the notice shows. If the only map pipeline is
        // disabled, the notice stays hidden.
        result.OnBeforeRenderControl += (info, control) => {
            if (WorldCreator.Properties.Export.SelectedPreset != null) {
                foreach (IExportPipeline pipeline in WorldCreator.Properties.Export.SelectedPreset.ExportPipelines) {
                    if (!pipeline.Enabled || !pipeline.UsesMapData()) continue;
                    mapWarning.Enabled = true;
                    return;
                }
            }

            mapWarning.Enabled = false;
        };

        Control buttonContainer = AddContainer(result);
        Control folderButtons = buttonContainer.AddGet(new Control {
            VerticalLayoutMode = LayoutMode.Shrink,
            HorizontalLayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Horizontal,
            Enabled = false
        });
        // Progress bar, hidden again by resetExportUi and shown when an export starts.
        Control progressBar = result.AddGet(new Control {
            AbsoluteHeight = 10,
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Absolute,
            Margin = new Margin(0, 2, 0, 4)
        });
        Control selectFolderButton = AddButton(folderButtons, Strings.Request_SelectFolder, 20);
        Control openFolderButton = AddButton(folderButtons, Strings.Request_ShowFolder, 20);
        openFolderButton.Margin = new Margin(5, 0, 0, 0);
        folderButtons.Add(new Control { LayoutMode = LayoutMode.Fill });
        Control exportSelectedButton = AddButton(folderButtons, Strings.Button_Export_ExportSelected, 20);
        Control exportAllButton = AddButton(folderButtons, Strings.Button_Export_ExportAll, 20);
        exportAllButton.Margin = new Margin(5, 0, 0, 0);
        // The buttons clip their captions, so that a row too short for them shortens them.
        foreach (Control button in folderButtons) button.ClipContent = true;

        selectFolderButton.OnMouseDown += (c, e) => FileDialog.SelectFolder(ref WorldCreator.Properties.Export.ExportFolder, out _);
        openFolderButton.OnMouseDown += (c, e) => WorldCreator.Properties.Export.OpenExportFolder();

        // Rebuilds the settings for a pipeline. Null hides the settings and disables the folder
        // and export buttons, because those buttons need a selected pipeline.
        void showPipelineSettings(IExportPipeline? pipeline) {
            pipelineContainer.ClearAndDelete();
            if (pipeline == null) {
                folderButtons.Enabled = false;
                pipelineSettingsContainer.Visible = false;
                return;
            }

            folderButtons.Enabled = true;
            pipelineSettingsContainer.Visible = true;
            UIBuilder.BuildUI(pipelineContainer, pipeline.GetType(), null, new UIPropertyInfo(() => pipeline));
        }

        // Moves the OnPipelineSelected subscription from the previous preset to the new one, so
        // only the current preset's pipeline selection rebuilds the settings. It also shows that
        // preset's selected pipeline and requests an export preview update.
        void onPresetSelected(ExportPreset? preset) {
            elementsContainer.Enabled = preset != null;
            elementsContainer.UpdateControlsUI();
            // On the first call, made just below, old and new are the same preset, so the -= and
            // += leave exactly one subscription.
            if (selectedPreset != null) selectedPreset.OnPipelineSelected -= showPipelineSettings;
            selectedPreset = preset;
            if (selectedPreset != null) selectedPreset.OnPipelineSelected += showPipelineSettings;
            showPipelineSettings(selectedPreset?.SelectedPipeline);
            WorldCreator.Change(PropertyChangedType.ExportPreviewChanged);
        }

        // Puts the tab back in its idle state after an export: the button captions and visibility,
        // no gray overlay, and input enabled again.
        void resetExportUi() {
            exportAllButton.Text = Strings.Button_Export_ExportAll;
            progressBar.Visible = false;
            selectFolderButton.Visible = true;
            scrollContainer.OnAfterRenderAll -= DrawGrayscaleSnapshot;
            scrollContainer.DiscardInput = false;
            scrollContainer.PassInputDown = true;
            scrollContainer.InputEnabled = true;
            exportSelectedButton.Visible = true;
        }

        // The reset is queued through WorldCreator.DeferAction rather than run directly inside the
        // finish callback.
        void resetExportButtons() => WorldCreator.DeferAction(resetExportUi);

        WorldCreator.Properties.Export.OnPresetSelected += onPresetSelected;
        onPresetSelected(selectedPreset);
        // Switches the tab into its exporting state. Removing the handler before adding it keeps
        // one finish subscription even if the same handler object is passed again.
        WorldCreator.Properties.Export.OnExportStart += (token, handler) => {
            handler.OnAllItemsFinished -= resetExportButtons;
            handler.OnAllItemsFinished += resetExportButtons;
            exportAllButton.Text = Strings.Word_Abort_Verb;
            exportSelectedButton.Visible = false;
            progressBar.Visible = true;
            selectFolderButton.Visible = false;
            scrollContainer.OnAfterRenderAll += DrawGrayscaleSnapshot;
            scrollContainer.DiscardInput = true;
            scrollContainer.PassInputDown = false;
            scrollContainer.InputEnabled = false;
        };
        // The Export All button calls ExportPreset whatever its caption currently says.
        exportAllButton.OnClick += (c, e) => WorldCreator.Properties.Export.ExportPreset();
        // Exports only the selected pipeline of the selected preset. The button is enabled only
        // while a pipeline is selected.
        exportSelectedButton.OnClick += (c, e) => WorldCreator.Properties.Export.ExportElement(WorldCreator.Properties.Export.SelectedPreset!.SelectedPipeline!);

        // The paint is created once, when the panel is built, so the bar keeps the highlight color
        // that was set then (multiplied by 1.5).
        SKPaint progressPaint = new SKPaint { Color = WorldCreator.User.Highlight.Multiply(1.5f) };
        // The bar's width is the full width times Export.Progress, drawn from the left edge. For
        // example, 0.25 on a 400-pixel bar draws 100 pixels.
        progressBar.OnAfterRenderControl += (info, control) => {
            RectF bounds = control.GlobalBounds;
            info.Canvas.DrawRect(bounds.X, bounds.Y, bounds.Width * WorldCreator.Properties.Export.Progress, bounds.Height, progressPaint);
        };
        // The export preview is refreshed only when the Save tab becomes the selected tab.
        WorldCreator.Properties.OnTabSelectionChanged += tab => {
            if (tab == PropertyTab.Save) WorldCreator.Properties.Export.UpdatePreview();
        };

        return result;
    }

    /// <summary>
    /// Draws the area of the control's parent again in grayscale, taken from a snapshot of the
    /// whole Skia surface. Exceptions are swallowed, so a failed snapshot just skips the overlay
    /// for that frame.
    /// </summary>
    internal static void DrawGrayscaleSnapshot(UIRenderInfo info, Control control) {
        try {
            SKRect bounds = control.Parent.GlobalBounds.ToSkiaRect();
            using SKPaint paint = new SKPaint();
            // Each output color channel gets the same weighted sum of the input channels, 0.21 R +
            // 0.72 G + 0.07 B, and alpha is kept. Pure red (255, 0, 0) becomes about 54 in all
            // three channels.
            paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[] {
                0.21f, 0.72f, 0.07f, 0f, 0f,
                0.21f, 0.72f, 0.07f, 0f, 0f,
                0.21f, 0.72f, 0.07f, 0f, 0f,
                0f, 0f, 0f, 1f, 0f
            });
            using SKImage snapshot = WorldCreator.SkiaRenderer.Surface.Snapshot();
            // The same rectangle is used as source and destination, so the gray copy lies exactly
            // over the pixels it was taken from.
            info.Canvas.DrawImage(snapshot, bounds, bounds, paint);
        } catch (Exception) {
        }
    }
}
