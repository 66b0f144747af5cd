/*
 * Rotates m_rotateTarget about its own Y axis while a pointer that went down on this object is
 * held. OnPointerDown records the pointer id, its viewport position and the starting rotation.
 * Update then applies a yaw based on horizontal movement until OnPointerUp arrives for the same
 * pointer id.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils
{
    public class DragRotator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Transform m_rotateTarget;
        bool m_bInGrag = false;
        int m_pointerId;

        Quaternion m_qStartRotation;
        Vector3 m_startMousePos;
        Vector3 m_vStartPressPos;
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!m_bInGrag)
            {
                m_pointerId = eventData.pointerId;
                m_startMousePos = eventData.position;
                m_vStartPressPos = Camera.main.ScreenToViewportPoint(m_startMousePos);

                m_qStartRotation = m_rotateTarget.rotation;
            }

            m_bInGrag = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if(eventData.pointerId == m_pointerId)
            {
                m_bInGrag = false;
            }
        }

        void Update()
        {
            if (!m_bInGrag)
                return;

            Vector2 mousePos = Input.mousePosition;
            Vector3 vCurrMouse = Camera.main.ScreenToViewportPoint(mousePos);

            // Horizontal viewport travel is scaled by 400, so a drag across the full screen width
            // turns the target 400 degrees. Dragging right gives a negative yaw.
            float dt = (vCurrMouse.x - m_vStartPressPos.x)*400;

            m_rotateTarget.rotation = m_qStartRotation * Quaternion.Euler(0, -dt, 0);
         
        }
    }
}
