namespace MMO.Common
{
    // The names of the item properties that both sides read by name.
    public static class ItemPropertiesName
    {
        public const string Name = "name";
        public const string Team = "team";
        public const string Xp = "xp";
        public const string Kills = "kills";
        public const string Deads = "deads";

        // A bot that a client's AiControll drives.
        public const string Ai = "ai";
        // A bot that the server drives.
        public const string ServerAi = "serverAi";
        // An item that never moves.
        public const string StaticPos = "staticPos";
    }
}
