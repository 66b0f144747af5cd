namespace MMO.Common.Operations
{
    public enum EGroupAction
    {
        READY_NO,
        READY_YES,
        START_GAME,
        Leave,
    }

    // The command of a group state change (Rc2Cl_ChangeGroupState.m_state).
    public enum EGroupStateCommand : byte
    {
        Create,
        Delete,
        Change,
        GAME_CREATED,
    }

    public enum EGroupState : byte
    {
        GAME_CREATED = EGroupStateCommand.GAME_CREATED,
    }
}
