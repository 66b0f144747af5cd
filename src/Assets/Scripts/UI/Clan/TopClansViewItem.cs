/*
 * Holds the text fields of one top-clans row, which TopClansView fills in.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Clan
{
    public class TopClansViewItem : MonoBehaviour
    {
        public Text m_name;
        public Text m_mambers;
        public Text m_respect;
        public Text m_position;
    }
}
