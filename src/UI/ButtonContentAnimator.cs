/*
 * A Button that pushes its direct RectTransform children down 9 units while pressed, but only when
 * its transition is SpriteSwap. m_bPressed tracks whether the pointer is held, and m_bInAnim
 * whether the children are currently offset. While held, leaving the button lifts the children
 * back and re-entering lowers them again; releasing restores them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace UI
{
    public class ButtonContentAnimator : Button
    {
        /// <summary>
        /// Each -9 shift is paired with a +9 undo, and both are guarded by m_bInAnim so the same
        /// shift is not applied twice.
        /// </summary>
        bool m_bPressed = false;
        bool m_bInAnim = false;
        AudioSource m_audio;
        protected override void Awake()
        {
            base.Awake();


            // Reuses an AudioSource already on the object or adds one. It then sets the button
            // clip from Factory.Instance, which must therefore exist by Awake.
            m_audio = gameObject.GetComponent<AudioSource>();
            if (m_audio == null)
            {
                m_audio = gameObject.AddComponent<AudioSource>();
            }

            m_audio.playOnAwake = false;
            m_audio.clip = LevelObjects.Factory.Instance.m_audioButton;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            m_bPressed = true;




            m_bInAnim = true;
            for (int i = 0; i < transform.childCount; ++i)
            {
                Transform child = this.transform.GetChild(i);

                // Every child needs the same check, so the transition is tested inside the loop.
                // With any other transition nothing moves, but m_bInAnim is still set.
                if (child is RectTransform && transition == Transition.SpriteSwap)
                {
                    RectTransform rt = (RectTransform)child;
                    rt.localPosition += new Vector3(0, -9, 0);
                }
            }
            base.OnPointerDown(eventData);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Re-entering while still held lowers the children again, but only if they were lifted
            // on exit.
            if (m_bPressed && m_bInAnim == false)
            {
                m_bInAnim = true;
                for (int i = 0; i < transform.childCount; ++i)
                {
                    Transform child = this.transform.GetChild(i);

                    if (child is RectTransform && transition == Transition.SpriteSwap)
                    {
                        RectTransform rt = (RectTransform)child;
                        rt.localPosition += new Vector3(0, -9, 0);
                    }
                }
            }
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (m_bPressed && m_bInAnim == true)
            {
                m_bInAnim = false;
                for (int i = 0; i < transform.childCount; ++i)
                {
                    Transform child = this.transform.GetChild(i);

                    if (child is RectTransform && transition == Transition.SpriteSwap)
                    {
                        RectTransform rt = (RectTransform)child;
                        rt.localPosition += new Vector3(0, 9, 0);
                    }
                }
            }
            base.OnPointerExit(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            m_bPressed = false;
            // After a drag off the button the children are already restored, so release only
            // undoes the shift when m_bInAnim is still true.
            if (m_bInAnim == true)
            {
                m_bInAnim = false;
                for (int i = 0; i < transform.childCount; ++i)
                {
                    Transform child = this.transform.GetChild(i);

                    if (child is RectTransform && transition == Transition.SpriteSwap)
                    {
                        RectTransform rt = (RectTransform)child;
                        rt.localPosition += new Vector3(0, 9, 0);
                    }
                }
            }
            base.OnPointerUp(eventData);
        }
    }
}
