namespace MMO.Common.NetData
{
    // A gift of golds: the account's golds total with the gift, which the gift box opens into.
    public class Rc2Cl_Gift
    {
        public int m_golds;
    }
}
