/*
 * A row in the friends list. It shows a friend's name and whether they are online. It highlights
 * itself while the shared chat view is open on that friend's channel, shows a marker for unread
 * messages, and opens a whisper chat when pressed. Init must run before Update or OnPress, because
 * both use the Id, name and owner it stores.
 */
using UnityEngine;
using MMO.Common;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity;
using MMO.Common.NetData;
using UnityEngine.Advertisements;
using UI.Social.Chat;
using Reseption;
using MMO.Common.Operations;

namespace UI.Social.Friends
{
	public class FriendListItem : MonoBehaviour
	{
		public int Id { get; private set; }
		public string FriendName {get; private set;}
		public FriendList Owner {get; private set;}
		public UnityEngine.UI.Text m_name;

		public Transform m_online;
		public Transform m_offline;
		public Transform m_active;
		public Transform m_noactive;
		public ChatView m_chatView;
		public Transform m_noReadedMsg;

		private bool m_bIsOnline;
		/// <summary>
		/// Setting Online shows either the online marker or the offline marker, never both. The
		/// getter only returns the stored flag.
		/// </summary>
		public bool Online
		{
			get{return m_bIsOnline;}
			set{m_bIsOnline = value;
				m_online.gameObject.SetActive(value);
				m_offline.gameObject.SetActive(!value);
			}
		}
	

		public void Init(int id, string strName, FriendList owner)
		{
			Id = id;
			FriendName = strName;
			Owner = owner;

			m_name.text = FriendName;
		}

		/// <summary>
		/// Runs every frame. The row counts as active only when the chat view has this friend's
		/// channel active and the chat view is itself active in the hierarchy. The unread marker
		/// shows when the client's unread-message set contains this Id.
		/// </summary>
		void Update()
		{
			if(m_chatView.IsActive(Id) && m_chatView.gameObject.activeInHierarchy ) 
			{
				m_active.gameObject.SetActive(true);
				m_noactive.gameObject.SetActive(false);
			}
			else
			{
				m_active.gameObject.SetActive(false);
				m_noactive.gameObject.SetActive(true);
			}
				
			m_noReadedMsg.gameObject.SetActive(Reseption.RcClient.Instance.Rc.NotReadedMessages.Contains(Id));
		}

		public void Close()
		{
			m_chatView.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Marks this row as the owner's current selection, opens a whisper channel addressed by Id
		/// and name, and then shows the chat view.
		/// </summary>
		public void OnPress()
		{
			Owner.CurrSelected = this;
			m_chatView.OpenChannel(EChatMessageType.Whisper, Id, FriendName);
			m_chatView.gameObject.SetActive(true);
		}
	}
}
