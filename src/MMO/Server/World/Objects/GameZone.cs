using System;
using MMO.Client.Unity.World.Objects;

namespace MMO.Server.World.Objects
{
    // The battle-royale zone of the level. The server shrinks its circle (centre and radius, on the ground's x and z)
    // over the round toward the target circle; the zone follows the server's object of its name.
    public class GameZone : SceneObjectFollower
    {
        public float radius;
        public float centerX;
        public float centerY;
        public float targetRadius;
        public float targetCenterX;
        public float targetCenterY;

        protected override string[] Properties
        {
            get { return new[] { "radius", "centerX", "centerY", "targetRadius", "targetCenterX", "targetCenterY" }; }
        }

        protected override void OnPropertyChanged(string strName, object value)
        {
            switch (strName)
            {
                case "radius": radius = Convert.ToSingle(value); break;
                case "centerX": centerX = Convert.ToSingle(value); break;
                case "centerY": centerY = Convert.ToSingle(value); break;
                case "targetRadius": targetRadius = Convert.ToSingle(value); break;
                case "targetCenterX": targetCenterX = Convert.ToSingle(value); break;
                case "targetCenterY": targetCenterY = Convert.ToSingle(value); break;
            }
        }
    }
}
