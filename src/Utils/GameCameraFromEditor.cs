/*
 * Holds one public toggle, m_bEnable. Its Start, OnDrawGizmos and Update bodies are empty.
 */
using UnityEngine;

namespace Utils
{
    public class GameCameraFromEditor : MonoBehaviour
    {
        public bool m_bEnable;

        void Start()
        {
            
        }

        void OnDrawGizmos()
        {
           

            
        }

        void Update()
        {
          
        }
    }
}
