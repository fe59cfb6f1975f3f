/*
 * Declares a void handler type that receives a ConnectionSuspiciousEventArgs argument.
 */
namespace WorldCreator.Network.Client.Events
{
    #region Delegates
    public delegate void ConnectionSuspiciousDelegate(ConnectionSuspiciousEventArgs args);
    #endregion
}
