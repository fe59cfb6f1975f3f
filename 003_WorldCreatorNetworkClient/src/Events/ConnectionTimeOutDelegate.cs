/*
 * Declares a void handler type that receives a ConnectionTimeOutEventArgs argument.
 */
namespace WorldCreator.Network.Client.Events
{
    #region Delegates
    public delegate void ConnectionTimeOutDelegate(ConnectionTimeOutEventArgs args);
    #endregion
}
