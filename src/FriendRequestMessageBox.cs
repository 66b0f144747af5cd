/*
 * Popup for incoming friend requests. It starts hidden and listens for add-friend requests from
 * the client connection. When one arrives, it fills in the sender's name and fades in. OK sends an
 * accept for the stored sender id, and both OK and Cancel hide the popup again. The handler is
 * removed on destroy.
 */
using UnityEngine;
using System.Collections;
using MMO.Common.NetData;
using Reseption;
using MMO.Client.Unity.Operations;

namespace UI.Social.Friends
{
	public class FriendRequestMessageBox : MonoBehaviour 
	{
		public UnityEngine.UI.Text m_frienName;
		public CanvasGroup m_canvasGroup;
		/// <summary>
		/// Account id of the sender of the latest request, and -1 until a request arrives.
		/// </summary>
		private int m_id = -1;
		
		public void Start()
		{
			m_canvasGroup.alpha = 0.0f;
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
			RcClient.Instance.Rc.OnAddFriendRequest += OnAddFriendRequest;
		}

		public void OnDestroy()
		{
			RcClient.Instance.Rc.OnAddFriendRequest -= OnAddFriendRequest;
		}
		
		public void OnPressOk()
		{
			Cl2Rc_AddFriendSuccess.SendRequest(RcClient.Instance.Rc, m_id, null);
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.alpha = 0.0f;	
		}
		
		public void OnPressCancel()
		{
			m_canvasGroup.interactable = false;
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.alpha = 0.0f;
		}

		private void OnAddFriendRequest(Rc2Cl_AddFriendRequest request)
		{
			m_frienName.text = request.m_senderName;
			m_id = request.m_senderAccId;
			StartCoroutine(AnimateShow());
		}
		
		/// <summary>
		/// Raises alpha by 0.05 every 0.05 s, so a fade from 0 takes about 20 steps, roughly one
		/// second. Input and raycasts are enabled only after the loop ends, and alpha is then
		/// pinned to 1.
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

			m_canvasGroup.interactable = true;
			m_canvasGroup.blocksRaycasts = true;
			m_canvasGroup.alpha = 1.0f;
		}
	}
}
