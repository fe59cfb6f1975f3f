using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Terrain;

/// <summary>
/// The custom base shape panel of the biomes tab and the scene's base shape editor, which runs its
/// queued operations in WorldCreator.Update. The editor's compute passes compute nothing on the
/// renderer stand-in; its transfers (subdivision textures, the imported reference, undo's reset from
/// the reference) move real bytes.
/// </summary>
[Collection("Session")]
public class BaseShapeTests(Tests.Session.SessionFixture session)
{
    [Fact]
    public void TheEditorSubdividesImportsTiffRawAndExrMirrorsAndUndoesOnTheShapeData()
    {
        WC.NewProject(true);
        Biome biome = WC.Properties.BiomeSettings.RootBiome;
        Tests.Tools.Ui.ShowRootBiome("CustomBaseShape");
        Control panel = WC.UIManager.Canvases[0].GetRoot(UILayer.Default)
            .FindControl(c => c.Text == WorldCreator3.Properties.Strings.Word_Create_Verb).Parent.Parent;
        var click = InputEvent.MousePress(default, MouseButton.Left, SDL_Keymod.None);
        BiomeTests.Raise(panel.FindControl(c => c.Text == WorldCreator3.Properties.Strings.Word_Create_Verb), nameof(Control.OnClick), null, click);
        biome.CustomBaseShape.Enabled = true;
        WC.Update();

        Control plus = panel.FindControl(c => c.Text == "+");
        plus.OnMouseDown(plus, click);
        WC.Update();
        Assert.Equal(2, biome.CustomBaseShape.Subdivision);
        Assert.Equal(16, biome.CustomBaseShape.Data.Length);
        Assert.All(biome.CustomBaseShape.Data, h => Assert.Equal(0, h));

        string image = Path.Combine(session.UserFolder, "height.tiff");
        using (var white = new Image<L8>(8, 8, new L8(255)))
            white.SaveAsTiff(image);
        // The panel's import button takes the image chosen in its dialog.
        using (Tests.Tools.Ui.AnswerFileDialogs(image))
            BiomeTests.Raise(panel.FindControl(c => c.Text == WorldCreator3.Properties.Strings.Word_Import_Verb), nameof(Control.OnClick), null, click);
        WC.Update();
        Assert.All(biome.CustomBaseShape.Data, h => Assert.Equal(1, h));

        BaseShapeEditor editor = WC.SceneView.BaseShapeEditor;
        editor.FlipX();
        WC.Update();
        var op = (ManagedConstantBuffer<BaseShapeEditor.Operation>)typeof(BaseShapeEditor)
            .GetField("opBuffer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(editor)!;
        BaseShapeEditor.Operation uploaded = WC.Graphics.Map<BaseShapeEditor.Operation>(op.DeviceBuffer, MapMode.Read)[0];
        WC.Graphics.Unmap(op.DeviceBuffer);
        Assert.Equal((15u, 3u), (uploaded.Type, uploaded.OperationMode));

        // Undo resets the shape from its reference and replays the steps before: the import, then
        // the flat shape from before it.
        ActionManager.Get.Undo();
        WC.Update();
        Assert.All(biome.CustomBaseShape.Data, h => Assert.Equal(1, h));
        ActionManager.Get.Undo();
        WC.Update();
        Assert.Equal(16, biome.CustomBaseShape.Data.Length);
        Assert.All(biome.CustomBaseShape.Data, h => Assert.Equal(0, h));

        // A RAW file opens the RAW import dialog, whose settings read it: 4 x 4 bytes, i * 16 each.
        string raw = Path.Combine(session.UserFolder, "height.raw");
        File.WriteAllBytes(raw, Enumerable.Range(0, 16).Select(i => (byte)(i * 16)).ToArray());
        using (Tests.Tools.Ui.BehindLogin())
        {
            editor.Import(raw);
            WC.Update();
            Control dialog = Tests.Tools.Ui.Canvas.GetRoot(UILayer.Dialog)[0];
            Tests.Tools.RawImportTests.Set(dialog, nameof(RawImportSettings.BitDepth), WorldCreator3.Generating.Export.RawBitDepth.Int8);
            Tests.Tools.RawImportTests.Set(dialog, nameof(RawImportSettings.Width), 4);
            Tests.Tools.RawImportTests.Set(dialog, nameof(RawImportSettings.Height), 4);
            Tests.Tools.Ui.Click(dialog[2][1]);
            WC.Update();
        }
        Assert.Equal(Enumerable.Range(0, 16).Select(i => i * 16 / 255f), biome.CustomBaseShape.Data, (a, b) => MathF.Abs(a - b) < 1e-5f);

        // An EXR file goes to the EXR reader: 4 x 4 samples, 10 * row + column each.
        string exr = Path.Combine(session.UserFolder, "height.exr");
        File.WriteAllBytes(exr, Tests.Interop.ExrReaderTests.WriteExr(4, 4, 0));
        editor.Import(exr);
        WC.Update();
        Assert.Equal(Enumerable.Range(0, 16).Select(i => i / 4 * 10f + i % 4), biome.CustomBaseShape.Data);
    }
}
