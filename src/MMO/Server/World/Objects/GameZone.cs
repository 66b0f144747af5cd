using System;
using UnityEngine;
using MMO.Client.Unity;
using MMO.Client.Unity.World.Objects;

namespace MMO.Server.World.Objects
{
    // The battle-royale zone of the level. The server shrinks its circle (centre and radius, on the ground's x and z)
    // over the round toward the target circle; the zone follows the server's object of its name.
    public class GameZone : MonoBehaviour
    {
        public float radius;
        public float centerX;
        public float centerY;
        public float targetRadius;
        public float targetCenterX;
        public float targetCenterY;

        SceneObjectWrapper m_object;

        void Start()
        {
            m_object = NetGame.Instance.Scene.Find(name);
            m_object.PropertyChanged += OnPropertyChanged;
            foreach (string strName in new[] { "radius", "centerX", "centerY", "targetRadius", "targetCenterX", "targetCenterY" })
            {
                OnPropertyChanged(strName, m_object.GetProperty(strName));
            }
        }

        void OnDestroy()
        {
            if (m_object != null)
            {
                m_object.PropertyChanged -= OnPropertyChanged;
            }
        }

        void OnPropertyChanged(string strName, object value)
        {
            if (value == null)
            {
                return;
            }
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
