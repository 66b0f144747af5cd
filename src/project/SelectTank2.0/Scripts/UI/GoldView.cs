/*
 * Shows the player's Golds balance, or the Money balance when m_bIsMoney is set, in this object's
 * Text. Each frame it polls the balance; on any change it updates the label, plays an optional
 * sound and fades an optional "+N"/"-N" popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Reseption;

namespace UI
{
	public class GoldView:MonoBehaviour
	{
		public bool m_bIsMoney=false;
		public Text m_addAnim;
		public AudioSource m_audio;

		private int m_oldCount = 0;

		void Start () {
			// Caches the starting balance so that the first Update does not treat it as a change
			// and animate it.
			m_oldCount = GetVal ();
			if (!m_bIsMoney) {
				GetComponent<Text> ().text = RcClient.Instance.Rc.Golds.ToString ();
			} else {
				GetComponent<Text> ().text = RcClient.Instance.Rc.Money.ToString ();
			}
			if (m_addAnim != null) {
				m_addAnim.gameObject.SetActive (false);
			}
		}

		int GetVal() {
			if (!m_bIsMoney) {
				return RcClient.Instance.Rc.Golds;
			}
			else {
				return RcClient.Instance.Rc.Money;
			}
		}

		void Update () {
			if (GetVal () != m_oldCount) {
				int diff = GetVal() - m_oldCount;
				m_oldCount=GetVal();
				GetComponent<Text> ().text = GetVal().ToString();
				if(m_addAnim!=null)
				{
					// A new change restarts the popup, so only the latest difference is shown.
					StopAllCoroutines();
					m_addAnim.gameObject.SetActive(true);
					StartCoroutine(AnimCoins(diff));
				}
				if(m_audio!=null)
				{
					m_audio.Play();
				}
			}
		}

		IEnumerator AnimCoins(int diff)
		{
			if (diff > 0) {
				m_addAnim.color = Color.green;
			} else {
				m_addAnim.color = Color.red;
			}
			Color startColor =m_addAnim.color;
			// For example, diff 50 shows "+50" in green and diff -30 shows "-30" in red. Negative
			// numbers already carry their own sign.
			m_addAnim.text = (diff > 0 ? "+" : string.Empty) + diff.ToString ();
			float animTime = 1;
			while(true)
			{
				yield return null;
				animTime -= Time.deltaTime;
				// The alpha falls from 1 to 0 over about one second, and the popup is hidden once
				// it drops below zero.
				m_addAnim.color = new Color(startColor.r,startColor.g,startColor.b,animTime);
				if(animTime<0)
					break;
			}
			m_addAnim.gameObject.SetActive(false);

		}
	}

}
