/*
 * A Button that also raises m_onHold when pressed: once on pointer down and, if m_tickSend is set,
 * again every frame until pointer up. The pointer handlers and Update share the m_onHoldActive
 * flag to do this.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;


namespace UI.Buttons
{
    public class HoldButton : Button
    {
        public UnityEvent m_onHold;
        public bool m_tickSend;

        private bool m_onHoldActive = false;

        protected override void OnEnable()
        {
            // The flag is cleared on re-enable because Update does not run while disabled, so a
            // press that was cut off would otherwise keep firing.
            m_onHoldActive = false;

            base.OnEnable();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            m_onHoldActive = true;

            base.OnPointerDown(eventData);

            m_onHold.Invoke();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            m_onHoldActive = false;

            base.OnPointerUp(eventData);
        }

        void Update()
        {
            if (m_tickSend && m_onHoldActive)
            {
                m_onHold.Invoke();
            }
        }
    }
}
