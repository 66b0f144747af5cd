namespace MMO.Common.Operations
{
    // An open custom game (room) as the custom-game list shows it; a private room asks for its password.
    public class SGameRoomInfo
    {
        public string m_guid;
        public string m_name;
        public string m_map;
        public string m_region;
        public bool m_isPrivate;
        public int m_player;
        public int m_maxPlayer;
    }
}
