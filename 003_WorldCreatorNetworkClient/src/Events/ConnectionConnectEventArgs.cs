/*
 * Declares a void handler type that takes no arguments at all.
 */
namespace WorldCreator.Network.Client.Events
{
    #region Delegates
    public delegate void ConnectionConnectDelegate();
    #endregion
}
