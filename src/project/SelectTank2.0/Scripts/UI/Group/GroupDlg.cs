/*
 * Shows the player's group panel. It subscribes to group state changes while enabled and fills one
 * GroupSlot per member position. The panel is hidden and non-interactive whenever there is no
 * group. When a group exists on enable, or when a Create command arrives, it fades in. A Delete
 * command stops the fade and hides the panel at once.
 */
using UnityEngine;
using System.Collections;
using MMO.Common;
using MMO.Common.NetData;
using Reseption;
using MMO.Client.Unity.Reseption;
using MMO.Client.Unity.Operations;

namespace UI.Group
{
	public class GroupDlg:MonoBehaviour
	{
		public GroupSlot[] m_arSlots;
		public CanvasGroup m_canvasGroup;



		void OnEnable () {
			m_canvasGroup.interactable = false;
			m_canvasGroup.alpha = 0;
			// Subscribes here and unsubscribes in OnDisable, so a disabled panel receives no
			// callbacks.
			RcClient.Instance.Rc.OnChangeGroupState += OnChangeGroupState;

			RebuildGroupView ();

			MMO.Client.Unity.Reseption.Group group=RcClient.Instance.Rc.Group;
			if(group!=null)
			{
				StartCoroutine(AnimateShow());
			}
		}

		void OnDisable() {
			RcClient.Instance.Rc.OnChangeGroupState -= OnChangeGroupState;
		}

		public void OnPressExitGroup()
		{
			Cl2Rc_GroupAction.SendRequest (RcClient.Instance.Rc, MMO.Common.Operations.EGroupAction.Leave, null);
		}

		void OnChangeGroupState(Rc2Cl_ChangeGroupState state)
		{
			switch((EGroupStateCommand)state.m_state)
			{
			case EGroupStateCommand.Create:
				CreateGroup(state);
				break;
			case EGroupStateCommand.Delete:
				DeleteGroup(state);
				break;
			}
			// Slots are rebuilt after every state command, including commands other than Create
			// and Delete.
			RebuildGroupView();
		}

		void CreateGroup(Rc2Cl_ChangeGroupState state) {
			StartCoroutine(AnimateShow());
		}

		void DeleteGroup(Rc2Cl_ChangeGroupState state) {
			StopAllCoroutines();
			m_canvasGroup.interactable = false;
			m_canvasGroup.alpha = 0;
		}

		void RebuildGroupView()
		{
			var group=RcClient.Instance.Rc.Group;
			if(group==null)
			{
				m_canvasGroup.interactable = false;
				m_canvasGroup.alpha = 0;
				return;
			}
			// Slot i shows member position i, so m_arSlots needs at least Members.Length entries.
			// An empty (null) position shows as a free slot.
			for(int i=0;i<group.Members.Length;i++)
			{
				if(group.Members[i]==null)
				{
					m_arSlots[i].SetFree();
				}
				else
				{
					m_arSlots[i].SetFull(group.Members[i].name,group.Members[i].accountId, group.Members[i].ready);
				}
			}
		}

		IEnumerator AnimateShow()
		{
			// Adds 0.05 alpha every 0.05 s, about 20 steps or one second. It stops at 0.99 and
			// then sets exactly 1, because the float sums may not land on 1.
			while (true) {
				yield return new WaitForSeconds(0.05f);
				m_canvasGroup.alpha+=0.05f;
				if(m_canvasGroup.alpha>=0.99f)
					break;
			}
			m_canvasGroup.interactable = true;
			m_canvasGroup.alpha = 1;
		}
		
	}
}
