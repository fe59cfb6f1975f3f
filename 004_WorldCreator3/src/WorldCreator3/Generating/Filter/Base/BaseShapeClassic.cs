/*
 * Selects the BaseClassic shader, exposes two offset sliders and uploads no constants of its own.
 */
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Tuning;

namespace WorldCreator3.Generating.Filter.Base
{
    class BaseShapeClassic : BaseShapeFilter
    {
        protected override string ShaderName => "BaseClassic";

        /// <summary>
        /// WriteConstants writes nothing, so this class copies neither offset into a constant
        /// buffer.
        /// </summary>
        [RangeSliderControl(-2.0f, 2.0f, false, "OffsetX", PropertyChangedType.BaseShapeChanged)]
        [Category("Style", "MenuCategories", true, 0)]
        public float OffsetX { get; set; }
        
        [RangeSliderControl(-2.0f, 2.0f, false, "OffsetZ", PropertyChangedType.BaseShapeChanged)]
        public float OffsetZ { get; set; }

        public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
        {
        }
    }
}
