/*
 * A ranking row's three text labels: position, name and xp.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TopPlayerViewItem : MonoBehaviour
    {
        public Text m_position;
        public Text m_name;
        public Text m_xp;
    }
}
