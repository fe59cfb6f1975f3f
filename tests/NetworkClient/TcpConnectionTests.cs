using System.Net;
using System.Net.Sockets;
using System.Text;
using WorldCreator.Network.Client;
using WorldCreator.Network.Client.Types;
using Xunit;

namespace Tests.NetworkClient;

public class TcpConnectionTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static (TcpListener listener, int port) Listen()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return (listener, ((IPEndPoint)listener.LocalEndpoint).Port);
    }

    private static void WriteFrame(Stream stream, int length, TcpMessageType type, byte[] payload)
    {
        stream.Write(BitConverter.GetBytes(length));
        stream.Write(BitConverter.GetBytes((int)type));
        stream.Write(BitConverter.GetBytes(false));
        stream.Write(payload);
        stream.Flush();
    }

    private static (TcpMessageType type, string text) ReadFrame(Stream stream)
    {
        var header = new byte[9];
        stream.ReadExactly(header);
        var payload = new byte[BitConverter.ToInt32(header, 0)];
        stream.ReadExactly(payload);
        return ((TcpMessageType)BitConverter.ToInt32(header, 4), Encoding.UTF8.GetString(payload));
    }

    [Fact]
    public void ConnectsSendsReceivesAndCloses()
    {
        var (listener, port) = Listen();
        var connection = new TcpConnection { ThreadSleep = 5 };
        var connected = false;
        var received = new TaskCompletionSource<(TcpMessageType, string)>();
        var closed = new ManualResetEventSlim();
        connection.OnConnectSuccess += _ => connected = true;
        connection.OnMessageReceived += a => received.TrySetResult((a.Type, Encoding.UTF8.GetString(a.Message)));
        connection.OnClosed += _ => closed.Set();

        connection.Connect("127.0.0.1", port);
        using var peer = listener.AcceptTcpClient();
        var stream = peer.GetStream();
        Assert.True(connected);
        Assert.False(connection.IsDisconnected);

        WriteFrame(stream, 5, TcpMessageType.LoginFailure, Encoding.UTF8.GetBytes("hello"));
        Assert.True(received.Task.Wait(Wait));
        Assert.Equal((TcpMessageType.LoginFailure, "hello"), received.Task.Result);

        connection.Send(new TcpMessage(TcpMessageType.LoginRequest, "ä@b.de"));
        Assert.Equal((TcpMessageType.LoginRequest, "ä@b.de"), ReadFrame(stream));

        connection.Close();
        Assert.Equal(TcpMessageType.Close, ReadFrame(stream).type);
        Assert.True(closed.Wait(Wait));
        Assert.True(connection.IsDisconnected);
        listener.Stop();
    }

    [Fact]
    public void CloseWithAMessageQueuedWhileUntrustedClosesAtOnce()
    {
        var (listener, port) = Listen();
        var connection = new TcpConnection { ThreadSleep = 5 };
        var timedOut = false;
        var closed = new ManualResetEventSlim();
        connection.OnTimeOut += _ => timedOut = true;
        connection.OnClosed += _ => closed.Set();

        connection.Connect("127.0.0.1", port);
        using var peer = listener.AcceptTcpClient();
        connection.IsTrusted = false;
        connection.Send(new TcpMessage(TcpMessageType.LoginRequest, "a@b.de"));
        connection.Close();

        Assert.Equal(TcpMessageType.Close, ReadFrame(peer.GetStream()).type);
        Assert.True(closed.Wait(Wait));
        Assert.False(timedOut);
        listener.Stop();
    }

    [Fact]
    public void NothingListeningRaisesConnectFailed()
    {
        var (listener, port) = Listen();
        listener.Stop();
        var connection = new TcpConnection();
        var failed = false;
        var succeeded = false;
        connection.OnConnectFailed += () => failed = true;
        connection.OnConnectSuccess += _ => succeeded = true;

        connection.Connect("127.0.0.1", port);

        Assert.True(failed);
        Assert.False(succeeded);
        Assert.True(connection.IsDisconnected);
    }

    [Fact]
    public void OversizeLengthIsSuspiciousAndEndsTheConnection()
    {
        var (listener, port) = Listen();
        var connection = new TcpConnection { ThreadSleep = 5, MaxMessageSize = 16 };
        var suspicious = new TaskCompletionSource<SuspiciousType>();
        var closed = new ManualResetEventSlim();
        var received = false;
        connection.Suspicious += a => suspicious.TrySetResult(a.Type);
        connection.OnMessageReceived += _ => received = true;
        connection.OnClosed += _ => closed.Set();

        connection.Connect("127.0.0.1", port);
        using var peer = listener.AcceptTcpClient();
        WriteFrame(peer.GetStream(), 17, TcpMessageType.License, new byte[17]);

        Assert.True(suspicious.Task.Wait(Wait));
        Assert.Equal(SuspiciousType.MessageSizeTooLarge, suspicious.Task.Result);
        Assert.True(closed.Wait(Wait));
        Assert.False(received);
        listener.Stop();
    }

    [Fact]
    public void SilencePastTimeoutRaisesTimeOut()
    {
        var (listener, port) = Listen();
        var connection = new TcpConnection { ThreadSleep = 5, Timeout = 200 };
        var timedOut = new ManualResetEventSlim();
        var closed = new ManualResetEventSlim();
        connection.OnTimeOut += _ => timedOut.Set();
        connection.OnClosed += _ => closed.Set();

        connection.Connect("127.0.0.1", port);
        using var peer = listener.AcceptTcpClient();

        Assert.True(timedOut.Wait(Wait));
        Assert.True(closed.Wait(Wait));
        Assert.True(connection.IsDisconnected);
        listener.Stop();
    }
}
