/*
 * Declares a void handler type that receives an ExceptionEventArgs argument.
 */
namespace WorldCreator.Network.Client.Events
{

    #region Delegates
    public delegate void ExceptionDelegate(ExceptionEventArgs args);
    #endregion
}
