/*
 * One friend entry: its id, its name and whether it is online.
 */
namespace MMO.Client.Unity.Reseption
{
    public class FriendInfo
    {
        public int id;
        public string name;
        public bool online;
    }
}
