namespace MMO.Common.NetData
{
    // The avatar's own result at the end of the battle (event PlayerGameResult).
    public class PlayerGameResult
    {
        public int m_place;
        public int m_kills;
        public int m_addGolds;
        public int m_addMoney;
        public int m_addXp;
    }
}
