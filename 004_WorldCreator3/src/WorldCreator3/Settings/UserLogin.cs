using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using WorldCreator.Network.Client;
using WorldCreator.Network.Client.Events;
using WorldCreator.Network.Client.Types;
using WorldCreator3.Properties;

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

    /// <summary>
    /// The licence server; by default this machine. The licence server stand-in listens on the same port.
    /// </summary>
    public string ServerAddress { get; set; } = IPAddress.Loopback.ToString();
    public int ServerPort { get; set; } = 7000;

    private bool IsValidEmail(string msg)
    {
        Regex emailValidRegex = new(@"^[a-zA-Z0-9äöüÄÖÜ/\+_\.-]+@[a-zA-Z0-9äöüÄÖÜ\+\.-]+\.[a-z]+$");
        return emailValidRegex.IsMatch(msg);
    }

    /// <summary>
    /// The server's answer decides. A grant makes the licence active and is stored for the next
    /// start; a refusal or error is passed on with the server's message.
    /// </summary>
    private void ServerConnectResponse(ConnectionMessageReceivedEventArgs args, Action<string,bool> callback)
    {
        var message = Encoding.UTF8.GetString(args.Message);
        switch (args.Type)
        {
            case TcpMessageType.LoginSuccess:
            case TcpMessageType.License:
                License = License.Granted(License.Email, License.Password);
                File.WriteAllText(LicenseFilePath, JsonConvert.SerializeObject(License));
                IsValid = true;
                callback(message, true);
                break;
            case TcpMessageType.LoginFailure:
            case TcpMessageType.ServerError:
                IsValid = false;
                callback(message, false);
                break;
        }
    }

    /// <summary>
    /// Asks the licence server. The callback runs once, on the connection's thread, except for an
    /// e-mail or password refused before connecting, which is answered at once.
    /// </summary>
    public void Login(string email, string password, Action<string, bool> callback)
    {
        if (string.IsNullOrEmpty(email) || !IsValidEmail(email) || string.IsNullOrEmpty(password))
        {
            IsValid = false;
            callback(string.IsNullOrEmpty(email) ? Strings.Login_EnterMailAddress
                : !IsValidEmail(email) ? Strings.Login_EnterValidMailAddress
                : Strings.Login_EnterPassword, false);
            return;
        }

        UserEmail = email;
        License = new License { Email = email, Password = password };

        int answered = 0;
        void Answer(string message, bool success)
        {
            if (Interlocked.Exchange(ref answered, 1) == 0)
                callback(message, success);
        }
        void ConnectionError(string message)
        {
            if (Volatile.Read(ref answered) != 0)
                return;
            IsValid = false;
            Answer(message, false);
        }

        var connection = new TcpConnection();
        connection.OnConnectFailed += () => ConnectionError(Strings.Login_CouldNotConnect);
        connection.OnMessageReceived += args =>
        {
            ServerConnectResponse(args, Answer);
            if (answered == 1)
                args.Connection.Close();
        };
        connection.OnClosed += args => ConnectionError(Strings.Login_ConnectionFailed);
        connection.Send(new TcpMessage(TcpMessageType.LoginRequest,
            JsonConvert.SerializeObject(new { Email = email, Password = password, Hardware = License.HardwareInformation })));
        Task.Run(() => connection.Connect(ServerAddress, ServerPort));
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
