/*
 * The request to join a game: Rc passes the host and the level to OnRequestJoinGame.
 */
namespace MMO.Common.NetData
{
    public class Rc2Cl_RequestJoinGame
    {
        public string m_host;
        public string m_level;
    }
}
