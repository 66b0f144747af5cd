/*
 * Each time the object is enabled, a coroutine raises its CanvasGroup alpha from 0 to 1 linearly
 * over m_time seconds, ending at exactly 1.
 */
using System.Collections;
using UnityEngine;

namespace Utils.UiAnim
{
    // Fades the object's canvas group in each time it is shown.
    [RequireComponent(typeof(CanvasGroup))]
    public class AnimFade : MonoBehaviour
    {
        public float m_time = 0.3f;

        void OnEnable()
        {
            StartCoroutine(Animate(GetComponent<CanvasGroup>()));
        }

        IEnumerator Animate(CanvasGroup group)
        {
            // A zero m_time skips the loop.
            for (float t = 0.0f; t < m_time; t += Time.deltaTime)
            {
                group.alpha = t / m_time;
                yield return null;
            }
            group.alpha = 1.0f;
        }
    }
}
