/*
 * Holds the name label and account id of one friend-search result.
 */
namespace UI.Social
{
    using UnityEngine;
    using UnityEngine.UI;

    public class FindFriendItem : MonoBehaviour
    {
        public Text m_name;

        public int AccId { get; set; }
    }
}
