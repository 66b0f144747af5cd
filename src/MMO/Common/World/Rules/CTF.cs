namespace MMO.Common.World.Rules
{
    // The rules' item property names.
    public static class CTF
    {
        public const string Property_ItemKills = ItemPropertiesName.Kills;
        public const string Property_ItemDeads = ItemPropertiesName.Deads;
        public const string Property_ItemTeam = ItemPropertiesName.Team;
    }

    // The rules events that the battle server sends (Game.OnGameRulesEvent).
    public enum GameRulesEvent
    {
        GRE_SYNK_TIME,
        GRE_RESULT,
        GRE_SYNK_ALIVE_PLAYERS,
    }
}
