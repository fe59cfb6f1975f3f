/*
 * Value-type event payload bundling the connection, the message type and the raw message bytes;
 * the private setters mean only the constructor assigns them.
 */
using System;
namespace WorldCreator.Network.Client.Events
{
    using Types;
    public struct ConnectionMessageReceivedEventArgs
    {
        public TcpConnection Connection { readonly get; private set; }
        public TcpMessageType Type { readonly get; private set; }
        /// <summary>
        /// Holds the caller's array reference rather than a copy.
        /// </summary>
        public byte[] Message { readonly get; private set; }

        public ConnectionMessageReceivedEventArgs(TcpConnection connection, TcpMessageType type, byte[] message)
        {
            Connection = connection;
            Type = type;
            Message = message;
        }
    }
}
