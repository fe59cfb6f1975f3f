/*
 * Declares a void handler type receiving a ConnectionMessageReceivedEventArgs argument.
 */
namespace WorldCreator.Network.Client.Events
{

    #region Delegates
    public delegate void ConnectionMessageReceivedDelegate(ConnectionMessageReceivedEventArgs args);
    #endregion
}
