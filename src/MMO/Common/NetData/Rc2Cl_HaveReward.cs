namespace MMO.Common.NetData
{
    // A reward to claim with its token: type 0 for a battle, type 1 for the bonus after a rewarded video.
    public class Rc2Cl_HaveReward
    {
        public int m_type;
        public string m_token;
        public int m_money;
        public int m_gold;
        public int m_xp;
    }
}
