using System;
using System.Text.RegularExpressions;
using WorldCreator.Network.Client.Events;

namespace WorldCreator3.Settings;

public class UserLogin
{
    public bool HasActiveLicense => License?.IsActive() == true;

    public bool IsValid { get; private set; }

    public bool LoggedIn => HasActiveLicense && IsValid;

    public License License { get; private set; }

    public bool Active { get; private set; }

    private string LicenseFilePath => WorldCreator.User.GetVersionFilePath("License.json");
    public string UserEmail;

    private bool IsValidEmail(string msg)
    {
        Regex emailValidRegex = new(@"^[a-zA-Z0-9äöüÄÖÜ/\+_\.-]+@[a-zA-Z0-9äöüÄÖÜ\+\.-]+\.[a-z]+$");
        return emailValidRegex.IsMatch(msg);
    }

    private void ServerConnectResponse(ConnectionMessageReceivedEventArgs args, Action<string,bool> callback)
    {
        IsValid = true;
        callback("", true);
    }

    public void CheckLicense()
    {
        License = License.FromFile(LicenseFilePath);
    }

    public UserLogin()
    {
        IsValid = true;
    }
}
