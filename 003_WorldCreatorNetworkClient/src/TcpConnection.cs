using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WorldCreator.Network.Client.Events;
using WorldCreator.Network.Client.Security;
using WorldCreator.Network.Client.Types;

namespace WorldCreator.Network.Client
{
    /// <summary>
    /// Represents a TCP Connection which can listen to data from a host, but also send message responses back.
    /// </summary>
    public sealed partial class TcpConnection
    {
        #region Variables
        /// <summary>
        /// The identifier of the connection.
        /// </summary>
        private int _connectionId;

        /// <summary>
        /// The connecting TcpClient object. Used to close the stream if it is open.
        /// </summary>
        private TcpClient _tcpClient;

        /// <summary>
        /// The network stream which is listened for any messages from the host.
        /// </summary>
        private NetworkStream _networkStream;

        /// <summary>
        /// Bool indicating whether or not the client could connect to the host.
        /// </summary>
        private bool _connectionEstablished;

        /// <summary>
        /// Bool indicating whether or not the client has been disconnected.
        /// </summary>
        private bool _disconnected;

        /// <summary>
        /// Bool indicating whether or not the client is trusted - used to send a batch of packages before disconnecting.
        /// </summary>
        private bool _trusted;

        /// <summary>
        /// Amount of times the host has connected with this client.
        /// </summary>
        private int _timesConnected;

        /// <summary>
        /// The current TcpConnection poll polling tick.
        /// </summary>
        private int _currentPollPollingTick;

        /// <summary>
        /// The last polled ip address that connected.
        /// </summary>
        private string _lastPollIp;

        /// <summary>
        /// The disconnected at ticks
        /// </summary>
        private long _disconnectedAtTicks;

        /// <summary>
        /// The connected at ticks

        /// </summary>
        private long _connectedAtTicks;
        #endregion

        #region Fields
        /// <summary>
        /// All messages that are to be send back. Responses queue.

        /// </summary>
        private readonly ConcurrentQueue<TcpMessage> _messagesToBeSend;

        /// <summary>
        /// The ip address of the host.
        /// </summary>
        private IPAddress _ipAddress;

        /// <summary>
        /// The port of the host.
        /// </summary>
        private int _port;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the thread sleep.
        /// </summary>
        /// <value>
        /// The time in ms the thread gets delayed if it is waiting for data.
        /// </value>
        public int ThreadSleep { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="TcpConnection"/> is active and not closed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        public bool IsProcessing { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is disconnected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disconnected; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisconnected { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TcpConnection"/> is trusted.
        /// The host will always be trusted, after it either disconnects or suspicious data is found, untrust it.
        /// Untrusting it, will send all queued packages before closing the connection.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is trusted; otherwise, <c>false</c>.
        /// </value>
        public bool IsTrusted { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>
        /// The timeout in ms.
        /// </value>
        public int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the size of the maximum message.
        /// </summary>
        /// <value>
        /// The size of the maximum message. NOTE: if you send unsafe data such as jpg, increase this number!
        /// </value>
        public int MaxMessageSize { get; set; }

        /// <summary>
        /// Gets the ip.
        /// </summary>
        /// <value>
        /// The ip.
        /// </value>
        public string Ip { get; private set; }
        
        /// <summary>
        /// Gets the total data received in bytes.
        /// </summary>
        /// <value>
        /// The total data received.
        /// </value>
        public long TotalDataReceived { get; private set; }

        /// <summary>
        /// Gets the total data sent in bytes.
        /// </summary>
        /// <value>
        /// The total data sent.
        /// </value>
        public long TotalDataSent { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Event that is triggered when a message gets received.
        /// </summary>
        public event ConnectionMessageReceivedDelegate OnMessageReceived;

        /// <summary>
        /// Event that is triggered when a timeout occurs.
        /// </summary>
        public event ConnectionTimeOutDelegate OnTimeOut;

        /// <summary>
        /// Event that is triggered when a data looks suspicious.
        /// </summary>
        public event ConnectionSuspiciousDelegate Suspicious;

        /// <summary>
        /// Event that is triggered when a network exception occurs.
        /// </summary>
        public event ExceptionDelegate OnNetworkException;

        /// <summary>
        /// Event that is triggered when the connection object is processing (polling-ticks loop).
        /// </summary>
        public event ConnectionProcessDelegate OnProcess;

        /// <summary>
        /// Event that is triggered when the connection is closed.
        /// </summary>
        public event ConnectionClosedDelegate OnClosed;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TcpConnection"/> class.
        /// </summary>
        public TcpConnection()
        {
            _messagesToBeSend = new ConcurrentQueue<TcpMessage>();

            Timeout = 30000; //30sec
            MaxMessageSize = 10240; //10kb   
            ThreadSleep = 100;
            IsProcessing = false;
            IsDisconnected = true;
            IsTrusted = true;
            TotalDataReceived = 0;
            TotalDataSent = 0;
        }

        #endregion
        #region Events
        /// <summary>
        /// Event that is triggered when a new connection has been established.
        /// </summary>
        public event ConnectionConnectDelegate OnConnect;

        /// <summary>
        /// Event that is triggers when a connection has been established.
        /// </summary>
        public event ConnectionConnectSuccessDelegate OnConnectSuccess;

        /// <summary>
        /// Event that is triggered when establishing a connection fails.

        /// </summary>
        public event ConnectionConnectFailedDelegate OnConnectFailed;
        #endregion
        #region Controls
        /// <summary>
        /// Connects to the host at the specified ip and port, raises OnConnect and OnConnectSuccess
        /// (or OnConnectFailed when nothing answers) and starts processing the connection in the background.
        /// </summary>
        /// <param name="ip">The ip.</param>
        /// <param name="port">The port.</param>
        public void Connect(string ip, int port)
        {
            Ip = ip;
            _port = port;
            _tcpClient = new TcpClient();
            try
            {
                _ipAddress = IPAddress.Parse(ip);
                _tcpClient.Connect(_ipAddress, _port);
                _networkStream = _tcpClient.GetStream();
            }
            catch (Exception)
            {
                _tcpClient.Dispose();
                OnConnectFailed?.Invoke();
                return;
            }

            _connectionEstablished = true;
            _timesConnected++;
            _connectedAtTicks = DateTime.Now.Ticks;
            IsDisconnected = false;
            IsProcessing = true;
            OnConnect?.Invoke();
            OnConnectSuccess?.Invoke(new ConnectionConnectSuccessEventArgs(this));
            new Thread(ProcessConnection) { IsBackground = true }.Start();
        }
        #endregion
    }
}
