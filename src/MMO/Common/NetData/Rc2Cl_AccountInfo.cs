namespace MMO.Common.NetData
{
    // The account as the reception server keeps it, sent after login and after each change.
    public class Rc2Cl_AccountInfo
    {
        public string m_name;
        public int m_money;
        public int m_golds;
        public int m_xp;
        // The account's age in seconds.
        public int m_createSecondsTime;
        public int m_vipEndSecondsTime;
        public StaticData.item[] m_items;
    }
}
