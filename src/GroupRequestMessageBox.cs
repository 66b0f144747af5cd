/*
 * Popup for group invites. It is hidden at start and fades in when the client connection raises a
 * group request. OK sends an accept for the inviter's account id and then hides the popup, while
 * Cancel only hides it. The handler is removed on destroy.
 */
using UnityEngine;
using System.Collections;
using Reseption;
using MMO.Common.NetData;
using MMO.Client.Unity.Operations;

namespace UI.Social.Friends
{
	public class GroupRequestMessageBox : MonoBehaviour 
	{
		public UnityEngine.UI.Text m_frienName;
		public CanvasGroup m_canvasGroup;
		/// <summary>
		/// Account id of the inviter from the latest request; OnPressOk sends it back.
		/// </summary>
		private int m_id; 

		public void Start()
		{
			m_canvasGroup.alpha = 0.0f;
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
			RcClient.Instance.Rc.OnGroupRequest += OnGroupRequest;
		}

		public void OnDestroy()
		{
			RcClient.Instance.Rc.OnGroupRequest -= OnGroupRequest;
		}
		
		private void OnGroupRequest(Rc2Cl_GroupRequest request)
		{
			m_frienName.text = request.m_name;
			m_id = request.m_accId;
			StartCoroutine( AnimateShow() );		
		}
		
		public void OnPressOk()
		{
			Cl2Rc_AddToGroupSuccess.SendRequest(RcClient.Instance.Rc, m_id, null);
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.alpha = 0.0f;
		}
		
		public void OnPressCancel()
		{
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.interactable = false;
			m_canvasGroup.alpha = 0.0f;
		}
		
		/// <summary>
		/// Fades in by 0.05 alpha every 0.05 s. Raycasts and interaction turn on only once alpha
		/// reaches 0.99, and alpha is then set to exactly 1.
		/// </summary>
		private IEnumerator AnimateShow()
		{
			while(true)
			{
				yield return new WaitForSeconds(0.05f);
				m_canvasGroup.alpha += 0.05f;
				if(m_canvasGroup.alpha >= 0.99f)
				{
					break;
				}
			}

			m_canvasGroup.blocksRaycasts = true;
			m_canvasGroup.interactable = true;
			m_canvasGroup.alpha = 1.0f;
		}
	}
}
