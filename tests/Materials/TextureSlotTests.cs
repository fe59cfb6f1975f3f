using App.Controls.TexturePicker;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Materials;

[Collection("Session")]
public class TextureSlotTests(Tests.Session.SessionFixture session)
{
    [Fact]
    public void AnImageDroppedOnATextureSlotIsSetAndLoadedIntoATexture()
    {
        string file = Path.Combine(session.UserFolder, "albedo.png");
        using (var image = new Image<Rgba32>(2, 1))
        {
            image[0, 0] = new Rgba32(10, 20, 30, 255);
            image[1, 0] = new Rgba32(200, 100, 50, 128);
            image.SaveAsPng(file);
        }

        // The materials panel of the root biome with its first layer, a textured one, chosen as
        // the biome tree and the layer list choose them.
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        TextureProperties layer = biomes.RootBiome.TextureProperties[0];
        layer.Settings.Textures.MaterialType = MaterialType.Textures;
        Tests.Tools.Ui.ShowRootBiome("Materials");
        biomes.SelectedTexture = null;
        biomes.SelectedTexture = layer;
        WC.Update();

        UICanvas canvas = WC.UIManager.Canvases[0];
        TexturePicker2 albedo = canvas.GetRoot(UILayer.Default).FindControl<TexturePicker2>();
        canvas.Drop(albedo.GlobalBounds.Center, new DropEvent(file));
        Assert.Equal(file, layer.Settings.Textures.AlbedoTexture.Path);

        // Drawing the slot asks the content manager for the texture, which loads the file.
        WC.Update();
        UserTexture texture = WC.ContentManager.GetTexture(layer.Settings.Textures.AlbedoTexture);
        texture.WaitForLoad();
        WC.Update();
        Assert.NotNull(texture.Thumbnail);
        Assert.Equal(new byte[] { 10, 20, 30, 255, 200, 100, 50, 128 }, Tests.Imaging.MipmapTests.ReadLevel(WC.Renderer.Graphics, texture.GetTexture(), 0));
    }
}
