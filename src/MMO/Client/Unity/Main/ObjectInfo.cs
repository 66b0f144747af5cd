using System;
using UnityEngine;

namespace MMO.Client.Unity.Main
{
    // A named prefab of the objects factory.
    [Serializable]
    public class ObjectInfo
    {
        public string m_strName;
        public Transform m_prefab;
    }
}
