/*
 * Declares a void handler type that receives a ConnectionConnectSuccessEventArgs argument.
 */
namespace WorldCreator.Network.Client.Events
{

    #region Delegates
    public delegate void ConnectionConnectSuccessDelegate(ConnectionConnectSuccessEventArgs args);
    #endregion
}
