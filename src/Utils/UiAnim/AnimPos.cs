/*
 * Play starts a coroutine that lerps the local position once per frame over m_time seconds, then
 * snaps to the end point.
 */
using System.Collections;
using UnityEngine;

namespace Utils.UiAnim
{
    // Moves the object between two local positions; reversed, back from the second to the first.
    public class AnimPos : MonoBehaviour
    {
        public Vector3 m_from;
        public Vector3 m_to;
        public float m_time = 0.3f;
        public bool m_reverse;

        public void Play()
        {
            // Stopping first means a second Play starts from the chosen start point, not from
            // where the last run had reached.
            StopAllCoroutines();
            StartCoroutine(Animate(m_reverse ? m_to : m_from, m_reverse ? m_from : m_to));
        }

        IEnumerator Animate(Vector3 from, Vector3 to)
        {
            for (float t = 0.0f; t < m_time; t += Time.deltaTime)
            {
                transform.localPosition = Vector3.Lerp(from, to, t / m_time);
                yield return null;
            }
            transform.localPosition = to;
        }
    }
}
