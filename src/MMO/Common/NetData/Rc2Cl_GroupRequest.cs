namespace MMO.Common.NetData
{
    public class Rc2Cl_GroupRequest
    {
        public int m_accId;
        public string m_name;
    }

    // The command of a group state change (Rc2Cl_ChangeGroupState.m_state).
    public enum EGroupStateCommand : byte
    {
        Create,
        Delete,
        Change,
        GAME_CREATED,
    }
}
