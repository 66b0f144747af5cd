/*
 * Copies one player's battle score from a PlayerScore into read-only properties when it is built.
 * Later changes to the score object's fields do not reach it.
 */
using MMO.Common.NetData;

namespace MMO.Client.Unity.World.Rules
{
    // One player's line of the battle result.
    public class PlayerInfo
    {
        public PlayerInfo(PlayerScore score)
        {
            Name = score.m_name;
            Kills = score.m_kills;
            Deads = score.m_deads;
            Golds = score.m_golds;
            Xp = score.m_xp;
        }

        public string Name { get; private set; }
        public int Kills { get; private set; }
        public int Deads { get; private set; }
        public int Golds { get; private set; }
        public int Xp { get; private set; }
    }
}
