/*
 * Declares a void handler type that receives a ConnectionClosedEventArgs argument.
 */
namespace WorldCreator.Network.Client.Events
{

    #region Delegates
    public delegate void ConnectionClosedDelegate(ConnectionClosedEventArgs args);
    #endregion
}
