/*
 * Makes the attached camera render one frame about every 0.2 seconds. The coroutine enables the
 * camera, waits a frame, then disables it, and repeats for as long as the object runs coroutines.
 */
using UnityEngine;
using System.Collections;

namespace UI
{
    public class RadarCamera : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            StartCoroutine(RenderDelay());
        }

        IEnumerator RenderDelay()
        {
            Camera c = GetComponent<Camera>();

            while (true)
            {
                yield return new WaitForSeconds(0.2f);
                c.enabled = true;
                yield return null;
                c.enabled = false;
            }
        }
    }
}
