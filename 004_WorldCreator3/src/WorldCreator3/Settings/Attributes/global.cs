/*
 * Attribute classes that describe how a settings property is turned into UI controls. BaseControl
 * builds a templated row for the property, with a name label and, when allowed, a reset that
 * restores the property's default value. The other controls call base.Create and add one child to
 * that row: a toggle or reset button, a slider, a range slider, a two-value editor or a two-item
 * block. WeightPreviewControl is different: it builds a fixed-height panel and, after each render
 * pass, draws a weight preview over the panel's screen rectangle. Its Create must run before that
 * render callback fires, because Create assigns the pipeline, shader and constant buffer the
 * callback uses.
 */
using System;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Settings.Attributes
{
    public class NameAttribute : Attribute
    {
        public readonly string? Name;

        public NameAttribute(string name) => Name = name;
    }
}

namespace Settings.Markers
{
    /// <summary>
    /// Carries no data; only its presence on a member matters.
    /// </summary>
    internal class MarkerAttribute : Attribute { }
}

namespace Settings.Indexing
{
    internal class IndexAttribute : Attribute
    {
        public readonly int Index;
        /// <summary>
        /// With no argument the index is 0.
        /// </summary>
        public IndexAttribute(int index = 0) { Index = index; }
    }
}

namespace Controls.Presets
{
    /// <summary>
    /// When the attribute is applied to a property, CallerMemberName fills name with that
    /// property's name. Passing true for hasPropertyChangedButton gives this row a vertical layout
    /// in BaseControl.
    /// </summary>
    internal class ToggleControl(
        [System.Runtime.CompilerServices.CallerMemberName] string? name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing)
    : Controls.Base.BaseControl(name, propertyChangedType, true)
    {
        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            var propertyChangedControl = res.AddGet<WorldCreator3.UI.Control>(
                new WorldCreator3.UI.Control { Name = "PropertyChanged", TemplateControl = "Controls/BP_PropertyChangedButton" });
            // Copies the PropertyChangedType given to the constructor onto the button, so its
            // template can read it as a custom property.
            propertyChangedControl.SetCustomProperty("PropertyChangedType", PropertyChangedType);
            propertyChangedControl.OverrideProperties.Add("HorizontalAlignment");

            return res;
        }
    }
}

namespace Controls.Buttons
{
    /// <summary>
    /// Passes false for hasPropertyChangedButton, so the row keeps the default horizontal layout;
    /// the row gets a reset button child.
    /// </summary>
    internal class ButtonControl(
        [System.Runtime.CompilerServices.CallerMemberName] string? name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing)
    : Controls.Base.BaseControl(name, propertyChangedType, false)
    {
        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            var resetControl = res.AddGet<WorldCreator3.UI.Control>(
                new WorldCreator3.UI.Control { Name = "ResetButton", TemplateControl = "Controls/BP_ResetButton" });
            resetControl.OverrideProperties.Add("HorizontalAlignment");

            return res;
        }
    }
}

namespace Controls.Previews
{
    /// <summary>
    /// Passes a null name and skips BaseControl, so it gets no label row and no reset behaviour.
    /// </summary>
    internal class WeightPreviewControl()
    : WorldCreator3.Settings.Attributes.ControlAttribute(null, PropertyChangedType.Nothing, -1)
    {
        /// <summary>
        /// Per-draw values written by the render callback: the panel's rectangle in normalized
        /// screen units, the generator-to-texture factor and the terrain aspect ratio. The two
        /// padding fields are never assigned here.
        /// </summary>
        private struct ShaderParameters
        {
            public WorldCreator3.Core.Types.StoreVector4<float> Bounds;
            public WorldCreator3.Core.Types.StoreVector2<float> TextureFactor;
            public float AspectRatio;
            public int Padding1;
            public int Padding2;
        }

        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            // Fills the available width at a fixed 300-unit height and binds the panel to the same
            // property data as the other controls.
            var title = new WorldCreator3.UI.Control
            {
                Name = Name,
                HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill,
                VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Absolute,
                AbsoluteHeight = 300f,
                DataObjectFunc = propertyInfo
            };
            title.OverrideProperties.Add("HorizontalAlignment");
            title.OverrideProperties.Add("LayoutDirection");
            title.OverrideProperties.Add("TitleText");
            title.OverrideProperties.Add(Strings2.StringLookup.Decode2(27668));

            // Runs after each full render. The resource set is disposed and recreated on every
            // call, so it always binds the Heightmap and WeightPreview objects the generator holds
            // at that moment. Its four resources follow the order of the layout built below:
            // uniform buffer, two textures, then sampler.
            title.OnAfterRenderAll += (a, c) => {
                var r = WorldCreator3.WorldCreator.Renderer;
                var graphics = r.Graphics;
                var l = r.MainCommandList;

                resourceSet?.Dispose();
                resourceSet = graphics.ResourceFactory.CreateResourceSet(new Veldrid.ResourceSetDescription(
                    pipeline.Description.ResourceLayouts[0],
                    constantBuffer.DeviceBuffer,
                    WorldCreator3.WorldCreator.Generator.Heightmap,
                    WorldCreator3.WorldCreator.Generator.GeneratorData.WeightPreview,
                    graphics.LinearSampler));

                // Converts the panel's pixel rectangle to 0..1 fractions of the main render
                // texture. Example: a rect of X=100, Y=50, Right=500, Bottom=350 on a 1000×700
                // texture gives (0.1, ~0.071, 0.5, 0.5).
                var rect = c.GlobalBounds;
                var dim = new System.Numerics.Vector2(r.MainRenderTexture.Width, r.MainRenderTexture.Height);
                constantBuffer.Data.Bounds = new WorldCreator3.Core.Types.StoreVector4<float>(
                    (float)rect.X / dim.X, (float)rect.Y / dim.Y, (float)rect.Right / dim.X, (float)rect.Bottom / dim.Y);
                constantBuffer.Data.TextureFactor = WorldCreator3.WorldCreator.Properties.TerrainBase.GetGeneratorToTextureFactor();
                var res = WorldCreator3.WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
                // The float cast avoids integer division. Example: a 2048×1024 terrain gives 2.0.
                constantBuffer.Data.AspectRatio = (float)res.X / res.Y;

                // The constant buffer upload is recorded in the same command list ahead of the
                // draw, so the draw sees this frame's Bounds and factors.
                l.Begin();
                constantBuffer.Update(l);
                l.SetFramebuffer(r.MainRenderTarget);
                l.SetPipeline(pipeline);
                // The viewport covers the whole main target, so the panel's position reaches the
                // shader only through Bounds.
                l.SetFullViewport(0);

                l.SetGraphicsResourceSet(0, resourceSet);
                // No vertex buffer is bound. Four vertices with the triangle-strip topology make
                // one quad.
                l.Draw(4);
                l.End();
                r.Graphics.SubmitCommands(l);
            };

            // Slot order matters: the resource set in the callback must supply the uniform buffer
            // first (vertex and fragment stages), then two read-only textures and a sampler
            // (fragment stage only).
            var layout = WorldCreator3.WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceLayout(new Veldrid.ResourceLayoutDescription(
                new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(27700), Veldrid.ResourceKind.UniformBuffer,
                    Veldrid.ShaderStages.Vertex | Veldrid.ShaderStages.Fragment, Veldrid.ResourceLayoutElementOptions.DynamicBinding),
                new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(27712), Veldrid.ResourceKind.TextureReadOnly,
                    Veldrid.ShaderStages.Fragment, Veldrid.ResourceLayoutElementOptions.DynamicBinding),
                new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(27744), Veldrid.ResourceKind.TextureReadOnly,
                    Veldrid.ShaderStages.Fragment, Veldrid.ResourceLayoutElementOptions.DynamicBinding),
                new Veldrid.ResourceLayoutElementDescription(Strings2.StringLookup.Decode2(27774), Veldrid.ResourceKind.Sampler,
                    Veldrid.ShaderStages.Fragment, Veldrid.ResourceLayoutElementOptions.DynamicBinding)));

            pipeline = new WorldCreator3.Render.ManagedGraphicsPipeline();
            ref var description = ref pipeline.Description;
            // Blending is set to overwrite, depth testing is off, and the output is a single RGBA8
            // colour target with no depth attachment. Back faces are culled, with
            // counter-clockwise as the front.
            description.BlendState = Veldrid.BlendStateDescription.SingleOverrideBlend;
            description.DepthStencilState = Veldrid.DepthStencilStateDescription.Disabled;
            description.Outputs = new Veldrid.OutputDescription(null, new Veldrid.OutputAttachmentDescription(Veldrid.PixelFormat.R8_G8_B8_A8_UNorm));
            description.RasterizerState = new Veldrid.RasterizerStateDescription(
                Veldrid.FaceCullMode.Back, Veldrid.PolygonFillMode.Solid, Veldrid.FrontFace.CounterClockwise, true, false);
            description.PrimitiveTopology = Veldrid.PrimitiveTopology.TriangleStrip;
            description.ResourceLayouts = new[] { layout };

            constantBuffer = new WorldCreator3.Render.ManagedConstantBuffer<ShaderParameters>();
            constantBuffer.Update(null);

            string shaderPath = WorldCreator3.WorldCreator.DataPath + Strings2.StringLookup.Decode2(27792);
            // The shader is built from two files under the data path and is given this pipeline.
            // Rebuild is then called once.
            shader = WorldCreator3.Render.ManagedShader.FromFile(
                shaderPath + Strings2.StringLookup.Decode2(27848),
                shaderPath + Strings2.StringLookup.Decode2(27862),
                new[] { pipeline });
            shader.Rebuild();

            return title;
        }

        /// <summary>
        /// These fields are set by Create and read by the render callback. Each Create call
        /// replaces them, so one attribute instance drives only the most recently created preview.
        /// </summary>
        Veldrid.ResourceSet? resourceSet;
        WorldCreator3.Render.ManagedGraphicsPipeline pipeline = null!;
        WorldCreator3.Render.ManagedShader shader = null!;
        WorldCreator3.Render.ManagedConstantBuffer<ShaderParameters> constantBuffer = null!;
    }
}

namespace Controls.Base
{
    /// <summary>
    /// Builds the common row for a property. CallerMemberName supplies the property name, and
    /// hasPropertyChangedButton only decides whether the row is laid out vertically.
    /// </summary>
    internal class BaseControl(
        [System.Runtime.CompilerServices.CallerMemberName]
        string? name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing, bool hasPropertyChangedButton = false)
    : ControlAttribute(name, propertyChangedType, -1)
    {
        /// <summary>
        /// Passed to CreateControl as allowResetOnDoubleClick. It is true by default, and
        /// subclasses can clear it to disable reset.
        /// </summary>
        protected bool AllowReset = true;
        /// <summary>
        /// Static, so every BaseControl shares it. It caches one default-constructed instance per
        /// declaring type, which ResetValue reads defaults from.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<System.Type, object> DefaultInstances = new();
        private bool verticalLayout = hasPropertyChangedButton;

        /// <summary>
        /// Static, so it can also build a row outside the attribute. If name is null or empty, the
        /// result is a bare row with no label and no reset.
        /// </summary>
        public static WorldCreator3.UI.Control CreateControl(string? name, bool verticalLayout, bool allowResetOnDoubleClick, WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            var title = new WorldCreator3.UI.Control { Name = name, TemplateControl = "Controls/AttributeTemplate", DataObjectFunc = propertyInfo };
            title.OverrideProperties.Add("HorizontalAlignment");
            if (verticalLayout)
            {
                title.LayoutDirection = WorldCreator3.UI.LayoutDirection.Vertical;
                title.OverrideProperties.Add("LayoutDirection");
            }

            if (!string.IsNullOrEmpty(name))
            {
                var titleControl = title.AddGet<WorldCreator3.UI.Control>(
                    new WorldCreator3.UI.Control { Name = "PropertyName", TemplateControl = "Controls/Text", Text = Strings2.StringLookup.Decode2(27912) });
                title.SetCustomProperty("PropertyName", name);

                if (allowResetOnDoubleClick)
                {
                    // Reset is offered two ways: double-clicking the label, and a ResetAction
                    // delegate stored on the row that its template can call.
                    titleControl.OnDoubleClick += (c, e) => ResetValue();

                    title.SetCustomProperty("ResetAction", (System.Action)ResetValue);
                }

                // Reads the default value from a fresh instance of the type that owns the
                // property. If the owner's type cannot be found, the default is requested with a
                // null instance. If there is no data function, the UI is only refreshed. Activator
                // needs a parameterless constructor on that owner type.
                void ResetValue()
                {
                    var d = title.GetFirstDataFunction(true);
                    var parent = d?.GetObject()?.GetType();
                    if (parent == null)
                    {
                        d?.SetData(d?.GetDefaultValue(null!), true);
                        title.UpdateControlsUI();
                        return;
                    }

                    // The owner is created once per type and reused for all later resets of that
                    // type.
                    if (!DefaultInstances.TryGetValue(parent, out var p))
                        DefaultInstances.Add(parent, p = System.Activator.CreateInstance(parent)!);

                    var res = d?.GetDefaultValue(p);
                    // A reference-type default is duplicated so the property does not share an
                    // object with the cached instance. Without the copy, editing the reset value
                    // would change later defaults. Value types are already copied on assignment.
                    if (res != null && !res.GetType().IsValueType)
                        res = WorldCreator3.Util.Helper.SimpleDuplicate(res);

                    d?.SetData(res, true);
                    title.UpdateControlsUI();
                }

                titleControl.OverrideProperties.Add("HorizontalAlignment");
                titleControl.OverrideProperties.Add(Strings2.StringLookup.Decode2(10520));
            }
            return title;
        }

        /// <summary>
        /// Passes the stored name, layout choice and reset flag to CreateControl.
        /// </summary>
        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo) => CreateControl(Name, verticalLayout, AllowReset, propertyInfo);
    }
}

namespace Controls.SingleAxis
{
    /// <summary>
    /// The row gets a fill-width child holding a Vector2State, which is seeded with dimensions and
    /// two labels.
    /// </summary>
    internal class SingleAxisControl(
        [System.Runtime.CompilerServices.CallerMemberName] string? name = null, float dimensions = 1f) :
        Controls.Base.BaseControl(name, PropertyChangedType.Nothing, false)
    {
        private readonly float initialValue = dimensions;

        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            var v2 = res.AddGet<WorldCreator3.UI.Control>(
                new WorldCreator3.UI.Control
                {
                    Name = Strings2.StringLookup.Decode2(27270),
                    HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill,
                    VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Shrink,
                    State = new
                    WorldCreator3.UI.Controls.State.Vector2State(
                        initialValue,
                        Strings2.StringLookup.Decode2(3080), Strings2.StringLookup.Decode2(27876))
                });
            v2.OverrideProperties.Add("HorizontalAlignment");

            return res;
        }
    }
}

namespace Controls.Ranges
{
    /// <summary>
    /// Forwards hasPropertyChangedButton, so unlike most subclasses this one can use the vertical
    /// layout.
    /// </summary>
    internal class RangeControl(float min, float max, [System.Runtime.CompilerServices.CallerMemberName] string? name = null,
        PropertyChangedType propertyChangedType = PropertyChangedType.Nothing, bool hasPropertyChangedButton = false)
    : Controls.Base.BaseControl(name, propertyChangedType, hasPropertyChangedButton)
    {
        public readonly float MinValue = min, MaxValue = max;

        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            var title = base.Create(propertyInfo);

            // The row gets a range slider fixed to the bounds given to the attribute.
            title.AddGet<App.Ui.Slider.RangeSlider>(new App.Ui.Slider.RangeSlider { Min = MinValue, Max = MaxValue });

            return title;
        }
    }
}

namespace Controls.Scaling
{
    /// <summary>
    /// Like SingleAxisControl, but its two value labels are the localized width and height
    /// abbreviations.
    /// </summary>
    internal class ScaleControl(
        [System.Runtime.CompilerServices.CallerMemberName] string? name = null, float dimensions = 1f) :
        Controls.Base.BaseControl(name, PropertyChangedType.Nothing, false)
    {
        private readonly float initialValue = dimensions;

        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            var v2 = res.AddGet<WorldCreator3.UI.Control>(
                new WorldCreator3.UI.Control
                {
                    Name = Strings2.StringLookup.Decode2(27270),
                    HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill,
                    VerticalLayoutMode = WorldCreator3.UI.LayoutMode.Shrink,
                    State = new
                    WorldCreator3.UI.Controls.State.Vector2State(
                        initialValue,
                        WorldCreator3.Properties.Strings.Abbreviation_Width, WorldCreator3.Properties.Strings.Abbreviation_Height)
                });
            v2.OverrideProperties.Add("HorizontalAlignment");

            return res;
        }
    }
}

namespace Controls.Sections
{
    internal class SeparatorControl(
        [System.Runtime.CompilerServices.CallerMemberName]
        string? name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing
        ):
    Controls.Base.BaseControl(name, propertyChangedType, false)
    {
        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            // Adds a child named "Data" that uses the two-item template. Its contents come from
            // that template.
            var v2 = res.AddGet<WorldCreator3.UI.Control>(
                new WorldCreator3.UI.Control
                {
                    Name = "Data",
                    TemplateControl = "Controls/BP_2_Items"
                });
            v2.OverrideProperties.Add("HorizontalAlignment");

            return res;
        }
    }
}

namespace Tuning
{
    /// <summary>
    /// isCombo is stored as ActionOnChange and passed straight to the slider.
    /// </summary>
    internal class RangeSliderControl(float minValue, float maxValue, bool isCombo = false, [System.Runtime.CompilerServices.CallerMemberName] string? name = null,
        PropertyChangedType propertyChangedType = PropertyChangedType.Nothing)
    : Controls.Base.BaseControl(name, propertyChangedType, false)
    {
        public readonly float MinValue = minValue;
        public readonly float MaxValue = maxValue;
        public readonly bool ActionOnChange = isCombo;

        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            res.AddGet<Settings.Sliders.SliderControl>(new Settings.Sliders.SliderControl
            {
                Name = Strings2.StringLookup.Decode2(13408),
                Min = MinValue,
                Max = MaxValue,
                ActionOnChange = ActionOnChange
            });

            return res;
        }
    }
}

namespace Controls.SmoothRanges
{
    /// <summary>
    /// The four constructor bounds are copied into fields and handed to the range slider as its
    /// value and smoothing limits.
    /// </summary>
    internal class SmoothRangeControl(float min, float max,
        float minSmooth, float maxSmooth, [System.Runtime.CompilerServices.CallerMemberName] string? name = null,
        PropertyChangedType propertyChangedType = PropertyChangedType.Nothing)
    : Controls.Base.BaseControl(name, propertyChangedType, false)
    {
        float minValue = min, maxValue = max;
        float minSmoothValue = minSmooth, maxSmoothValue = maxSmooth;

        public override WorldCreator3.UI.Control Create(WorldCreator3.Settings.IUIDataInfo propertyInfo)
        {
            WorldCreator3.UI.Control res = base.Create(propertyInfo);

            res.AddGet<RangeSliders.RangeSliderControl>(new RangeSliders.RangeSliderControl
            {
                Min = minValue,
                Max = maxValue,
                MinSmooth = minSmoothValue,
                MaxSmooth = maxSmoothValue,
            });

            return res;
        }
    }
}
