/*
 * Result codes of operations: Success and its aliases are all 0, Error is 1, and a timeout is 2.
 */
namespace MMO.Common
{
    public enum EOpRet : short
    {
        Success = 0,
        ESuccess = Success,
        Ok = Success,
        OK = Success,
        cEOpRet_Success = Success,
        Error = 1,
        EOpTimedOutException = 2,
    }
}
