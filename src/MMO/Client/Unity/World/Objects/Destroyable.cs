using System;
using UnityEngine;

namespace MMO.Client.Unity.World.Objects
{
    // A level object that weapons can destroy, such as a team's base: its hp are those of the server's object of its name.
    public class Destroyable : MonoBehaviour
    {
        public int hp { get { return Property("hp"); } }
        public int hpMax { get { return Property("hp.max"); } }

        int Property(string strName)
        {
            return Convert.ToInt32(NetGame.Instance.Scene.Find(name).GetProperty(strName) ?? 0);
        }
    }
}
