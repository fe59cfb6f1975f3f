/*
 * Event payload identifying which connection timed out; it is set only through the constructor.
 */
namespace WorldCreator.Network.Client.Events
{
    public struct ConnectionTimeOutEventArgs
    {
        public TcpConnection Connection { readonly get; private set; }

        public ConnectionTimeOutEventArgs(TcpConnection connection)
        {
            Connection = connection;
        }
    }
}
