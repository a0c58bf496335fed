namespace TE
{
    /// <summary>
    /// The steps of a client's connection handshake, written after MessageIDs.ConnectionInit: the
    /// encryption keys are exchanged, then checked, then the user information is sent.
    /// </summary>
    public static class ConnectionInitStep
    {
        public const byte EncryptionKeys = 0;
        public const byte EncryptionOK = 1;
        public const byte UserInfo = 2;
    }
}
