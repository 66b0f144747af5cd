// Stand-in for TextMesh Pro's TMPro.TMP_Text and TextMeshProUGUI (stubs/UnityEngine): the text, kept and read back.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value; } }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
