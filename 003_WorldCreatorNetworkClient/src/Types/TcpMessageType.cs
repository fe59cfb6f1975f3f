/*
 * Names int-backed TCP message codes with explicit values, Close being zero.
 */
namespace WorldCreator.Network.Client.Types
{
    public enum TcpMessageType : int
    {
        Close = 0,
        LoginFailure = 1114112,
        LoginRequest = 1114129,
        LoginSuccess = 1114146,
        ServerError = 285212672,
        License = 571548177,
    }
}
