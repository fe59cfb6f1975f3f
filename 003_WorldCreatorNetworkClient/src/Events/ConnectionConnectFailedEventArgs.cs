/*
 * Declares a parameterless void handler type for failed connection attempts.
 */
namespace WorldCreator.Network.Client.Events
{
    #region Delegates
    public delegate void ConnectionConnectFailedDelegate();
    #endregion
}
