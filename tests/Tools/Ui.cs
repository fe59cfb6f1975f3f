using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Tools;

/// <summary>
/// Drives the started program's main canvas. Many buttons are labelled by hidden strings (no
/// resource entry, so no text) or styled by names the plain skin lacks, which leaves them without
/// size: a pointer cannot land on them, so a control's own handler is raised with the event the
/// pointer would bring, and a program frame (WorldCreator.Update) follows, which runs what the
/// handlers deferred.
/// </summary>
internal static class Ui
{
    public static UICanvas Canvas => WC.UIManager.Canvases[0];

    /// <summary>
    /// Behind the licence check: the login screen comes off the canvas, as a successful login takes
    /// it off, and is put back afterwards for the other session tests.
    /// </summary>
    public static IDisposable BehindLogin()
    {
        Control dialogs = Canvas.GetRoot(UILayer.Dialog);
        Control[] shown = dialogs.ToArray();
        foreach (Control dialog in shown)
            dialogs.Remove(dialog);
        return new Restore(() =>
        {
            Canvas.ShowPopup(null);
            dialogs.Clear();
            foreach (Control dialog in shown)
                dialogs.Add(dialog);
        });
    }

    public static void Raise(Control control, string handler, InputEvent e = null)
    {
        e ??= InputEvent.MousePress(control.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None);
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        var action = (Delegate)(typeof(Control).GetField(handler, flags)?.GetValue(control)
                                ?? typeof(Control).GetProperty(handler)!.GetValue(control));
        action?.DynamicInvoke(control, e);
        WC.Update();
    }

    public static void Click(Control control) => Raise(control, nameof(Control.OnClick));

    /// <summary>
    /// Presses the named button of the root biome's row in the biomes tab's tree (Filters,
    /// Materials, Map, CustomBaseShape, BiomeButton), which shows that panel of the root biome.
    /// </summary>
    public static void ShowRootBiome(string button) =>
        Raise(Canvas.GetRoot().FindControl<TreeView<Biome>>().FindControl(c => c.Name == button), nameof(Control.OnMouseDown));

    /// <summary>
    /// Types into the focused control and presses Enter, through the program's input (every
    /// canvas, so the UI editor's fields too).
    /// </summary>
    public static void Type(string text)
    {
        Characters(text);
        WC.UIManager.SendInputEvent(InputEvent.KeyInput(SDL_Keycode.Return, SDL_Keymod.None, InputState.Down));
        WC.Update();
    }

    /// <summary>
    /// Sends the text's characters to the focused control, without Enter and without a frame.
    /// </summary>
    public static void Characters(string text)
    {
        foreach (char c in text)
            WC.UIManager.SendInputEvent(InputEvent.CharacterInput(c.ToString(), SDL_Keymod.None));
    }

    /// <summary>
    /// Queues a key event in SDL's event queue, as the window hands it to the main loop, and runs a
    /// program frame.
    /// </summary>
    public static void Key(SDL_EventType type, SDL_Keycode key, SDL_Keymod mod = SDL_Keymod.None)
    {
        SDL_Event e = default;
        ref SDL_KeyboardEvent keyboard = ref Unsafe.As<SDL_Event, SDL_KeyboardEvent>(ref e);
        keyboard.type = type;
        keyboard.keysym.sym = key;
        keyboard.keysym.mod = mod;
        Sdl2Native.SDL_PushEvent(ref e);
        WC.Update();
    }

    /// <summary>
    /// A key pressed and released through SDL's event queue.
    /// </summary>
    public static void Press(SDL_Keycode key)
    {
        Key(SDL_EventType.KeyDown, key);
        Key(SDL_EventType.KeyUp, key);
    }

    /// <summary>
    /// Double-clicks a text box by pointer (which focuses it and selects its text), then types the
    /// text over the selection and presses Enter.
    /// </summary>
    public static void Retype(Control box, string text)
    {
        Tap(box);
        Tap(box);
        Type(text);
    }

    /// <summary>
    /// A left press and release by pointer at the control's centre, through the program's input
    /// (every canvas, the UI editor's over the main one), and a program frame.
    /// </summary>
    public static void Tap(Control control)
    {
        Vector2 at = control.GlobalBounds.Center;
        WC.UIManager.SendInputEvent(InputEvent.MousePress(at, MouseButton.Left, SDL_Keymod.None));
        WC.UIManager.SendInputEvent(InputEvent.MouseUp(at, MouseButton.Left, SDL_Keymod.None));
        WC.Update();
    }

    /// <summary>
    /// Drags a control to a point and drops it there.
    /// </summary>
    public static void Drag(Control control, Vector2 to)
    {
        Raise(control, nameof(Control.OnDragStart));
        Raise(control, nameof(Control.OnDragging), InputEvent.MouseMoved(to, to - control.GlobalBounds.Center));
        Raise(control, nameof(Control.OnDragEnd), InputEvent.MouseUp(to, MouseButton.Left, SDL_Keymod.None));
    }

    /// <summary>
    /// Answers the dialog on the canvas with its last button (Ok).
    /// </summary>
    public static void Confirm() => Click(Canvas.GetRoot(UILayer.Dialog)[0][1].Last());

    /// <summary>
    /// The user's answers to the file dialogs that follow, one line each (the dialogs' stand-in in
    /// stubs/Win32 reads a line of standard input; empty is Cancel): standard input becomes a pipe
    /// holding the lines, then its end, until disposed.
    /// </summary>
    public static IDisposable AnswerFileDialogs(params string[] lines)
    {
        int[] ends = new int[2];
        Assert.Equal(0, pipe(ends));
        int stdin = dup(0);
        Assert.Equal(0, dup2(ends[0], 0));
        close(ends[0]);
        byte[] text = Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + "\n")));
        Assert.Equal(text.Length, write(ends[1], text, text.Length));
        close(ends[1]);
        return new Restore(() =>
        {
            dup2(stdin, 0);
            close(stdin);
        });
    }

    [DllImport("libc")] private static extern int pipe(int[] ends);
    [DllImport("libc")] private static extern int dup(int fd);
    [DllImport("libc")] private static extern int dup2(int fd, int to);
    [DllImport("libc")] private static extern nint write(int fd, byte[] bytes, nint count);
    [DllImport("libc")] private static extern int close(int fd);

    private sealed class Restore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }
}
