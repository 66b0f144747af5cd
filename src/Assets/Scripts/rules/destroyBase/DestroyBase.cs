/*
 * Updates the two base health bars each frame, oriented so that m_blueFlagHpView always shows the
 * local player's own base. That is the blue flag for team 2 and the red flag for any other team.
 * When that bar drops and more than five seconds have passed since the last alert, it plays the
 * attack sound and flashes the bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LevelObjects;
using UI;

namespace Rules
{
	public class DestroyBase : GameRules
	{
		public MMO.Client.Unity.World.Objects.Destroyable m_redFlag;
		public MMO.Client.Unity.World.Objects.Destroyable m_blueFlag;

		public UnityEngine.UI.Image m_redFlagHpView;
		public UnityEngine.UI.Image m_blueFlagHpView;

		public AudioSource m_audioBaseAttaked;

		private float m_fOldAttackTime;

		protected override void Init()
		{
		}

		/// <summary>
		/// Switches the own-base bar between a pink tint and white every 0.3 s for about four
		/// seconds, then leaves it white.
		/// </summary>
		IEnumerator AnimateBaseHp()
		{
			yield return null;
			float fStartTime = Time.time;
			while (Time.time - fStartTime < 4.0f)
			{
				m_blueFlagHpView.color = new Color(1, 0.4f, 0.5f);
				yield return new WaitForSeconds(0.3f);
				m_blueFlagHpView.color = Color.white;
				yield return new WaitForSeconds(0.3f);
			}
			m_blueFlagHpView.color = Color.white;
		}

		
		protected override void OnUpdate()
		{
			bool bAtack = false;

			if (Core.Game.Instance.Rules.LocalPlayer != null)
			{
				if (Core.Game.Instance.Rules.LocalPlayer.Item.Team == 2)
				{
					float fOldValue = m_blueFlagHpView.fillAmount;
					m_redFlagHpView.fillAmount = (float)m_redFlag.hp / (float)m_redFlag.hpMax;
					m_blueFlagHpView.fillAmount = (float)m_blueFlag.hp / (float)m_blueFlag.hpMax;
					// The fill is compared with last frame's value, so any loss of own-base health
					// counts as an attack.
					if (m_blueFlagHpView.fillAmount < fOldValue) bAtack = true;
				}
				else
				{
					float fOldValue = m_blueFlagHpView.fillAmount;
					m_redFlagHpView.fillAmount = (float)m_blueFlag.hp / (float)m_blueFlag.hpMax;
					m_blueFlagHpView.fillAmount = (float)m_redFlag.hp / (float)m_redFlag.hpMax;
					if (m_blueFlagHpView.fillAmount < fOldValue) bAtack = true;
				}
				
			}
			if( bAtack && Time.time-m_fOldAttackTime>5.0f )
			{
				m_fOldAttackTime = Time.time;
				m_audioBaseAttaked.Play();
				StartCoroutine(AnimateBaseHp());
			}

		}
	}
}
