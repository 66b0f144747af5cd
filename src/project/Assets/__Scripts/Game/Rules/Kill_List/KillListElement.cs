/*
 * Holds the Text that a kill-feed cell writes its line into.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.MMO;

namespace UI
{
	public class KillListElement : MonoBehaviour
	{
        public Text m_target;
	}

}
