/*
 * Orbit camera driven by pointer drags. OnPointerDown records the starting viewport position and
 * both pivot rotations. While the pointer is pressed, Update turns the yaw pivot and tilts the
 * pitch pivot by the drag distance. After 2 seconds without input it slowly spins.
 */
using UnityEngine;

namespace UI
{
    public class CameraController : MonoBehaviour
    {
        public Transform m_cameraPivont;
        public Transform m_cameraPivontH;

        private bool m_bPress = false;
        private Vector3 m_vStartPressPos;
        private Quaternion m_qStartRotation;
        private Quaternion m_qStartRotationH;
        private Vector2 m_startMousePos;
        private float m_fChangeViewTime;

        void Start()
        {

        }

        public void OnPointerDown()
        {
            // Only the first down records the start, so a repeated down during a drag does not
            // reset it.
            if (!m_bPress)
            {
                m_startMousePos = Input.mousePosition;
                m_vStartPressPos = Camera.main.ScreenToViewportPoint(m_startMousePos);
                m_qStartRotation = m_cameraPivont.rotation;
                m_qStartRotationH = m_cameraPivontH.localRotation;
            }
            m_bPress = true;
        }

        public void OnPointerUp()
        {
            m_bPress = false;
        }



        // Update is called once per frame
        void Update()
        {
            if (m_bPress)
            {

                Vector2 pixels = Input.mousePosition;
                Vector3 vCurrPos = Camera.main.ScreenToViewportPoint(pixels);

                // Viewport coordinates run from 0 to 1, so a drag across the full width turns 200
                // degrees and a quarter width turns 50. Dragging down makes dy positive.
                float dx = (vCurrPos.x - m_vStartPressPos.x) * 200;
                float dy = (m_vStartPressPos.y - vCurrPos.y) * 200;

                m_cameraPivont.rotation = m_qStartRotation * Quaternion.Euler(0, dx, 0);
                // Pitch is the starting pitch plus dy, clamped to 25–85. Starting at 40, a drag
                // down of 0.1 gives 60.
                m_cameraPivontH.localRotation = Quaternion.Euler(Mathf.Clamp(m_qStartRotationH.eulerAngles.x + dy, 25, 85), 0, 0);
                m_fChangeViewTime = Time.time;
            }
            else
            {
                if (Time.time - m_fChangeViewTime > 2.0f)
                {
                    // The idle spin turns 3 degrees per second in the negative yaw direction.
                    m_cameraPivont.rotation = m_cameraPivont.rotation * Quaternion.Euler(0, -Time.deltaTime * 3, 0);
                }
            }
        }
    }
}
