/*
 * Floating label over a world object, showing a name, a health bar, a targeting reticle and an
 * emoji bubble. LateUpdate places it at the anchor's projected screen position and destroys it
 * once the anchor is gone. It also makes a trailing health bar catch up one second after health
 * changes begin.
 */
using UnityEngine;
using System.Collections;
using Core;
using LevelObjects;
using UnityEngine.UI;
using EntryPoint;

namespace UI
{
	public class ObjectLable : MonoBehaviour
	{
		public Text m_name;
		
		public Transform m_content;
		public Image m_hpProgress;
        public Image m_hp;
		public Image m_OldHpProgress;
        public Color m_friendColor;
        public Color m_enamyColor;
		public Image m_targetMask;
		public Image m_targetLock;

		public Image m_emojiCloud;
		public Image m_emojiView;
		
		float m_beginDamageTime;
		bool m_inDown;
		
		public Transform Anchore { get; set; }
		
		/// <summary>
		/// Any assignment, true or false, hides the name and applies the friend color.
		/// </summary>
		public bool LocalPlayer
		{
			set
			{
				m_name.gameObject.SetActive(false);
				m_hpProgress.color = m_friendColor;
			}
		}

        bool m_bIsEnemy = true;
        public bool IsEnemy
        {
            get { return m_bIsEnemy; }
            set
            {
                // Colors change only when the value differs; since the field starts true,
                // assigning true first leaves the colors as they were.
                if (m_bIsEnemy != value)
                {
                    if (value)
                    {
                        m_name.color = Color.red;
                        m_hpProgress.color = m_enamyColor;
                    }
                    else
                    {
                        m_name.color = Color.white;
                        m_hpProgress.color = m_friendColor;
                    }
                }
                m_bIsEnemy = value;
            }
        }
		
		public void StartTargeting()
		{
			m_targetMask.gameObject.SetActive(true);
			m_targetLock.transform.localScale = new Vector3(2, 2, 2);
			m_targetLock.color = WHITE;
			m_targetMask.color = WHITE;
		}
		
		public void StopTargeting()
		{
			m_targetMask.gameObject.SetActive(false);
		}

		static Color RED = new Color(1, 0, 0, 0.6f);
		static Color WHITE = new Color(1, 1, 1, 0.6f);
		
		/// <summary>
		/// Near completion, the lock and mask flash red and white on alternate frames. Below that,
		/// the lock shrinks from scale 2 to 1 as progress grows, so 0.5 gives 1.5, and it stays
		/// hidden up to 0.05.
		/// </summary>
		public void SetTargetingProgress(float progress)
		{
			if(progress > 0.99f)
			{
				m_targetLock.transform.localScale = Vector3.one;
				if(Time.frameCount % 2 == 0)
				{
					m_targetLock.color = RED;
					m_targetMask.color = RED;
				}
				else
				{
					m_targetLock.color = WHITE;
					m_targetMask.color = WHITE;
				}
			}
			else
			{
				m_targetLock.color = WHITE;
				m_targetMask.color = WHITE;
				
				if(progress > 0.05f)
					m_targetLock.gameObject.SetActive(true);
				else
					m_targetLock.gameObject.SetActive(false);
				
				m_targetLock.transform.localScale = Vector3.Lerp(new Vector3(2, 2, 2), Vector3.one, progress);
			}
		}
		
		public void SetHpProgress(float fProgress)
		{
			m_hpProgress.fillAmount = fProgress;
			
			// The trailing bar jumps up at once on healing but lags behind on loss; the first call
			// after it settles starts a one-second wait that LateUpdate times.
			if(m_OldHpProgress.fillAmount < fProgress)
			{
				m_OldHpProgress.fillAmount = fProgress;
			}
			
			if(!m_inDown)
			{
				m_beginDamageTime = Time.time;
				m_inDown = true;
			}
		}
		
		IEnumerator AnimateOldHp(float fillTarget)
		{
			float startTime = Time.time;
			float startFill = m_OldHpProgress.fillAmount;
			while(true)
			{
				// Elapsed seconds serve as the interpolation factor, so the fill reaches the
				// target over one second.
				m_OldHpProgress.fillAmount = Mathf.Lerp(startFill, fillTarget, Time.time - startTime);
				
				if(Time.time - startTime > 1)
				{
					m_OldHpProgress.fillAmount = fillTarget;
					break;
				}
				yield return null;
			}
		}
		
		

		public void OnShowEmoji(string emoji)
		{
			var info = Factory.Instance.FindEmoji(emoji);
			if(info != null)
			{
				m_emojiView.sprite = info.Value.m_sprite;
				m_emojiCloud.gameObject.SetActive(true);
				// Cancelling first restarts the four-second timer when another emoji arrives.
				CancelInvoke("HideEmoji");
				Invoke("HideEmoji", 4);
			}
		}
		
		void HideEmoji()
		{
			m_emojiCloud.gameObject.SetActive(false);
		}
		
		
		
		void LateUpdate ()
		{
			if(Anchore == null)
			{
				AppEntry.DestroyGameObject(gameObject, 0);
				return;
			}

            if (Game.Instance.Rules.LocalPlayer == null)
                return;

            var camera = Game.Instance.Rules.LocalPlayer.Camera3d.Camera;
			if(camera != null)
			{
				var pos = camera.WorldToScreenPoint(Anchore.position);
				// A non-positive z means the anchor is behind the camera, so the content is
				// hidden.
				if(pos.z > 0)
				{
					m_content.gameObject.SetActive(true);
					transform.position = pos;
				}
				else
					m_content.gameObject.SetActive(false);
			}
			
			
			if(m_inDown)
			{
				// One second after the first change, the trailing bar starts animating to the
				// current fill.
				if(Time.time - m_beginDamageTime > 1)
				{
					m_inDown = false;
					StartCoroutine(AnimateOldHp(m_hpProgress.fillAmount));
				}
			}
		}

        
    }
}
