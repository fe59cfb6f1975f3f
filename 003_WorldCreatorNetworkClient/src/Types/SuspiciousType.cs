namespace WorldCreator.Network.Client.Types
{
    /// <summary>
    /// A value that represents what kind of suspicious event it is.
    /// </summary>
    public enum SuspiciousType : int
    {
        /// <summary>
        /// The message is too big.
        /// </summary>
        MessageSizeTooLarge
    }
}
