/*
 * Event payload pairing a connection with an error text, not an exception object; both are
 * assigned only in the constructor.
 */
namespace WorldCreator.Network.Client.Events
{
    public struct ExceptionEventArgs
    {
        public TcpConnection Connection { readonly get; private set; }
        public readonly string Message { get; }

        public ExceptionEventArgs(TcpConnection connection, string message)
        {
            Connection = connection;
            Message = message;
        }
    }
}
