using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace WorldCreator3.Settings;

/// <summary>
/// The licence that the licence server grants at login. License.json keeps the e-mail and
/// password for the login screen; a licence read from it is never active. Only the server's
/// grant in this session makes one active.
/// </summary>
public class License
{
    private bool granted;

    public string Email { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// Describes this machine; it is sent with the login request.
    /// </summary>
    public static string HardwareInformation { get; private set; }

    public bool IsActive() => granted;

    internal static License Granted(string email, string password) => new() { Email = email, Password = password, granted = true };

    /// <summary>
    /// The stored licence, or null when there is no file.
    /// </summary>
    public static License FromFile(string path)
    {
        if (!File.Exists(path))
            return null;
        return JsonConvert.DeserializeObject<License>(File.ReadAllText(path));
    }

    public static void GetHardwareInformation()
    {
        HardwareInformation = string.Join(";", System.Environment.MachineName, RuntimeInformation.OSDescription,
            RuntimeInformation.OSArchitecture, System.Environment.ProcessorCount);
    }
}
