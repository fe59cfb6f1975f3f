/*
 * Builds the texturing section of a material editor: a header row whose dropdown edits the
 * selected texture set's MaterialType, a Substance panel and a Textures panel, with only the panel
 * that matches the current type enabled. The Substance panel draws a clickable thumbnail; picking
 * a package file replaces the set's SubstanceInfo, regenerates one widget per package input inside
 * collapsible groups, and records an undoable action that unloads whichever package is no longer
 * in use. The Textures panel uses reflection to create one picker per AssetPath property of
 * TextureSet. Picker edits go through ActionManager so they can be undone, and an import pattern
 * can expand one pick into several textures. Most callbacks look up the texture set again through
 * GetTextureSet each time they run, so they act on whichever texture is selected then, not the one
 * selected when the UI was built.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using WorldCreator3.Settings;
using SkiaSharp;
using Veldrid.Sdl2;
using WorldCreator3.Util;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI.Actions;
using WorldCreator3.Properties;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;
using WorldCreator3.UI;
using WorldCreator3.UI.Skin;
using WorldCreator3.ThirdParty;
using WorldCreator3.Settings.ChildControls;
using SubstanceWrapper;
using Controls.Base;
using Controls.Sections;
using App.Dropdowns;
using App.Controls.Toggle;
using App.Controls.TexturePicker;
using SettingsControls;
using Tuning;
using SortableList;

namespace TextureSettingsUI
{
    /// <summary>
    /// Editor control for the selected biome texture; all of its UI is produced by Create, whose
    /// local functions share the panels and state created there.
    /// </summary>
    internal class TextureSettingsEditor : BaseControl
    {
        /// <summary>
        /// Only propertyChangedType is forwarded to the base constructor, together with a null
        /// first argument and true as the third.
        /// </summary>
        public TextureSettingsEditor([System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing)
            : base(null, propertyChangedType, true)
        {
        }

        /// <summary>
        /// Returns null when no biome texture is selected or the selection has no Settings; callers
        /// that use the result without a null-conditional operator rely on a selection existing
        /// when they run.
        /// </summary>
        internal static TextureSet GetTextureSet()
        {
            // The chain stops at the first null, so the result is null instead of an exception
            // when any link is missing.
            return WorldCreator3.WorldCreator.Properties.BiomeSettings.SelectedTexture?.Settings?.Textures;
        }

        /// <summary>
        /// Builds the whole control tree once and returns its root; the local functions below
        /// capture the panels and SelectedImportType, so later events keep updating these same
        /// controls.
        /// </summary>
        public override Control Create(IUIDataInfo propertyInfo)
        {
            // The base control is the root; the "Panel" override and the zero margin let the
            // sections below fill it edge to edge.
            Control RootControl = base.Create(propertyInfo);
            RootControl.OverrideProperties.Add("Panel");
            RootControl.Margin = new Margin(0);

            // Header row laid out left to right: section title, flexible spacer, "Type" label,
            // then the material-type dropdown.
            Control mainPanel = RootControl.AddGet(new Control()
            {
                LayoutDirection = LayoutDirection.Horizontal,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Margin = new Margin(0, 10, 0, 10)
            });
            Control materialName = mainPanel.AddGet(new Control()
            {
                TemplateControl = "WMaterialSetting",
                Margin = new Margin(6, 0, 0, 0)
            });
            // The template control reads its heading text from the custom "header" property.
            materialName.SetCustomProperty("header", Strings.Property_Texturing);
            materialName.OverrideProperties.Add("TitlePanel");

            // Fill-width spacer that pushes the label and dropdown that follow it against the
            // right edge of the row.
            mainPanel.Add(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
            });

            Control textSettingsName = mainPanel.AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Content,
                VerticalLayoutMode = LayoutMode.Fill,
                VerticalAlignment = 0.0f,
                Text = Strings.Property_Type,
                StyleName = "WMaterialPropertyName"
            });

            // Fixed 150-pixel dropdown; its OnValueChanged event later switches which of the two
            // panels is enabled.
            var dropDown = mainPanel.AddGet(new DropdownControl()
            {
                Margin = new Margin(6, 0, 6, 0),
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 150
            });

            // The getter lambda finds the current set on every read, but the PropertyInfo is
            // resolved only once, here, from the set selected while building; with no selection at
            // that moment it is null. Edits raise TextureSettingsChanged.
            dropDown.DataObjectFunc = new UIPropertyInfo(
                () => GetTextureSet(),
                GetTextureSet()?.GetType().GetProperty(nameof(TextureSet.MaterialType)),
                PropertyChangedType.TextureSettingsChanged
            );

            // Starts enabled only when the current set's type is Substance; with no set the
            // comparison is false. UpdateMaterialVisibility changes this later.
            Control SubstancePanel = RootControl.AddGet(new Control
            {
                LayoutDirection = LayoutDirection.Vertical,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Enabled = GetTextureSet()?.MaterialType == MaterialType.Substance,
                Margin = new(6, 5, 6, 0)
            });


            // Fixed 200×200 preview area, aligned to the left; clicking it opens the Substance
            // file picker through OnLoadSubstanceClick.
            Control materialVisualsPanel = SubstancePanel.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Absolute,
                AbsoluteSize = new Vector2(200, 200),
                Cursor = SDL_SystemCursor.Hand,
                HorizontalAlignment = 0.0f,
            });


            // Local state shared by the thumbnail dropdown's delegates and the render handler:
            // choosing a different type in the dropdown changes which thumbnail the next render
            // draws.
            ImportTextureType SelectedImportType = ImportTextureType.Albedo;

            // Width copied from the preview so the dropdown lines up with the 200-pixel thumbnail
            // above it.
            var thumbnailDropDown = SubstancePanel.AddGet(new DropdownControl()
            {
                Margin = new Margin(0, 2, 0, 0),
                HorizontalLayoutMode = LayoutMode.Absolute,
                HorizontalAlignment = 0,
                AbsoluteWidth = materialVisualsPanel.AbsoluteWidth,
            });
            // The value only affects the preview, so it is stored in the captured local and raises
            // no change event (PropertyChangedType.Nothing).
            thumbnailDropDown.DataObjectFunc = new UIDataInfoDelegates(
                (o) => SelectedImportType = (ImportTextureType)o,
                () => SelectedImportType,
                ImportTextureType.Albedo,
                PropertyChangedType.Nothing
            );

            // Right-aligned "Visuals" caption placed below the preview and its dropdown.
            SubstancePanel.Add(new Control()
            {
                StyleName = "VMatSubstanceVisualsName",
                Text = Strings.Property_Visuals,
                LayoutMode = LayoutMode.Content,
                HorizontalAlignment = 1.0f,
                Margin = new Margin(0, 15, 0, 2),
            });

            // Style name shared by this caption and by the import-pattern label in the Textures
            // panel.
            const string substanceMaterialValue = "VMatSubstanceValue";
            // Clickable header: each click toggles InputsPanel, which collapses or expands the
            // generated Substance inputs.
            Control substanceMaterialInfo = SubstancePanel.AddGet(new Control
            {
                StyleName = substanceMaterialValue,
                Text = Strings.Property_SubstanceMaterialProperties,
                Margin = new Margin(0, 0, 0, 0),
                VerticalLayoutMode = LayoutMode.Content,
                HorizontalLayoutMode = LayoutMode.Fill
            });

            // Padded, styled container that holds InputsPanel.
            Control ssPanel = SubstancePanel.AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(10, 5, 10, 10),
                Margin = new Margin(0, 0, 0, 0),
                Name = "MaterialSubstancePanel",
                StyleName = "WMaterialSubstancePropertyPanel"
            });


            // Holds only generated content; RebuildSubstanceInputs empties it and refills it, and
            // its Enabled flag serves as the collapsed/expanded state.
            Control InputsPanel = ssPanel.AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
            });



            substanceMaterialInfo.OnClick += (c, e) =>
            {
                InputsPanel.Enabled = !InputsPanel.Enabled;
            };

            // Redraws the preview on every render, so a new package or a different thumbnail type
            // shows without extra calls.
            materialVisualsPanel.OnRenderControl += (i, c) =>
            {
                // Null when no package is loaded or it has no thumbnail for the chosen type; in
                // either case the placeholder branch below is drawn.
                SKImage thumbnail = GetTextureSet().SubstanceInfo?.GetThumbnail(SelectedImportType);
                // The Save here pairs with the Restore at the end, so the rounded clip applies
                // only to this preview and not to controls drawn after it.
                i.Canvas.Save();
                // Clips to the control's bounds with 5-pixel rounded corners; the final true
                // enables antialiasing on the clip edge.
                i.Canvas.ClipRoundRect(new SKRoundRect(c.GlobalBounds.ToSkiaRect(), 5), SKClipOperation.Intersect, true);
                if (thumbnail != null)
                {
                    using SKPaint imagePaint = new()
                    {
                        FilterQuality = SKFilterQuality.Medium
                    };
                    // Stretches the thumbnail over the full bounds; medium filter quality smooths
                    // the scaling.
                    i.Canvas.DrawImage(thumbnail, c.GlobalBounds.ToSkiaRect(), imagePaint);
                }
                else
                {
                    using SKPaint paint = new();
                    // Placeholder: the "NewSketch" bitmap tiled in both directions across the
                    // area.
                    paint.Shader = SKShader.CreateBitmap(UIContent.GetBitmap("NewSketch"), SKShaderTileMode.Repeat, SKShaderTileMode.Repeat);
                    i.Canvas.DrawRect(c.GlobalBounds.ToSkiaRect(), paint);
                }
                i.Canvas.Restore();
            };

            // Clicking the preview starts the load flow.
            materialVisualsPanel.OnClick += OnLoadSubstanceClick;



            // Regenerates the Substance input widgets for the current package in two passes over
            // its inputs: the first builds the group hierarchy and collects visible-if strings,
            // the second creates one bound widget per supported input and places it in its group.
            // Because it clears the panel first, calling it again replaces the content instead of
            // adding to it.
            void RebuildSubstanceInputs()
            {
                // Deletes the previous widgets before anything is added, so widgets bound to an
                // old package do not stay on screen.
                InputsPanel.ClearAndDelete();

                // With no package loaded the panel is left empty.
                if (GetTextureSet()?.SubstanceInfo == null)
                    return;

                // Destination for inputs that have no GUI group or whose group is not found.
                Control substanceMaterialSliders = InputsPanel.AddGet(new Control()
                {
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Shrink,
                    LayoutDirection = LayoutDirection.Vertical,
                    Name = "MaterialSubstanceSliders",
                    Margin = new Margin(5, 5, 5, 5)
                });

                // Visible-if strings seen on active inputs; in the second pass an input triggers a
                // visibility refresh only when its identifier equals one of these strings exactly.
                HashSet<string> invisibleIfs = new();
                // Maps a full group path such as "A/B" to that group's inner data panel; keying by
                // the full path keeps groups with the same name under different parents apart.
                Dictionary<string, Control> groupsTemp = new();

                foreach (var input in GetTextureSet().SubstanceInfo.GetInputs())
                {
                    // Inputs that do not alter the active output are skipped in both passes, so no
                    // group is created for inputs that never get a widget.
                    if (!input.AltersActiveOutput())
                    {
                        continue;
                    }

                    string invisibleIf = input.GetGuiVisibleIf();
                    if (!string.IsNullOrEmpty(invisibleIf) && !invisibleIfs.Contains(invisibleIf))
                        invisibleIfs.Add(invisibleIf);

                    string guiGroup = input.GetGuiGroup();
                    if (!string.IsNullOrEmpty(guiGroup))
                    {
                        // Prefixes come parent-first: "A/B" yields ("", "A", "A") and then ("A",
                        // "A/B", "B"), so a parent's entry already exists when its child is
                        // created.
                        foreach (var (parent, path, name) in SplitPathSegments(guiGroup))
                        {
                            // Each path gets exactly one group, even when many inputs share it.
                            if (!string.IsNullOrEmpty(path) && !groupsTemp.ContainsKey(path))
                            {
                                // Group layout: a clickable title, then an expander whose
                                // ContentPanel holds the data panel and an empty sibling panel.
                                var groupControl = new Control
                                {
                                    HorizontalLayoutMode = LayoutMode.Fill,
                                    VerticalLayoutMode = LayoutMode.Shrink,
                                    LayoutDirection = LayoutDirection.Vertical,
                                    Name = name,
                                    Margin = new Margin(5, 5, 5, 5)
                                };

                                var groupName = groupControl.AddGet(new Control
                                {
                                    StyleName = "WMaterialSubstancePropertyName",
                                    Text = name,
                                    Margin = new Margin(0, 0, 0, 0),
                                    VerticalLayoutMode = LayoutMode.Content,
                                    HorizontalLayoutMode = LayoutMode.Fill
                                });

                                var expander = groupControl.AddGet(new Control
                                {
                                    HorizontalLayoutMode = LayoutMode.Fill,
                                    VerticalLayoutMode = LayoutMode.Shrink,
                                    LayoutDirection = LayoutDirection.Vertical,
                                    Padding = new Margin(5),
                                    StyleName = "WMaterialSubstancePropertyGroup",
                                });

                                var ContentPanel = expander.AddGet(new Control
                                {
                                    HorizontalLayoutMode = LayoutMode.Fill,
                                    VerticalLayoutMode = LayoutMode.Shrink,
                                    LayoutDirection = LayoutDirection.Vertical,
                                });

                                var expandableData = ContentPanel.AddGet(new Control
                                {
                                    HorizontalLayoutMode = LayoutMode.Fill,
                                    VerticalLayoutMode = LayoutMode.Shrink,
                                    LayoutDirection = LayoutDirection.Vertical,
                                    Padding = new Margin(5),
                                });

                                ContentPanel.AddGet(new Control
                                {
                                    HorizontalLayoutMode = LayoutMode.Fill,
                                    VerticalLayoutMode = LayoutMode.Shrink,
                                    LayoutDirection = LayoutDirection.Vertical,
                                    Padding = new Margin(5),
                                });


                                // Clicking the title collapses or expands that group's content.
                                groupName.OnClick += (c, e) => ContentPanel.Enabled = !ContentPanel.Enabled;

                                // The data panel, not the outer group control, is registered, so
                                // both inputs and subgroups land inside the collapsible part.
                                groupsTemp.Add(path, expandableData);

                                // Top-level groups have parent "", which is never a key (empty
                                // paths are skipped above), so they go directly into InputsPanel;
                                // nested groups are added to NextControl of their parent's data
                                // panel.
                                if (groupsTemp.TryGetValue(parent, out var parentControl))
                                    parentControl.NextControl.Add(groupControl);
                                else
                                    InputsPanel.Add(groupControl);
                            }
                        }
                    }
                }

                // Widgets whose input has a visible-if condition; NotifySubstanceChanged refreshes
                // their Enabled state from the package.
                List<Control> DependentControls = new();

                foreach (InputInstance input in GetTextureSet().SubstanceInfo.GetInputs())
                {
                    if (!input.AltersActiveOutput())
                    {
                        continue;
                    }

                    // For example, if some input's visible-if string is exactly "mode", editing
                    // the input whose identifier is "mode" re-evaluates every dependent widget. A
                    // compound condition string matches no identifier, so it never triggers this
                    // refresh.
                    bool RefreshOnChange = invisibleIfs.Contains(input.GetIdentifier());

                    InputWidget widget = input.GetWidgetType();

                    // Stays null for input types or widget kinds not handled below (an int with an
                    // unlisted widget whose label isn't "Resolution", or a float3/float4 without a
                    // color picker), and such inputs get no widget.
                    Control cont = null;

                    if (input is InputInstanceNumericalInt intInput)
                    {
                        // The package default becomes the fallback value of the binding; the
                        // getters read the live value.
                        intInput.GetDefaultValue(out int value);
                        if (widget == InputWidget.Checkbox)
                        {
                            // Checkbox: true is written as 1 and false as 0, and only a stored 1
                            // reads back as checked, so a value such as 2 shows unchecked.
                            cont = new MemberNameControl(StyleName.OptionsSettings, PropertyChangedType.Nothing)
                            {
                                Name = input.GetLabel()
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    intInput.SetValue((bool)o ? 1 : 0);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                () =>
                                {
                                    intInput.GetValue(out int val);
                                    return val == 1;
                                },
                                value != 0,
                                PropertyChangedType.Nothing
                            ));
                            cont.OverrideProperties.Add("VMatSubstanceCheckbox");
                            cont.Margin = new Margin(0, 5, 0, 0);
                        }
                        else if (widget == InputWidget.List)
                        {
                            // List widget over the input's enum entries; the setter stores the
                            // entry's Value, and the getter returns the first entry whose Value
                            // equals the current int (First throws if none matches).
                            cont = new SortableListAttribute(StyleName.OptionsSettings, PropertyChangedType.Nothing, false)
                            {
                                Name = input.GetLabel(),
                            }
                            .Create(
                                new UIDataInfoDelegates(
                                        (o) =>
                                        {
                                            intInput.SetValue(((EnumValueInt)o).Value);
                                            NotifySubstanceChanged(RefreshOnChange);
                                        },
                                        intInput.GetEnumValues,
                                        () =>
                                        {
                                            intInput.GetValue(out int val);
                                            return intInput.GetEnumValues().ToArray().First((valueInt) => valueInt.Value == val);
                                        },
                                        intInput.GetEnumValues().First(),
                                        PropertyChangedType.Nothing
                                    )
                                );
                            cont.OverrideProperties.Add("VMatSubstanceDropDown");
                            cont.Margin = new Margin(0, 5, 0, 0);
                        }
                        else if (widget == InputWidget.Slider)
                        {
                            // The step is read but the slider uses only min and max.
                            intInput.GetSliderValues(out int min, out int max, out int step);
                            cont =
                                new RangeSliderControl(min, max, false, StyleName.OptionsSettings, PropertyChangedType.Nothing)
                                {
                                    Name = input.GetLabel()
                                }.Create(new UIDataInfoDelegates(
                                    (o) =>
                                    {
                                        intInput.SetValue((int)o);
                                        NotifySubstanceChanged(RefreshOnChange);
                                    },
                                    () =>
                                    {
                                        intInput.GetValue(out int val);
                                        return val;
                                    },
                                    value,
                                    PropertyChangedType.Nothing
                                ));
                            cont.OverrideProperties.Add("VMatSubstanceSlider");
                            cont.Margin = new Margin(0, 5, 0, 0);
                        }
                        else if (input.GetLabel() == "Resolution")
                        {
                            // Fallback for an int labelled "Resolution" with none of the widgets
                            // above; the value passes through the binding as uint and is cast back
                            // to int on write.
                            cont = new SeparatorControl(StyleName.OptionsSettings, PropertyChangedType.Nothing)
                            {
                                Name = "Resolution"
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    intInput.SetValue((int)(uint)o);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                () =>
                                {
                                    intInput.GetValue(out int val);
                                    return (uint)val;
                                },
                                value,
                                PropertyChangedType.Nothing
                            ));
                            cont.OverrideProperties.Add("VMatSubstanceDropDown");
                            cont.Margin = new Margin(0, 5, 0, 0);
                        }
                    }
                    else if (input is InputInstanceNumericalInt2 intInput2)
                    {
                        // The out parameters come in the order min1, min2, max1, max2, so each
                        // slider below gets its own component's bounds.
                        intInput2.GetDefaultValue(out int value1, out int value2);
                        intInput2.GetSliderValues(out int min1, out int min2, out int max1, out int max2);
                        // Resolution as an int pair is shown as one list: a pick writes its ValueX
                        // to both components, producing a square size, and the current entry is
                        // found by comparing X only.
                        if (input.GetLabel() == "Resolution")
                        {
                            cont = new SortableListAttribute(StyleName.OptionsSettings, PropertyChangedType.Nothing, false)
                            {
                                Name = "Resolution"
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    int valueInt2 = ((EnumValueInt2)o).ValueX;
                                    intInput2.SetValue(valueInt2, valueInt2);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                intInput2.GetEnumValues,
                                () =>
                                {
                                    intInput2.GetValue(out int val, out int _);
                                    return intInput2.GetEnumValues().ToArray().First((valueInt) => valueInt.ValueX == val);
                                },
                                intInput2.GetEnumValues().First(),
                                PropertyChangedType.Nothing
                            ));
                            cont.OverrideProperties.Add("VMatSubstanceDropDown");
                            cont.Margin = new Margin(0, 5, 0, 0);
                        }
                        else
                        {
                            // Otherwise the pair gets two stacked sliders, suffixed _A and _B, one
                            // per component.
                            cont = new Control() { LayoutDirection = LayoutDirection.Vertical, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink };
                            Control thing = cont.AddGet(new RangeSliderControl(min1, max1, false, StyleName.OptionsSettings, PropertyChangedType.Nothing)
                            {
                                Name = input.GetLabel() + "_A"
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    // Reads the current second component first so that setting the
                                    // first leaves the second unchanged; the _B slider does the
                                    // same in reverse.
                                    intInput2.GetValue(out int _, out int val2);
                                    intInput2.SetValue((int)o, val2);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                () =>
                                {
                                    intInput2.GetValue(out int val1, out int _);
                                    return val1;
                                },
                                value1,
                                PropertyChangedType.Nothing
                            )));
                            thing.OverrideProperties.Add("VMatSubstanceSlider");
                            thing.Margin = new Margin();

                            Control coler = cont.AddGet(new RangeSliderControl(min2, max2, false, StyleName.OptionsSettings, PropertyChangedType.Nothing)
                            {
                                Name = input.GetLabel() + "_B"
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    intInput2.GetValue(out int val1, out int _);
                                    intInput2.SetValue(val1, (int)o);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                () =>
                                {
                                    intInput2.GetValue(out int _, out int val2);
                                    return val2;
                                },
                                value2,
                                PropertyChangedType.Nothing
                            )));
                            coler.OverrideProperties.Add("VMatSubstanceSlider");
                            coler.Margin = new Margin();
                        }

                        // Applied to either branch, so the Resolution list ends up with both the
                        // dropdown and the checkbox override names.
                        cont.OverrideProperties.Add("VMatSubstanceCheckbox");
                        cont.Margin = new Margin(0, 5, 0, 0);
                    }
                    else if (input is InputInstanceNumericalFloat floatInput)
                    {
                        // Single float: a slider over the package's min and max; the step is not
                        // used.
                        floatInput.GetDefaultValue(out float value);
                        floatInput.GetSliderValues(out float min, out float max, out float step);
                        cont =
                            new RangeSliderControl(min, max, false, StyleName.OptionsSettings, PropertyChangedType.Nothing)
                            {
                                Name = input.GetLabel()
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    floatInput.SetValue((float)o);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                () =>
                                {
                                    floatInput.GetValue(out float val);
                                    return val;
                                },
                                value,
                                PropertyChangedType.Nothing
                            ));
                        cont.OverrideProperties.Add("VMatSubstanceSlider");
                        cont.Margin = new Margin(0, 5, 0, 0);
                    }
                    else if (input is InputInstanceNumericalFloat2 floatInput2)
                    {
                        // Two floats: same two-slider layout as the int pair, and each setter
                        // keeps the other component's current value.
                        floatInput2.GetDefaultValue(out float value1, out float value2);
                        floatInput2.GetSliderValues(out float min1, out float min2, out float max1, out float max2);
                        cont = new Control() { LayoutDirection = LayoutDirection.Vertical, HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink };
                        Control thing = cont.AddGet(new RangeSliderControl(min1, max1, false, StyleName.OptionsSettings, PropertyChangedType.Nothing)
                        {
                            Name = input.GetLabel() + "_A"
                        }.Create(new UIDataInfoDelegates(
                            (o) =>
                            {
                                floatInput2.GetValue(out float _, out float val2);
                                floatInput2.SetValue((float)o, val2);
                                NotifySubstanceChanged(RefreshOnChange);
                            },
                            () =>
                            {
                                floatInput2.GetValue(out float val, out float _);
                                return val;
                            },
                            value1,
                            PropertyChangedType.Nothing
                        )));
                        thing.OverrideProperties.Add("VMatSubstanceSlider");
                        thing.Margin = new Margin();
                        Control coler = cont.AddGet(new RangeSliderControl(min2, max2, false, StyleName.OptionsSettings, PropertyChangedType.Nothing)
                        {
                            Name = input.GetLabel() + "_B"
                        }.Create(new UIDataInfoDelegates(
                            (o) =>
                            {
                                floatInput2.GetValue(out float val1, out float _);
                                floatInput2.SetValue(val1, (float)o);
                                NotifySubstanceChanged(RefreshOnChange);
                            },
                            () =>
                            {
                                floatInput2.GetValue(out float _, out float val);
                                return val;
                            },
                            value2,
                            PropertyChangedType.Nothing
                        )));
                        coler.OverrideProperties.Add("VMatSubstanceSlider");
                        coler.Margin = new Margin();


                        cont.OverrideProperties.Add("VMatSubstanceCheckbox");
                        cont.Margin = new Margin(0, 5, 0, 0);
                    }
                    else if (input is InputInstanceNumericalFloat3 floatInput3)
                    {
                        if (widget == InputWidget.ColorPicker)
                        {
                            // RGB color: alpha is fixed at 1.0 when reading, and only X, Y and Z
                            // of the chosen color are written back.
                            floatInput3.GetDefaultValue(out float value1, out float value2, out float value3);

                            cont = new ChildControlAttribute(StyleName.OptionsSettings, PropertyChangedType.Nothing, true)
                            {
                                Name = input.GetLabel()
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    // The color is converted to a Vector4 for each component; the
                                    // components are passed to the input in X, Y, Z order.
                                    floatInput3.SetValue(((SKColor)o).ToVector4().X, ((SKColor)o).ToVector4().Y, ((SKColor)o).ToVector4().Z);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                () =>
                                {
                                    floatInput3.GetValue(out float val1, out float val2, out float val3);
                                    return new Vector4(val1, val2, val3, 1.0f).ToSkColor();
                                },
                                new Vector4(value1, value2, value3, 1.0f).ToSkColor(),
                                PropertyChangedType.Nothing
                            ));
                            cont.OverrideProperties.Add("VMatSubstanceColorPicker");
                            cont.Margin = new Margin(0, 5, 0, 0);
                        }
                    }
                    else if (input is InputInstanceNumericalFloat4 ColorInput)
                    {
                        if (widget == InputWidget.ColorPicker)
                        {
                            // RGBA color: the same conversion as the three-component case, but
                            // alpha is read and written as the fourth component.
                            ColorInput.GetDefaultValue(out float value1, out float value2, out float value3, out float value4);

                            cont = new ChildControlAttribute(StyleName.OptionsSettings, PropertyChangedType.Nothing, true)
                            {
                                Name = input.GetLabel()
                            }.Create(new UIDataInfoDelegates(
                                (o) =>
                                {
                                    ColorInput.SetValue(((SKColor)o).ToVector4().X, ((SKColor)o).ToVector4().Y, ((SKColor)o).ToVector4().Z, ((SKColor)o).ToVector4().W);
                                    NotifySubstanceChanged(RefreshOnChange);
                                },
                                () =>
                                {
                                    ColorInput.GetValue(out float val1, out float val2, out float val3, out float val4);
                                    return new Vector4(val1, val2, val3, val4).ToSkColor();
                                },
                                new Vector4(value1, value2, value3, value4).ToSkColor(),
                                PropertyChangedType.Nothing
                            ));
                            cont.OverrideProperties.Add("VMatSubstanceColorPicker");
                            cont.Margin = new Margin(0, 5, 0, 0);
                        }
                    }

                    if (cont != null)
                    {
                        // Looks up the full group string, which equals the last path produced by
                        // SplitPathSegments, so the widget goes into its innermost group; an empty
                        // group is never a key and falls back to the sliders panel.
                        if (groupsTemp.TryGetValue(input.GetGuiGroup(), out Control groupDataPanel))
                            groupDataPanel.AddGet(cont);
                        else
                            substanceMaterialSliders.Add(cont);

                        // The tag links the widget back to its input so NotifySubstanceChanged can
                        // ask that input for its visibility.
                        cont.Tag = input;

                        if (!string.IsNullOrEmpty(input.GetGuiVisibleIf()))
                            DependentControls.Add(cont);
                    }
                }

                // Called after every widget edit. It always raises SubstanceChanged, and when
                // updateControls is true it sets each dependent widget's Enabled from its input's
                // GetIsVisible.
                void NotifySubstanceChanged(bool updateControls)
                {
                    WorldCreator3.WorldCreator.Change(PropertyChangedType.SubstanceChanged);
                    if (updateControls)
                    {
                        foreach (var c in DependentControls)
                        {
                            c.Enabled = ((InputInstance)c.Tag).GetIsVisible();
                        }
                    }
                }

                // Lays out the newly generated content.
                InputsPanel.UpdateControlsUI();
            }

            // Loads a package chosen by the user, swaps it into the current set, rebuilds the
            // inputs, and registers an undoable "SetSubstance" action that owns both the old and
            // the new package.
            void OnLoadSubstanceClick(Control c, InputEvent e)
            {
                // The texture folder is passed by reference; nothing happens if the dialog does
                // not return a path.
                if (FileDialog.OpenFile(ref WorldCreator3.WorldCreator.User.TextureFolder, out string substancePath,
                    new FileDialog.Filter[] { new FileDialog.Filter(Strings.Property_SubstanceFile, new string[] { "SUBSTANCE_FILE_EXTENSION" }) }))
                {
                    // Kept so the swap can be undone and so the old package can be cleared once it
                    // is replaced.
                    SubstanceTextureSet PreviousInfo = GetTextureSet().SubstanceInfo;
                    GetTextureSet().SubstanceInfo = SubstanceTextureSet.Load(substancePath, null);
                    // Inputs are rebuilt only when the load produced a package.
                    if (GetTextureSet().SubstanceInfo != null)
                        RebuildSubstanceInputs();

                    PreviousInfo?.Clear();
                    WorldCreator3.WorldCreator.Change(PropertyChangedType.TextureSettingsChanged);
                    // No action is recorded when neither before nor after has a package.
                    if (PreviousInfo == null && GetTextureSet().SubstanceInfo == null)
                        return;
                    SubstanceTextureSet NewInfo = GetTextureSet().SubstanceInfo;

                    // Redo puts the new package back and undo puts the previous one back. Both
                    // clear the package being displaced, then invalidate and render the restored
                    // one and raise TextureSettingsChanged.
                    ActionManager.Get.Add("SetSubstance", () =>
                    {
                        PreviousInfo?.Clear();
                        GetTextureSet().SubstanceInfo = NewInfo;
                        NewInfo?.Invalidate();
                        NewInfo?.Render();
                        WorldCreator3.WorldCreator.Change(PropertyChangedType.TextureSettingsChanged);
                        WorldCreator3.WorldCreator.Properties.BiomeSettings.InvalidateSelectedTexture();

                    }, () =>
                    {
                        NewInfo?.Clear();
                        GetTextureSet().SubstanceInfo = PreviousInfo;
                        PreviousInfo?.Invalidate();
                        PreviousInfo?.Render();
                        WorldCreator3.WorldCreator.Change(PropertyChangedType.TextureSettingsChanged);
                        WorldCreator3.WorldCreator.Properties.BiomeSettings.InvalidateSelectedTexture();

                    }, (wasDone) =>
                            {
                                if (wasDone)
                                {
                                    if (PreviousInfo == null)
                                        return;
                                    PreviousInfo.Clear();
                                    SubstanceWrapper.Substance.Unload(PreviousInfo.Package);
                                }
                                else
                                {
                                    if (NewInfo == null)
                                        return;
                                    NewInfo.Clear();
                                    SubstanceWrapper.Substance.Unload(NewInfo.Package);
                                }
                            });
                }
            }

            // Texture Settings Control Panel
            Control TexturesPanel = RootControl.AddGet(new Control
            {
                LayoutDirection = LayoutDirection.Vertical,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Enabled = GetTextureSet()?.MaterialType == MaterialType.Textures,
            });


            // Row holding the "use import pattern" label and its toggle.
            Control materialPanel = TexturesPanel.AddGet(new Control
            {
                LayoutDirection = LayoutDirection.Horizontal,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Margin = new Margin(10, 6, 10, 0),
            });

            #region Import pattern

            // Fill-width spacer that pushes the label and toggle to the right.
            materialPanel.Add(new Control()
            {
                LayoutMode = LayoutMode.Fill,
            });

            materialPanel.Add(new Control()
            {
                StyleName = substanceMaterialValue,
                LayoutMode = LayoutMode.Content,
                Text = Strings.Property_UseImportPattern + ":",
            });

            var check = materialPanel.AddGet(new ToggleButton());

            // Bound through reflection directly to the user setting that the texture picker
            // setters check; the null argument is cast to ControlAttribute.
            check.DataObjectFunc = new UIPropertyInfo(
                () => WorldCreator3.WorldCreator.User,
                WorldCreator3.WorldCreator.User.GetType().GetProperty(nameof(SpecificUser.UseTextureImportPattern)),
                (ControlAttribute)null);

            #endregion

            // Horizontal row with one picker column for each AssetPath property.
            Control texturesList = TexturesPanel.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Horizontal,
                Margin = new Margin(0, 6, 10, 0)
            });

            // Adds a spacer before every column except the first: three AssetPath properties give
            // picker, spacer, picker, spacer, picker.
            bool first = true;
            // Every public TextureSet property is listed, and only those of type AssetPath get a
            // picker.
            foreach (PropertyInfo Property in typeof(TextureSet).GetProperties())
            {
                if (Property.PropertyType != typeof(AssetPath))
                    continue;

                if (!first)
                    texturesList.Add(new Control()
                    {
                        HorizontalLayoutMode = LayoutMode.Fill,
                    });
                first = false;

                // Fixed 80-pixel column holding a picker and its caption.
                Control panel = texturesList.AddGet(new Control
                {
                    HorizontalLayoutMode = LayoutMode.Absolute,
                    VerticalLayoutMode = LayoutMode.Shrink,
                    LayoutDirection = LayoutDirection.Vertical,
                    AbsoluteWidth = 80
                });

                // The setter either applies an import pattern or assigns this single property.
                // Both paths go through ActionManager, so they can be undone.
                TexturePicker2 assetpath = panel.AddGet(new TexturePicker2());
                assetpath.DataObjectFunc = new UIDataInfoDelegates(
                    (o) =>
                    {
                        AssetPath NewAssetPath = o as AssetPath;
                        // The pattern path is taken only when a path was picked, the user setting
                        // is on, and TextureImportPatterns is a TextureImportPattern.
                        if (NewAssetPath != null && WorldCreator3.WorldCreator.User.UseTextureImportPattern &&
                        WorldCreator3.WorldCreator.User.TextureImportPatterns is TextureImportPattern pattern)
                        {
                            (ImportTextureType type, string asset)[] files = pattern.GetExistingFiles(NewAssetPath.Path).ToArray();

                            // If the pattern finds no files, the code falls through to a normal
                            // single assignment.
                            if (files.Length > 0)
                            {
                                // One group, so a single undo reverts every texture the pattern
                                // set.
                                ActionManager.Get.OpenGroup("SetTexturesFromImportPattern");

                                foreach ((ImportTextureType type, string asset) in files)
                                {
                                    AssetPath NewPath = new AssetPath(asset, false);
                                    // The old value is captured before Do runs, so undo restores
                                    // it; redo and undo act on whichever set is selected when they
                                    // run.
                                    AssetPath OldPath = GetTextureSet().GetAssetPath(type);

                                    ActionManager.Get.Do("SetSubstanceTextureFromImportPattern", () =>
                                    {
                                        GetTextureSet().Set(type, NewPath);
                                        WorldCreator3.WorldCreator.Change(PropertyChangedType);
                                    },
                                    () =>
                                    {
                                        GetTextureSet().Set(type, OldPath);
                                        WorldCreator3.WorldCreator.Change(PropertyChangedType);
                                    });
                                }

                                ActionManager.Get.CloseGroup();


                                // Skips the single assignment: the picked property changes only if
                                // the pattern reported a file for its type.
                                return;
                            }
                        }

                        // The previous value is read before the change, and the undo lambda puts
                        // it back.
                        var OldValue = Property.GetValue(GetTextureSet());

                        ActionManager.Get.Do("SetTextureInTextureSetAction", () =>
                        {
                            Property.SetValue(GetTextureSet(), NewAssetPath);
                            WorldCreator3.WorldCreator.Change(PropertyChangedType);
                        },
                        () =>
                        {
                            Property.SetValue(GetTextureSet(), OldValue);
                            WorldCreator3.WorldCreator.Change(PropertyChangedType);
                        });

                    },
                    () =>
                    {
                        // Reads from the root's first data function rather than GetTextureSet; if
                        // that data is not a TextureSet, the picker shows null.
                        if (RootControl.GetFirstDataFunction(true)?.GetData() is TextureSet thing)
                            return Property.GetValue(thing);
                        return null;
                    },
                    "",
                    PropertyChangedType
                );
                assetpath.HorizontalAlignment = 0.0f;

                Control textureName = panel.AddGet(new Control()
                {
                    StyleName = "MaterialTextureName",
                    LayoutMode = LayoutMode.Content,
                    Text = WorldCreator3.Util.Localization.Get("MType" + Property.Name),
                    HorizontalAlignment = 0.0f,
                    Margin = new Margin(0, 4, 0, 0)
                });

                // Changing the type dropdown's value switches the enabled panel through
                // OnMaterialTypeChanged.
                dropDown.OnValueChanged += OnMaterialTypeChanged;
                // Builds the Substance widgets for whatever package the current set holds; with
                // none, the panel stays empty.
                RebuildSubstanceInputs();

                // Visibility is refreshed through DeferAction instead of inline; the update it
                // leads to searches for a control starting from RootControl.Parent.
                WorldCreator3.WorldCreator.DeferAction(RefreshMaterialVisibility);
            }

            // Ignores values that are not a MaterialType.
            void OnMaterialTypeChanged(object o)
            {
                if (o is MaterialType t)
                {
                    UpdateMaterialVisibility(t);
                }
            }

            // Does nothing when there is no set; otherwise applies the set's current type.
            void RefreshMaterialVisibility()
            {
                if (GetTextureSet()?.MaterialType is MaterialType t)
                {
                    UpdateMaterialVisibility(t);
                }
            }

            // Enables at most one panel: Textures for Textures, Substance for Substance, and
            // neither for any other type. The control named "UITypeForMaterialSettingsDropDown",
            // searched from the root's parent, is enabled for every type except the enum's default
            // value.
            void UpdateMaterialVisibility(MaterialType t)
            {
                TexturesPanel.Enabled = t == MaterialType.Textures;
                SubstancePanel.Enabled = t == MaterialType.Substance;

                var materialUIToggleControl = RootControl.Parent.FindControl((c) => c.Name == "UITypeForMaterialSettingsDropDown", true, false);
                if (materialUIToggleControl != null)
                    materialUIToggleControl.Enabled = t != default(MaterialType);
            }

            return RootControl;
        }

        /// <summary>
        /// Yields one tuple per '/' segment: the path before the segment, the path through the
        /// segment, and the segment itself. For example, "Base/Detail/Noise" gives ("", "Base",
        /// "Base"), ("Base", "Base/Detail", "Detail"), ("Base/Detail", "Base/Detail/Noise",
        /// "Noise").
        /// </summary>
        internal static IEnumerable<(string Parent, string Path, string Name)> SplitPathSegments(string guiGroup)
        {
            // A null group skips Split and leaves groups null, so nothing is yielded.
            string[] groups = guiGroup?.Split('/');
            // An empty string still splits into one empty segment, giving ("", "", ""), which the
            // caller skips because its path is empty.
            if (groups == null || groups.Length == 0)
                yield break;
            string path = "";
            string parent = "";

            for (int i = 0; i < groups.Length; i++)
            {
                path += groups[i];
                // The tuple is yielded before the separator is appended, so paths never end in
                // '/'.
                yield return (parent, path, groups[i]);
                // The finished path becomes the parent of the next segment; consecutive slashes
                // produce an empty segment whose path ends in '/'.
                parent = path;
                path += "/";
            }
        }
    }
}
