/*
 * Carries the Skia canvas and surface that a UI draw pass uses, along with a settable skin and
 * delta time.
 */
using SkiaSharp;

namespace WorldCreator3.UI;

public class UIRenderInfo
{
    public SKCanvas Canvas { get; private set; }
    public SKSurface Surface { get; private set; }
    public UISkin Skin { get; set; }
    public float DeltaTime { get; set; }

    public UIRenderInfo(SKCanvas canvas, SKSurface surface)
    {
        Canvas = canvas;
        Surface = surface;
    }
}
