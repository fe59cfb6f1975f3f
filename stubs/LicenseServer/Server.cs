// Stand-in for the licence server, a sign-in service that is not rebuilt. It listens on loopback,
// speaks the TCP client's framing (int32 length, int32 type, bool encrypted, payload) and answers
// every login request with a refusal (LoginFailure). It never grants a licence.
using System.Net;
using System.Net.Sockets;
using WorldCreator.Network.Client;
using WorldCreator.Network.Client.Types;

namespace LicenseServer;

public sealed class Server
{
    /// <summary>
    /// The port that UserLogin.ServerPort points at by default.
    /// </summary>
    public const int DefaultPort = 7000;

    private TcpListener listener;

    /// <summary>
    /// The port listened on; the system's choice when Start was given 0.
    /// </summary>
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Start(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Stop();

    private void Accept()
    {
        try
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException)
        {
            // Stop ends the listening.
        }
    }

    private static void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var header = new byte[sizeof(int) + sizeof(int) + sizeof(bool)];
            try
            {
                while (true)
                {
                    stream.ReadExactly(header);
                    var type = (TcpMessageType)BitConverter.ToInt32(header, sizeof(int));
                    stream.ReadExactly(new byte[BitConverter.ToInt32(header, 0)]);
                    if (type == TcpMessageType.Close)
                        return;
                    if (type == TcpMessageType.LoginRequest)
                        Send(stream, new TcpMessage(TcpMessageType.LoginFailure, "The licence server stand-in refuses every login."));
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
        }
    }

    private static void Send(Stream stream, TcpMessage message)
    {
        stream.Write(message.TextLength);
        stream.Write(message.Type);
        stream.Write(message.Encrypted);
        stream.Write(message.Text);
    }
}
