namespace MMO.Common.World.Rules
{
    // The rules' item property names.
    public static class CTF
    {
        public const string Property_ItemKills = ItemPropertiesName.Kills;
        public const string Property_ItemDeads = ItemPropertiesName.Deads;
        public const string Property_ItemTeam = ItemPropertiesName.Team;
    }

    // The rules events that the battle server sends (Game.OnGameRulesEvent). Rules.Deathmatch takes 2 as the start of the
    // game (the drop, with "startpos" and "targetpos"); BattleUi takes the timer ("timer"), the result and the alive count ("alive").
    public enum GameRulesEvent
    {
        GRE_SYNK_TIME = 0,
        GRE_RESULT = 1,
        GRE_START_GAME = 2,
        GRE_SYNK_ALIVE_PLAYERS = 3,
    }
}
