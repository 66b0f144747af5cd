namespace MMO.Common.NetData
{
    // A player's place in the xp ranking.
    public class TopPlayerInfo
    {
        public int pos;
        public string name;
        public int xp;
    }
}
