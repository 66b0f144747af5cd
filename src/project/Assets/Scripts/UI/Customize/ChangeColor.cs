/*
 * Edits a colour through R, G, B and an optional A slider, each in 0 to 1, shows each channel as 0
 * to 255 text and previews it in an opaque swatch. Setting CurrColor moves the sliders, while
 * Update rebuilds the colour from the sliders every frame, so the sliders hold the real value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ChangeColor : MonoBehaviour
    {
        public Slider m_changeR;
        public Slider m_changeG;
        public Slider m_changeB;
        public Slider m_changeA;

        public Text m_valueR;
        public Text m_valueG;
        public Text m_valueB;
        public Text m_valueA;

        public Image m_valueView;

        public Color CurrColor
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
                m_changeR.value = m_color.r;
                m_changeG.value = m_color.g;
                m_changeB.value = m_color.b;
                if (m_changeA != null)
                {
                    m_changeA.value = m_color.a;
                }
            }
        }

        private Color m_color = Color.white;

        // Update is called once per frame
        void Update()
        {
            // Without an alpha slider the alpha is fixed at 0.5.
            m_color = new Color(m_changeR.value, m_changeG.value, m_changeB.value, m_changeA == null ? 0.5f : m_changeA.value);

            // The cast truncates; for example, 0.5 × 255 = 127.5 shows as 127.
            m_valueR.text = ((int) (CurrColor.r*255)).ToString();
            m_valueG.text =  ((int) (CurrColor.g * 255)).ToString();
            m_valueB.text = ((int) (CurrColor.b * 255)).ToString();
            if (m_valueA != null)
            {
                m_valueA.text = ((int) (CurrColor.a * 255)).ToString();
            }
            // The swatch always uses alpha 1, so alpha changes only show in the text.
            m_valueView.color = new Color(CurrColor.r, CurrColor.g, CurrColor.b, 1);
        }
    }
}
