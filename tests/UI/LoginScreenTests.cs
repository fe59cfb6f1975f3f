using System.Numerics;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using App.Editing;
using App.Login;
using LicenseServer;
using SkiaSharp;
using UIAssets;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls.State;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.UI;

/// <summary>
/// The login screen on a canvas dressed as WorldCreator.Initialize dresses it, from the data that
/// ships with the program, over the window stand-in. The user's data folder is pointed at a
/// temporary folder through XDG_DATA_HOME.
/// </summary>
[Collection("User folder")]
public class LoginScreenTests : IDisposable
{
    /// <summary>
    /// Kept so that Dispose can restore the variable.
    /// </summary>
    private readonly string oldDataHome = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string dataHome = Directory.CreateTempSubdirectory().FullName;
    private readonly UICanvas canvas = new();

    public LoginScreenTests()
    {
        // Set before anything resolves the user data folder.
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        // uiManager is a non-public static field, so it is set through reflection.
        typeof(WC).GetField("uiManager", BindingFlags.NonPublic | BindingFlags.Static)!
            .SetValue(null, new UIManager(new Sdl2Window("", 0, 0, 1280, 720, SDL_WindowFlags.Resizable, false)));
        // Each test gets a fresh UserLogin, so the port one test sets does not carry into the
        // next.
        typeof(WC).GetProperty(nameof(WC.Login))!.SetValue(null, new UserLogin());
        // DataPath has no trailing separator, and the loader is given one.
        UIAssetLoader.Get.LoadAssets(WC.DataPath + Path.DirectorySeparatorChar);
        canvas.Skin = UIAssetLoader.Get.GetSkin("ui/uiskin.uiskin");
        canvas.ControlTemplateFile.FilePath = WC.DataPath + Path.DirectorySeparatorChar + "ui" + Path.DirectorySeparatorChar + "template.xml";
        canvas.ControlTemplateFile.Load();
        // Matches the 1280x720 window and the render surface in Frame.
        canvas.SetSize(1280, 720);
    }

    public void Dispose()
    {
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
        Directory.Delete(dataHome, true);
    }

    private LoginScreen Show()
    {
        var screen = new LoginScreen();
        canvas.ShowDialog(screen);
        // One frame lays the screen out, so Click can use GlobalBounds.
        Frame();
        return screen;
    }

    private void Frame()
    {
        canvas.Update();
        using var surface = SKSurface.Create(new SKImageInfo(1280, 720));
        canvas.Render(surface.Canvas, surface, 0.02f);
    }

    private void Click(Control control)
    {
        // Clicks at the center of the bounds from the last layout.
        Vector2 at = control.GlobalBounds.Center;
        canvas.SendInputEvent(InputEvent.MousePress(at, MouseButton.Left, SDL_Keymod.None));
        canvas.SendInputEvent(InputEvent.MouseUp(at, MouseButton.Left, SDL_Keymod.None));
    }

    private void Type(Control box, string text)
    {
        Click(box);
        foreach (char c in text)
            canvas.SendInputEvent(InputEvent.CharacterInput(c.ToString(), SDL_Keymod.None));
    }

    /// <summary>
    /// Fills the form and presses the login button, the last control of the form.
    /// </summary>
    private void LogIn(LoginScreen screen, string email, string password)
    {
        // Relies on order: the first text box is the email and the second the password.
        TextInput2[] boxes = screen.Enumerate(false).OfType<TextInput2>().ToArray();
        Type(boxes[0], email);
        Type(boxes[1], password);
        Assert.Equal(email, boxes[0].Text);
        // The login button is the last child of the form, which is the email box's grandparent.
        Click(boxes[0].Parent.Parent.Last());
    }

    private static Control Showing(LoginScreen screen, Func<string, bool> text)
        => screen.Enumerate(false).FirstOrDefault(c => c.Enabled && c.Visible && c.Text != null && text(c.Text.Replace(System.Environment.NewLine, " ")));

    [Fact]
    public void TheShippedSkinAndTemplatesDressTheLoginScreen()
    {
        UISkin skin = canvas.Skin;
        Assert.NotEmpty(skin.Styles);
        foreach (UIDrawElement element in skin.DrawElements.Values)
        {
            Assert.NotNull(element.ShapeObject);
            Assert.NotNull(element.ShadingObject);
        }
        var editorSkin = new UISkin { FilePath = WC.DataPath + "/editor_skin.xml", LoadNewShapeAndShadingInstance = true };
        editorSkin.Load();
        Assert.NotEmpty(editorSkin.Styles);
        Assert.NotEmpty(editorSkin.ShapeFile.Shapes);

        // A control naming the text box template becomes a text box that takes typed text.
        var textbox = new Control { TemplateControl = "textbox" };
        canvas.Add(textbox);
        canvas.Update();
        Type(textbox, "ab");
        Assert.IsType<TextState>(textbox.State);
        Control text = textbox.FindControl(c => c.Name == ((TextState)textbox.State).TextControlName, true, false);
        Assert.Equal("ab", text.Text);
        // Shift+Backspace removes the "b" and leaves no selection, so a typed "x" goes after the "a".
        canvas.SendInputEvent(InputEvent.KeyInput(SDL_Keycode.Backspace, SDL_Keymod.LeftShift, InputState.Down));
        canvas.SendInputEvent(InputEvent.CharacterInput("x", SDL_Keymod.None));
        Assert.Equal("ax", text.Text);

        LoginScreen screen = Show();
        TextInput2 email = screen.Enumerate(false).OfType<TextInput2>().First();
        Assert.NotNull(email.Parent.Parent.Style);
        Assert.NotNull(email.Parent.Parent.Last().Style);
    }

    [Fact]
    public void TheLicenceServersRefusalIsShownOnTheScreen()
    {
        var server = new Server();
        // Port 0 lets the OS pick a free port.
        server.Start(0);
        WC.Login.ServerPort = server.Port;
        try
        {
            LoginScreen screen = Show();
            LogIn(screen, "user@example.com", "secret");

            // The refusal arrives asynchronously, so this waits up to 15 s for the message.
            Assert.True(SpinWait.SpinUntil(() => Showing(screen, t => t.Contains("refuses")) != null, 15000));
            Assert.False(WC.Login.LoggedIn);
            // Draws the screen with the message shown.
            Frame();
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AnEmptyEmailIsRefusedOnTheScreenWithoutConnecting()
    {
        // This listener never accepts, and Pending shows whether any connection attempt arrived.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        WC.Login.ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        try
        {
            LoginScreen screen = Show();
            LogIn(screen, "", "secret");

            Assert.NotNull(Showing(screen, t => t == WorldCreator3.Properties.Strings.Login_EnterMailAddress));
            // Gives a connection that should not come 200 ms to show up.
            Thread.Sleep(200);
            Assert.False(listener.Pending());
            Frame();
        }
        finally
        {
            listener.Stop();
        }
    }
}
