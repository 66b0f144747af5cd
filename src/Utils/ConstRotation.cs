/*
 * Spins an object at a constant angular speed. Every 0.02 seconds it sets the local rotation to
 * the starting Euler angles plus xangle, yangle and zangle degrees per second multiplied by the
 * time since Start. Updates are skipped while its renderer is not visible.
 */
using UnityEngine;

namespace Utils
{
    public class ConstRotation : MonoBehaviour
    {
        public float xangle;
        public float yangle;
        public float zangle;

        Vector3 vEl;
        Vector3 vAngl;
        float fOldTime;
        Renderer renderer;

        void Start()
        {
            renderer = GetComponent<Renderer>();
            fOldTime = Time.time;
            vEl = transform.localRotation.eulerAngles;
            vAngl = new Vector3(xangle, yangle, zangle);

            InvokeRepeating("UpdateRotation", 0.02f, 0.02f);
        }

        void UpdateRotation()
        {
            if (null != renderer && !renderer.isVisible)
                return;

            transform.localRotation = Quaternion.Euler(vEl + vAngl * (Time.time - fOldTime));
        }
    }
}
