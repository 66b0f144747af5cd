/*
 * A kind of account sync; its single value is 0 when sent.
 */
namespace MMO.Common.Operations
{
    public enum EAccSynchType
    {
        AccSynchType_ChangeAccount,
    }
}
