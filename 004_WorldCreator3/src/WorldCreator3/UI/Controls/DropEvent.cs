/*
 * Carries a dropped file's path and lets a handler mark it used.
 */
namespace WorldCreator3.UI.Controls
{
    public class DropEvent
    {
        public readonly string File;
        public bool Used { get; private set; }

        public void Use() => Used = true;

        public DropEvent(string file)
        {
            File = file;
        }
    }
}
