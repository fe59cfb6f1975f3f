/*
 * Builds a gradient group from a header row and a framed area below it. The header row holds the
 * gradient title, a spacer and a type dropdown, and the framed area holds a gradient editor. The
 * dropdown edits GradientInfo.GradientType, and changing it enables the editor area only for
 * non-default types. The editor reads its gradient through GetGradient, which returns either the
 * biome gradient matched to the texture settings or the asset stored in the GradientInfo.
 */
using App.Dropdowns;
using Controls.Base;
using GradientEditor2;
using Strings2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.Properties;
using UI = WorldCreator3.UI;

namespace Gradient2
{
    internal class GradientAttribute : BaseControl
    {
        public GradientAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing, bool allowReset = true) : base(name, propertyChangedType, false)
        {
            AllowReset = allowReset;
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            // base.Create is not called, so the whole layout is built here. The outer control
            // stacks the header row above the gradient area.
            var c = new UI.Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Margin = new Margin(6, 10, 6, 10)
            };

            var tC = c.AddGet<UI.Control>(new UI.Control()
            {
                LayoutDirection = LayoutDirection.Horizontal,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink
            });

            /* TITLE */
            {
                var titleControl = tC.AddGet<UI.Control>(new UI.Control()
                {
                    TemplateControl = "Shared.PropertyGroup.Name"
                });
                titleControl.SetCustomProperty(StringLookup.Decode2(-910877603 ^ 1698405872 ^ -1399939585), Strings.Property_Gradient);
            }

            // An empty Fill control takes the spare width, which pushes the type label and
            // dropdown to the right end of the row.
            tC.Add(new UI.Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill
            });

            /* TYPE */
            DropdownControl typeControl;
            {
                tC.AddGet<UI.Control>(new UI.Control()
                {
                    HorizontalLayoutMode = LayoutMode.Content,
                    VerticalLayoutMode = LayoutMode.Fill,
                    VerticalAlignment = 0,
                    Text = Strings.Property_Type + ":",
                    StyleName = "Header2"
                });

                typeControl = tC.AddGet<DropdownControl>(new DropdownControl()
                {
                    Margin = new Margin(6, 0, 0, 0),
                    HorizontalLayoutMode = LayoutMode.Absolute,
                    AbsoluteWidth = 150,
                });
                // The getter asks tC for its data object on every read, so the dropdown follows
                // whichever GradientInfo the row is bound to at that moment. The ! assumes that
                // GradientType exists on GradientInfo.
                typeControl.DataObjectFunc = new UIPropertyInfo(() => tC.GetFirstDataFunction(true)?.GetData(),
                    typeof(GradientInfo).GetProperty(nameof(GradientInfo.GradientType))!, PropertyChangedType);
            }

            var gradientContainer = c.AddGet<UI.Control>(new UI.Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(10, 0, 10, 0),
                Margin = new Margin(0, 5, 0, 0),
                StyleName = "ChildProperties"
            });


            {
                var charControl = gradientContainer.AddGet<UI.Control>(new UI.Control()
                {
                    LayoutDirection = LayoutDirection.Vertical,
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Shrink
                });
                var gradientControl = charControl.AddGet<GradientEditorControl>(new GradientEditorControl());
                // The set delegate ignores its argument. The get delegate runs GetGradient again
                // on each read instead of keeping a gradient.
                gradientControl.DataObjectFunc = new UIDataInfoDelegates(o => { }, () => GetGradient(gradientContainer), "", PropertyChangedType);
                gradientControl.Margin = new Margin(0, 10, 0, 0);
            }

            // The area is enabled only while the type differs from GradientType's default value.
            // This runs only when the dropdown value changes, so the starting Enabled state is not
            // set here.
            typeControl.OnValueChanged += o =>
            {
                if (o is GradientType gradientType)
                    gradientContainer.Enabled = gradientType != default;
            };


            // A static local function, so it captures nothing and works only on the container it
            // is handed.
            static object? GetGradient(UI.Control container)
            {
                var value = container.GetFirstDataFunction(true)?.GetData();
                if (value is GradientInfo gI)
                {
                    // For Biome, the gradient comes from the biome found for the TextureSettings
                    // held by the data function's object, or null when no biome matches. Any other
                    // type returns the GradientAsset.
                    if (gI.GradientType == GradientType.Biome)
                    {
                        var biomeFromTexture = WorldCreator3.WorldCreator.Properties.BiomeSettings.RootBiome.GetBiomeFromTextureSettings(container.GetFirstDataFunction(true).GetObject() as TextureSettings);
                        return biomeFromTexture?.Gradient;
                    }
                    else
                        return gI?.GradientAsset;
                }
                // Without a data function, or with a value that is not a GradientInfo, the result
                // is null.
                return null;
            }

            return c;
        }
    }
}
