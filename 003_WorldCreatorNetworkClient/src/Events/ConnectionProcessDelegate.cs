/*
 * Declares a void handler type that receives a ConnectionProcessEventArgs argument.
 */
namespace WorldCreator.Network.Client.Events
{
    #region Delegates
    public delegate void ConnectionProcessDelegate(ConnectionProcessEventArgs args);
    #endregion
}
