namespace WorldCreator.Network.Client.Events
{
    /// <summary>
    /// Event Args for when a Tcp Connection gets closed.
    /// </summary>
    public struct ConnectionClosedEventArgs
    {
        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>
        /// The con.
        /// </value>
        public TcpConnection Connection { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionClosedEventArgs"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public ConnectionClosedEventArgs(TcpConnection connection)
        {
            // Because this is a struct, a default instance has a null Connection. Only this
            // constructor sets it, and the setter is private.
            Connection = connection;
        }
    }
}
