using RawImport;
using SixLabors.ImageSharp;
using TextureLoading;
using Veldrid.ImageSharp;
using WorldCreator3.Assets.Textures;
using WorldCreator3.Generating.Export;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Editor;
using Xunit;
using User = WorldCreator3.User;

namespace Tests.Tools;

/// <summary>
/// RAW import: the import dialog's settings, edited through its own controls, checked against
/// the file's size by its Ok button, then read by the texture loader the chosen settings go to.
/// </summary>
[Collection("Session")]
public class RawImportTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly RawImportSettings before = User.RawImportSettings;

    public RawImportTests() => User.RawImportSettings = new RawImportSettings();

    public void Dispose()
    {
        User.RawImportSettings = before;
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Sets a setting through the dialog's control that is bound to it.
    /// </summary>
    internal static void Set(Control dialog, string setting, object value)
        => dialog.Enumerate(false).Select(c => c.DataObjectFunc).OfType<UIPropertyInfo>()
            .First(p => p.ControlAttribute?.MemberName == setting).SetData(value, true);

    [Fact]
    public void TheDialogRefusesAShortFileAndTheLoaderSkipsTheHeaderAndSwapsTheBytes()
    {
        using var _ = Ui.BehindLogin();
        // A three-byte header, then 2 x 2 big-endian 16-bit samples.
        string path = Path.Combine(dir, "height.raw");
        File.WriteAllBytes(path, [9, 9, 9, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08]);
        var results = new List<(UIDialog.DialogResult, RawImportSettings)>();
        Control dialog = UIDialog.CreateRawImport(path, results.Add);
        Ui.Canvas.ShowDialog(dialog);
        WorldCreator3.WorldCreator.Update();
        Set(dialog, nameof(RawImportSettings.BitDepth), RawBitDepth.Int16);
        Set(dialog, nameof(RawImportSettings.BigEndian), true);
        // The sizes are typed into their boxes.
        void Type(string setting, string text) => Ui.Retype(dialog.FindControl(c => c.Name == "DataValue" && c.Parent.Name == "settingscontrol" + setting), text);
        Type(nameof(RawImportSettings.HeaderSize), "3");
        Type(nameof(RawImportSettings.Width), "3");
        Type(nameof(RawImportSettings.Height), "2");
        Assert.Equal((3, 2, 3), (User.RawImportSettings.Width, User.RawImportSettings.Height, User.RawImportSettings.HeaderSize));
        Control ok = dialog[2][1];

        // 3 + 3 x 2 x 2 bytes are more than the file holds: the dialog stays with its warning.
        Ui.Click(ok);
        Assert.Empty(results);
        Assert.Same(dialog, Ui.Canvas.GetRoot(UILayer.Dialog)[0]);
        Assert.Equal("RawImport_Warning_FileToSmall", dialog[1].Last().Text);

        Type(nameof(RawImportSettings.Width), "2");
        Ui.Click(ok);
        (UIDialog.DialogResult result, RawImportSettings settings) = Assert.Single(results);
        Assert.Equal(UIDialog.DialogResult.Ok, result);
        Assert.Null(dialog.Parent);

        var task = TextureLoader.LoadTextureAsync(path, false, settings);
        task.Start();
        var image = Assert.IsType<Image<R16>>(Assert.IsType<ImageSharpTextureRaw>(task.Result).Images[0]);
        Assert.Equal((2, 2), (image.Width, image.Height));
        Assert.Equal(new ushort[] { 0x0102, 0x0304, 0x0506, 0x0708 },
            new[] { image[0, 0].Value, image[1, 0].Value, image[0, 1].Value, image[1, 1].Value });
    }

    [Fact]
    public void FloatSamplesAreReversedOnlyWhenBigEndianAndBytesNever()
    {
        byte[] data = [0x3F, 0x80, 0x00, 0x00];
        var settings = new RawImportSettings { Width = 1, Height = 1, BitDepth = RawBitDepth.Float32, BigEndian = true };
        Assert.Equal(1f, BitConverter.ToSingle(RawImporter.Raw(new MemoryStream(data), settings)));
        settings.BigEndian = false;
        Assert.Equal([0x3F, 0x80, 0x00, 0x00], RawImporter.Raw(new MemoryStream(data), settings));
        settings = new RawImportSettings { Width = 2, Height = 1, BitDepth = RawBitDepth.Int8, BigEndian = true };
        Assert.Equal([0x3F, 0x80], RawImporter.Raw(new MemoryStream(data), settings)[..2]);
    }
}
