namespace WorldCreator.Network.Client.Events
{
    /// <summary>
    /// Event Args for when a host has connected with a Tcp Connection.
    /// </summary>
    public struct ConnectionConnectSuccessEventArgs
    {
        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>
        /// The con.
        /// </value>
        public TcpConnection Connection { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionConnectSuccessEventArgs"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public ConnectionConnectSuccessEventArgs(TcpConnection connection)
        {
            // Because this is a struct, a default instance has a null Connection. Only this
            // constructor sets it; Connect passes the connection that just connected.
            Connection = connection;
        }
    }
}
