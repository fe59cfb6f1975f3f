/*
 * Event payload pairing a connection with the kind of suspicious behaviour flagged; both values
 * are set once in the constructor.
 */
using System;

namespace WorldCreator.Network.Client.Events
{
    using Types;
    public struct ConnectionSuspiciousEventArgs
    {
        public TcpConnection Connection { readonly get; private set; }
        public SuspiciousType Type { readonly get; private set; }

        public ConnectionSuspiciousEventArgs(TcpConnection connection, SuspiciousType type)
        {
            Connection = connection;
            Type = type;
        }
    }
}
