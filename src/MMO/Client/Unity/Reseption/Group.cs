using MMO.Common.NetData;
using MMO.Common.Operations;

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
        public string connectionString;
        public int ping;
    }

    // The upgrade being built: Level is negative while the level is under construction.
    public class ActiveUpgradeInfo
    {
        public EUpgradeType UpgradeType;
        public int VehicleId;
        public int ItemId;
        public int Level;
        public float ResponceTime;
        public int TimeDiff;
    }
}
