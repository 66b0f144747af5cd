namespace MMO.Common.World.Rules
{
    // The domination mode's rules properties: each team's score, and the score that wins.
    public static class Domination
    {
        public const string ScoreTeam1 = "score_team1";
        public const string ScoreTeam2 = "score_team2";
        public const string MaxScore = "max_score";
    }
}
