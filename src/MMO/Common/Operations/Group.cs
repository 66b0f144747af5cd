/*
 * Group actions, and a group state tied to EGroupStateCommand.GAME_CREATED.
 */
namespace MMO.Common.Operations
{
    public enum EGroupAction
    {
        READY_NO,
        READY_YES,
        START_GAME,
        Leave,
    }

    public enum EGroupState : byte
    {
        GAME_CREATED = MMO.Common.NetData.EGroupStateCommand.GAME_CREATED,
    }
}
