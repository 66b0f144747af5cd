/*
 * Makes the attached MeshRenderer blink in an endless loop: visible for half a second, then hidden
 * for five seconds. This assumes the renderer starts enabled.
 */
using System.Collections;

using UnityEngine;

namespace LevelObjects
{
    public class EnamyRadarView : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(AnimateView());   
        }

        IEnumerator AnimateView()
        {
            while(true)
            {
                yield return new WaitForSeconds(0.5f);
                GetComponent<MeshRenderer>().enabled = false;
                yield return new WaitForSeconds(5);
                GetComponent<MeshRenderer>().enabled = true;
            }
        }
    }
}
