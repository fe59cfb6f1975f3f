using System;
using System.Text;
using WorldCreator.Network.Client.Types;

namespace WorldCreator.Network.Client
{
    /// <summary>
    /// Represents a tcp message, used for sending data. TcpMessage receives text, which is converted to bytes. There are helper methods for the most common types.
    /// </summary>
    public sealed class TcpMessage
    {
        /// <summary>
        /// Gets or sets the text length in byte array format.
        /// </summary>
        /// <value>
        /// The text length.
        /// </value>
        public byte[] TextLength { get; private set; }

        /// <summary>
        /// Gets or sets the TcpMessageType in byte array format.
        /// </summary>
        /// <value>
        /// The text type.
        /// </value>
        public byte[] Type { get; private set; }

        /// <summary>
        /// Gets or sets the text in byte array format.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public byte[] Text { get; private set; }

        /// <summary>
        /// Gets or sets the encryption flag in byte array format.
        /// </summary>
        /// <value>
        /// The encryption flag.
        /// </value>
        public byte[] Encrypted { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpMessage"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="text">The text.</param>
        /// <param name="encrypt">if set to <c>true</c> [encrypt].</param>
        public TcpMessage(TcpMessageType type, string text, bool encrypt = false)
        {
            // The length is the UTF-8 byte count, not the character count; "é" is 1 char but 2
            // bytes. A null text throws here.
            TextLength = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(text));
            // The enum goes out as a 4-byte int and is read back with BitConverter.ToInt32.
            Type = BitConverter.GetBytes((int)type);
            // A single byte, 1 for true and 0 for false, which SendMessage reads back with
            // BitConverter.ToBoolean.
            Encrypted = BitConverter.GetBytes(encrypt);
            Text = Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpMessage"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="data">The data.</param>
        /// <param name="encrypt">if set to <c>true</c> [encrypt].</param>
        public TcpMessage(TcpMessageType type, byte[] data, bool encrypt = false)
        {
            // A null array throws here. The array is not copied, so changing its contents before
            // sending changes what is sent.
            TextLength = BitConverter.GetBytes(data.Length);
            Type = BitConverter.GetBytes((int)type);
            Encrypted = BitConverter.GetBytes(encrypt);
            Text = data;
        }
    }
}
