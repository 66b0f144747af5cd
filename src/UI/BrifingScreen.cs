/*
 * A slide carousel. Next and previous step the index with wraparound, hide every slide, then show
 * the current one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class BrifingScreen : MonoBehaviour
    {
        public Transform[] m_arSlides;

        /// <summary>
        /// The index starts at 0, so the first Next shows slide 1. With 3 slides, Prev from 0 wraps
        /// to 2.
        /// </summary>
        private int m_iCurrSlide;

        public void OnPressNext()
        {
            m_iCurrSlide++;
            if (m_iCurrSlide >= m_arSlides.Length)
            {
                m_iCurrSlide = 0;
            }

            foreach (var pSlide in m_arSlides)
            {
                pSlide.gameObject.SetActive(false);
            }

            m_arSlides[m_iCurrSlide].gameObject.SetActive(true);
        }

        public void OnPressPrev()
        {
            m_iCurrSlide--;
            if (m_iCurrSlide < 0)
            {
                m_iCurrSlide = m_arSlides.Length - 1;
            }

            foreach (var pSlide in m_arSlides)
            {
                pSlide.gameObject.SetActive(false);
            }

            m_arSlides[m_iCurrSlide].gameObject.SetActive(true);
        }


    }
}
