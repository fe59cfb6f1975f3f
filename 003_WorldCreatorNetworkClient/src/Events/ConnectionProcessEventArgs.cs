/*
 * Event payload carrying one connection; only the constructor sets it, so a default instance holds
 * null.
 */
namespace WorldCreator.Network.Client.Events
{
    public struct ConnectionProcessEventArgs
    {
        public TcpConnection Connection { readonly get; private set; }

        public ConnectionProcessEventArgs(TcpConnection connection)
        {
            Connection = connection;
        }
    }
}
