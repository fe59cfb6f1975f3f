using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using WorldCreator.Network.Client.Events;
using WorldCreator.Network.Client.Security;
using WorldCreator.Network.Client.Types;

namespace WorldCreator.Network.Client
{
    public sealed partial class TcpConnection
    {
        #region Private Methods
        private void ProcessConnection()
        {
            ProcessPolling();
            _disconnectedAtTicks = DateTime.Now.Ticks;
        }

        private void ProcessPolling()
        {
            try
            {
                //First we setup the variables needed for polling for data Async and to close the connection at a timeout.
                var sw = Stopwatch.StartNew();

                //When TcpConnection has been instructed to Disconnect, skip this loop. But only when there are no messages left that can be sent (sending needs trust).
                while (IsProcessing || (IsTrusted && _messagesToBeSend.Count != 0))
                {
                    //Set dataRead to false by default.
                    var dataRead = false;

                    //Trigger an Process event. This can be used if you YOURSELF, want the connection to disconnect.
                    OnProcess?.Invoke(new ConnectionProcessEventArgs(this));

                    //Polling data every 0.1 sec, no need to keep checking when a lot of messages are send.
                    Thread.Sleep(ThreadSleep);

                    //If any messages are queued to be send - send them.
                    if (_networkStream.CanWrite && IsTrusted && _messagesToBeSend.TryDequeue(out var message))
                        SendMessage(message);

                    //When data message is incoming (4bytes in packet length) and stream can be read. (also based on time).
                    if (_networkStream.DataAvailable && _networkStream.CanRead && IsTrusted)
                    {
                        //Create buffer to read data message size. (4bytes)
                        var intBuffer = new byte[sizeof(int)];

                        //Read first 4 bytes as message size.
                        _networkStream.ReadExactly(intBuffer, 0, intBuffer.Length);

                        //Convert first 4 bytes to an int, message size.
                        var dataBufferSize = BitConverter.ToInt32(intBuffer, 0);

                        //Track data.
                        TotalDataReceived += intBuffer.Length;

                        //If message is extremely large (when message size is invalid, stream sends a lot of bytes immediately)
                        if (dataBufferSize > MaxMessageSize || dataBufferSize < 0)
                        {
                            //Too large message, suspicious
                            IsProcessing = false;
                            Suspicious?.Invoke(new ConnectionSuspiciousEventArgs(
                                this, SuspiciousType.MessageSizeTooLarge));
                            break;
                        }

                        //Create a new buffer for the message type and overide the previous intBuffer variable.
                        intBuffer = new byte[sizeof(int)];

                        //Read size of the message type. (4bytes)
                        _networkStream.ReadExactly(intBuffer, 0, sizeof(int));
                        
                        //Convert first 4 bytes to an int, message type.
                        var dataType = BitConverter.ToInt32(intBuffer, 0);

                        //Track data.
                        TotalDataReceived += intBuffer.Length;

                        //Create new buffer for one byte (1byte = bool)
                        var byteBuffer = new byte[1];

                        //Read the encryption flag. (1byte)
                        _networkStream.ReadExactly(byteBuffer, 0, 1);

                        //Convert byte buffer to bool.
                        var encrypted = BitConverter.ToBoolean(byteBuffer, 0);

                        //Track data.
                        TotalDataReceived += byteBuffer.Length;
                        
                        //Create new buffer with the size of the message size (data buffer size).
                        var buffer = new byte[dataBufferSize];

                        //Read first data buffer size in bytes.
                        _networkStream.ReadExactly(buffer, 0, dataBufferSize);

                        //Buffer
                        var tmpResult = buffer;

                        //When encrypted, we decrypt the result
                        if (encrypted)
                            tmpResult = RsaServerDecrypt.Decrypt(buffer, 4096);

                        //Track data
                        TotalDataReceived += dataBufferSize;

                        //When message is received trigger packages received event with result buffer.
                        OnMessageReceived?.Invoke(new ConnectionMessageReceivedEventArgs(this, (TcpMessageType)dataType, tmpResult));

                        //Data has been read, dataRead to true.
                        dataRead = true;
                    }

                    //When a message has been received, restart the stopwatch so that it doesn't timeout. 
                    if (dataRead)
                        sw.Restart();

                    //If the stopwatch gets above the Timeout variable, close the stream, fire the disconnected event and notify the developer that a timeout has occored.
                    if (sw.ElapsedMilliseconds > Timeout)
                    {
                        IsProcessing = false;
                        OnTimeOut?.Invoke(new ConnectionTimeOutEventArgs(this));
                        break;
                    }
                }

                //Notify the host that the connection is closing.
                SendMessage(
                    new TcpMessage(TcpMessageType.Close, false.ToString(), false));

                //Sets the disconnected state to disconnected.
                IsDisconnected = true;
                return;
            }
            catch (Exception e)
            {
                //Setup disconnected states.
                IsProcessing = false;
                IsDisconnected = true;

                //Network exception trigger, probably shouldn't really occur.
                OnNetworkException?.Invoke(new ExceptionEventArgs(this, e.Message));
                return;
            }
            finally
            {
                //No matter what happens, this will always happen. It will dispose anything left.
                {
                    if (_networkStream != null)
                    {
                        _networkStream.Close();
                        _networkStream.Dispose();
                    }

                    _tcpClient.Close();
                    _tcpClient.Dispose();
                    IsDisconnected = true;
                    OnClosed?.Invoke(new ConnectionClosedEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private void SendMessage(TcpMessage msg)
        {
            if (BitConverter.ToBoolean(msg.Encrypted,0))
            {
                //Write the length of the message to the stream.
                var encryptedText = RsaClientEncrypt.Encrypt(msg.Text, 4096);
                var textSize = BitConverter.GetBytes(encryptedText.Length);
                _networkStream.Write(textSize, 0, textSize.Length);
                TotalDataSent += textSize.Length;

                _networkStream.Write(msg.Type, 0, msg.Type.Length);
                TotalDataSent += msg.Type.Length;

                _networkStream.Write(msg.Encrypted, 0, msg.Encrypted.Length);
                TotalDataSent += msg.Encrypted.Length;

                //Write the text to the stream.
                _networkStream.Write(encryptedText, 0, encryptedText.Length);
                TotalDataSent += encryptedText.Length;
            }
            else
            {
                //Write the length of the message to the stream.
                _networkStream.Write(msg.TextLength, 0, msg.TextLength.Length);
                TotalDataSent += msg.TextLength.Length;

                _networkStream.Write(msg.Type, 0, msg.Type.Length);
                TotalDataSent += msg.Type.Length;

                _networkStream.Write(msg.Encrypted, 0, msg.Encrypted.Length);
                TotalDataSent += msg.Encrypted.Length;

                //Write the text to the stream.
                _networkStream.Write(msg.Text, 0, msg.Text.Length);
                TotalDataSent += msg.Text.Length;
            }

            //Flush the stream.
            _networkStream.Flush();
        }

        /// <summary>
        /// Sends the response.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Send(TcpMessage message)
        {
            //Queue the response.
            _messagesToBeSend.Enqueue(message);
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Close()
            => IsProcessing = false;

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
            => Ip;
        #endregion
    }
}
