namespace MMO.Common
{
    // The operation codes that the client and the servers share.
    public enum EOperationCode : byte
    {
        Login = 1,
    }
}
