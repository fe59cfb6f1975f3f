using System.Numerics;
using System.Reflection;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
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
    /// Types into the focused control and presses Enter, through the canvas's input.
    /// </summary>
    public static void Type(string text)
    {
        foreach (char c in text)
            Canvas.SendInputEvent(InputEvent.CharacterInput(c.ToString(), SDL_Keymod.None));
        Canvas.SendInputEvent(InputEvent.KeyInput(SDL_Keycode.Return, SDL_Keymod.None, InputState.Down));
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

    private sealed class Restore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }
}
