/*
 * Selects terrain by how closely the satellite image colour matches TargetColor within the
 * ColorDistance range, using satelliteColorMatch in shader code. A custom control draws the
 * selected biome's satellite bitmap. Clicking the bitmap copies the pixel under the cursor into a
 * nearby colour picker, which is how TargetColor is usually picked. The control reads the
 * currently selected biome on each click and each render.
 */
using System.Numerics;
using Annotations;
using Controls.Ranges;
using Newtonsoft.Json;
using SkiaSharp;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.ChildControls;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Settings.Distributions;

[Label("satelliteimagedistribution")]
public class SatelliteImageDistribution : DistributionProperty
{
    /// <summary>
    /// Map holds no data used by GetLogic; it is excluded from JSON and exists so its attribute can
    /// name SatelliteMapControl.Create.
    /// </summary>
    [CustomControl("Map", typeof(SatelliteMapControl), "Create", true)]
    [JsonIgnore]
    public float Map { get; set; }

    /// <summary>
    /// The default is fully transparent black.
    /// </summary>
    [ChildControl("TargetColor", PropertyChangedType.Dynamic, true)]
    public SKColor TargetColor { get; set; } = new SKColor(0, 0, 0, 0);

    [RangeControl(0f, 1f, "ColorDistance", PropertyChangedType.Dynamic, false)]
    public RangeF ColorDistance { get; set; } = new RangeF(0f, 1f);

    public override string GetLogic()
    {
        return
            $"""
             satelliteColorMatch({GetFieldName("TargetColor")}, {GetFieldName("ColorDistance")})
             """;
    }

    private static class SatelliteMapControl
    {
        public static void Create(Control c)
        {
            var imageGrid = c.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 385,
                AbsoluteHeight = 385,
            });

            imageGrid.OnMouseDown += (control, @event) =>
            {
                var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
                var bitmap = biome?.Map.SkiaSatelliteImage;
                if (biome == null || bitmap == null)
                    return;
                // The mouse offset from the control's corner is scaled to pixel
                // coordinates, clamped to the bitmap's extent.
                var bounds = control.GlobalBounds.ToSkiaRect();
                // For example, a click 192.5 pixels into the 385-wide control over a 1024-wide
                // bitmap reads column 512.
                var relativePos = Vector2.Clamp((@event.MousePosition - control.GlobalBounds.Position)
                    / new Vector2(bounds.Width, bounds.Height) * new Vector2(bitmap.Width, bitmap.Height), Vector2.Zero,
                    new Vector2(bitmap.Width, bitmap.Height));

                var pixel = biome.Map.SkiaSatelliteImage.GetPixel(
                    (int)relativePos.X,
                    (int)relativePos.Y);
                // The picker is searched for under the grandparent control; if none is found, the
                // click changes nothing.
                var colorControl = control.Parent.Parent.FindControl(child => child.State is ColorPickerPopupState, true, false)
                    ?.State as ColorPickerPopupState;
                colorControl?.SetColor(pixel);
            };

            imageGrid.OnAfterRenderControl += (info, control) =>
            {
                var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
                if (biome == null)
                    return;

                // While the image is missing, an update is requested and this frame draws nothing.
                if (biome.Map.SkiaSatelliteImage == null)
                {
                    // Update map
                    biome.Map.Update(biome);
                    return;
                }

                // The bitmap is stretched to the control bounds, which is why the click handler
                // rescales by bitmap size.
                info.Canvas.DrawBitmap(biome.Map.SkiaSatelliteImage, control.GlobalBounds.ToSkiaRect());
            };
        }
    }
}
