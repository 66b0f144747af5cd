namespace MMO.Common.NetData
{
    // The payloads of the battle server's game rules events (see EGameEventCode).

    public class Sv2Cl_GameRulesEvent
    {
        public int m_eventId;
        public PropertyValue[] m_params;
    }

    public class Sv2Cl_PlayerDamage
    {
        // Who hit the avatar, -1 if unknown.
        public int m_casterId;
        // The part hit: an EChunks value.
        public int m_chunk;
    }

    public class Sv2Cl_Kill
    {
        public string m_killer;
        public string m_target;
    }

    public class Sv2Cl_GameEndResult
    {
        public int m_winTeam;
        public PlayerScore[] m_players;
    }

    public class PlayerScore
    {
        public string m_name;
        public int m_kills;
        public int m_deads;
        public int m_golds;
        public int m_xp;
    }
}
