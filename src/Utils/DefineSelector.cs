/*
 * Deactivates its own game object whenever it is enabled with m_activeInAndroid cleared.
 */
using UnityEngine;

namespace Utils
{
    public class DefineSelector : MonoBehaviour
    {
        public bool m_activeInAndroid;
        public bool m_activeInIOS;

        void OnEnable()
        {
            if(!m_activeInAndroid)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
