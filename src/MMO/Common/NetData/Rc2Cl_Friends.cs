namespace MMO.Common.NetData
{
    // A friend added (m_friend), removed (!m_friend), or gone online or offline.
    public class Rc2Cl_ChangeFriendState
    {
        public int m_friendId;
        public string m_name;
        public bool m_friend;
        public bool m_online;
    }

    public class Rc2Cl_AddFriendRequest
    {
        public int m_senderAccId;
        public string m_senderName;
    }
}
