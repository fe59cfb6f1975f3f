/*
 * Watches the directory of one file. When that file changes or is renamed into place, it rereads
 * the text and raises OnTextChanged through WorldCreator.DeferAction. Text stays empty until the
 * first such event or a Refresh call. Each read is retried up to ten times, 100 ms apart, whenever
 * reading throws.
 */
namespace WorldCreator3.Util;

public class TextWatcherFile : ITextWatcher, IDisposable
{
    private readonly FileSystemWatcher watcher;
    private readonly string path;
    private readonly string fileName;
    public           string Text { get; private set; }
    public event Action<string> OnTextChanged;

    public TextWatcherFile(string path)
    {
        Text = "";

        // The watcher covers the whole directory, so both handlers filter events by file name.
        watcher = new FileSystemWatcher(Path.GetDirectoryName(path));

        watcher.EnableRaisingEvents =  true;
        watcher.Changed             += FileWatcherOnChanged;
        watcher.Renamed += RenameWatcherOnChanged;

        this.path = path;
        fileName   = Path.GetFileName(path);
    }

    private void RenameWatcherOnChanged(object sender, RenamedEventArgs e)
    {
        // For a rename, e.Name is the new name. The case-insensitive check catches a temporary
        // file being renamed to the watched name.
        if (!e.Name.Equals(fileName, StringComparison.InvariantCultureIgnoreCase))
            return;

        // The post-decrement test passes for the values 10 down to 1, which gives exactly ten
        // attempts.
        var tryCount = 10;
        while (tryCount-- > 0)
        {
            try
            {
                Text = File.ReadAllText(path);
                // The notification is handed to WorldCreator.DeferAction rather than raised on the
                // watcher's thread. The closure reads Text when it runs, so it can see a newer
                // value.
                WorldCreator.DeferAction(() =>
                {
                    OnTextChanged?.Invoke(Text);
                });
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                continue;
            }

            break;
        }
    }

    public void Dispose() => watcher.Dispose();

    /// <summary>
    /// Include paths are resolved relative to the watched directory.
    /// </summary>
    public string ReadIncludeFile(string path) => File.ReadAllText(watcher.Path + "/" + path);

    public void Refresh()
    {
        if (!File.Exists(path))
            return;

        Text = File.ReadAllText(path);
        // Unlike the watcher handlers, this raises the event synchronously on the caller's thread.
        // If the file is missing, Text stays unchanged and no event is raised.
        OnTextChanged?.Invoke(Text);
    }

    private void FileWatcherOnChanged(object sender, FileSystemEventArgs e)
    {
        if (!e.Name.Equals(fileName, StringComparison.InvariantCultureIgnoreCase))
            return;

        // Deletions and any other change types return without reading the file.
        switch (e.ChangeType)
        {
            case WatcherChangeTypes.Changed:
            case WatcherChangeTypes.Created:
            case WatcherChangeTypes.Renamed:
                break;
            default: return;
        }

        var tryCount = 10;
        while (tryCount-- > 0)
        {
            try
            {
                Text = File.ReadAllText(path);
                WorldCreator.DeferAction(() =>
                {
                    OnTextChanged?.Invoke(Text);
                });
            }
            catch (Exception)
            {
                Thread.Sleep(100);
                continue;
            }

            break;
        }
    }
}
