using System;
using MMO.Client.Unity.World.Objects;

namespace MMO.Server.World.Objects
{
    // A point of the domination mode in the level. The server captures it (the team standing in it fills the capture
    // progress, and owns the point when it is full); the point follows the server's object of its name.
    public class DominationPoint : SceneObjectFollower
    {
        // The point's name as the players read it.
        public string m_name;

        public Action<float> onChangeCaptureProgress;
        public Action<int> onChangeTeam;

        // The owning team, 0 for none; the team capturing it and how far, 0 to 1.
        public int teamId { get; private set; }
        public int captureTeam { get; private set; }
        public float captureProgress { get; private set; }

        protected override string[] Properties
        {
            get { return new[] { "team", "capture_team", "capture_progress" }; }
        }

        protected override void OnPropertyChanged(string strName, object value)
        {
            switch (strName)
            {
                case "team":
                    teamId = Convert.ToInt32(value);
                    if (onChangeTeam != null) onChangeTeam(teamId);
                    break;
                case "capture_team":
                    captureTeam = Convert.ToInt32(value);
                    break;
                case "capture_progress":
                    captureProgress = Convert.ToSingle(value);
                    if (onChangeCaptureProgress != null) onChangeCaptureProgress(captureProgress);
                    break;
            }
        }
    }
}
