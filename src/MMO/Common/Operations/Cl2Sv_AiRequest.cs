using MMO.Common.Mathv;

namespace MMO.Common.Operations
{
    // What a bot that a client drives does: it attacks toward a point, or its bullet hit a point.
    public class Cl2Sv_AiRequest
    {
        public enum EAiReqType
        {
            ATTACK,
            HIT,
        }

        public class Request
        {
            // The bot (ATTACK) or its bullet (HIT).
            public int m_itemId;
            public EAiReqType m_reqType;
            public Vec3 m_from;
            public Vec3 m_to;
        }
    }
}
