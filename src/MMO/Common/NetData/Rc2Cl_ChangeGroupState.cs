/*
 * The group change event: m_state holds an EGroupStateCommand byte, and m_members lists the
 * group's members.
 */
namespace MMO.Common.NetData
{
    public class Rc2Cl_ChangeGroupState
    {
        public byte m_state;
        public GroupMemberInfo[] m_members;
    }

    public class GroupMemberInfo
    {
        public int accountId;
        public string name;
        public bool ready;
    }
}
