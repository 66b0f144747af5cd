using MMO.Common.Operations;

namespace MMO.Common.NetData
{
    // Chat lines for the receiver, with the receiver's chat state: the ban, and the clan whose channel it may open.
    public class Rc2Cl_ChatMessage
    {
        public SChatMessage[] m_messages;
        public int m_chatBannedMinutes;
        public int m_clanId;
    }
}
