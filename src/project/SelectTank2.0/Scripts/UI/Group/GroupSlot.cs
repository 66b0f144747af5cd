/*
 * Shows one group member slot as either free or occupied. Occupied slots show the name and either
 * the ready or the not-ready marker, and store the member's account id. SetFree hides the name and
 * both markers but keeps AccountId unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Group
{
	public class GroupSlot : MonoBehaviour {
		public Transform m_stateFree;
		public Transform m_stateNoReady;
		public Transform m_stateReady;
		public Text m_name;

		public void SetFull(string name, int id, bool ready) {
			AccountId = id;
			m_stateFree.gameObject.SetActive (false);
			if (ready) {
				m_stateNoReady.gameObject.SetActive (false);
				m_stateReady.gameObject.SetActive (true);
			} else {
				m_stateNoReady.gameObject.SetActive (true);
				m_stateReady.gameObject.SetActive (false);
			}
			m_name.gameObject.SetActive (true);
			m_name.text = name;
		}

		public int AccountId
		{
			get;
			set;
		}

		public void SetFree() {
			m_stateFree.gameObject.SetActive (true);
			m_stateNoReady.gameObject.SetActive (false);
			m_stateReady.gameObject.SetActive (false);
			m_name.gameObject.SetActive (false);
		}
	}
}
