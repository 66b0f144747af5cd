/*
 * Holds two inspector flags, m_isHat and m_isMask, for hat objects.
 */
using UnityEngine;
using MMO.Common;
using MMO.Client.Unity;

namespace LevelObjects
{
    public class HatView : MonoBehaviour
    {
        public bool m_isHat;
        public bool m_isMask;
    }
}
