using MMO.Common.NetData;

namespace MMO.Client.Unity.Reseption
{
    // The player's group; the leader is Members[0], free slots are null.
    public class Group
    {
        public GroupMemberInfo[] Members;
    }

    public class GameServerInfo
    {
        public string name;
        public int ping;
    }
}
