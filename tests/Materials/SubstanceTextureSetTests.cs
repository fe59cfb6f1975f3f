using WorldCreator3.Settings;
using WorldCreator3.ThirdParty;
using WorldCreator3.UI;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

[Collection("Session")]
public class SubstanceTextureSetTests(Tests.Session.SessionFixture session)
{
    [Fact]
    public void AMaterialPackageShowsItsInputsAndRendersNoOutputOverTheEngineStandIn()
    {
        string file = Path.Combine(session.UserFolder, "rock.sbsar");
        File.WriteAllText(file, "<package><graph>" +
            "<input identifier=\"tiles\" label=\"Tiles\" type=\"Int\" value=\"1\" min=\"1\" max=\"8\" step=\"1\" widget=\"Slider\" />" +
            "<output identifier=\"basecolor\" label=\"Base Color\" use=\"BASE_COLOR\" />" +
            "<output identifier=\"height\" label=\"Height\" use=\"HEIGHT\" />" +
            "</graph></package>");

        // The package's picture in the layer's panel loads the package chosen in its dialog.
        TextureProperties layer = WC.Properties.BiomeSettings.RootBiome.TextureProperties[0];
        layer.Settings.Textures.MaterialType = MaterialType.Substance;
        Control panel = MaterialsPanel.Show(layer);
        using (Tests.Tools.Ui.AnswerFileDialogs(file))
            MaterialsPanel.Click(panel.FindControl(c => c.Cursor == Veldrid.Sdl2.SDL_SystemCursor.Hand && c.AbsoluteSize == new System.Numerics.Vector2(200)));
        SubstanceTextureSet set = layer.Settings.Textures.SubstanceInfo;
        Assert.Single(panel.FindControl(c => c.Name == "MaterialSubstanceSliders"));

        // The layer rebuilds as the layer list has it rebuilt: the package renders, and the engine
        // stand-in computes no output, so the layer gets no texture and no thumbnail.
        WC.DeferGraphicsAction(layer.Rebuild);
        WC.Update();
        WC.Update();
        Assert.Equal(file, set.Path);
        Assert.Null(set.GetTexture(ImportTextureType.Albedo));
        Assert.Null(set.GetThumbnail(ImportTextureType.Displacement));
    }
}
