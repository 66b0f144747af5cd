/*
 * Friend list panel: Start creates one item per known friend, subscribes to friend state changes
 * and sorts the list. OnChangeFriendState is the single path that adds, removes or updates items.
 * A successful delete reply is fed into it as a state saying the account is no longer a friend.
 * UpdateSort moves online items ahead of offline ones, and OnDestroy drops the subscription.
 */
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Common.Operations;
using System;
using System.Collections.Generic;
using UI.Social.Chat;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Social.Friends
{
    public class FriendList : MonoBehaviour
    {
        public FriendListItem m_friendListItemPref;
        public Transform m_content;
        public ChatView m_chatView;
        public Button m_closeSelection;

        public FriendListItem CurrSelected { get; set; }

        public void OnPressRemoveFriend()
        {
            this.m_chatView.gameObject.SetActive(false);
            MMO.Client.Unity.Operations.Cl2Rc_DeleteFriend.SendRequest(Reseption.RcClient.Instance.Rc, this.CurrSelected.Id, new Action<IOperationHandler, EOpRet>(this.Resporce_Cl2Rc_DeleteFriend));
        }

        /// <summary>
        /// On success, only m_friendId and m_friend = false matter, which makes OnChangeFriendState
        /// destroy the matching item; the name and online fields are not read on that path.
        /// </summary>
        private void Resporce_Cl2Rc_DeleteFriend(IOperationHandler handler, EOpRet retCode)
        {
            MMO.Common.Operations.Cl2Rc_DeleteFriend.Response response = handler.GetResponse() as MMO.Common.Operations.Cl2Rc_DeleteFriend.Response;
            if (response.m_success)
            {
                Rc2Cl_ChangeFriendState state = new Rc2Cl_ChangeFriendState();
                state.m_friend = false;
                state.m_online = false;
                state.m_name = "_DELETED";
                state.m_friendId = response.m_friendId;
                this.OnChangeFriendState(state);
            }
        }

        public void OnPressInviteToBattle()
        {
            MMO.Client.Unity.Operations.Cl2Rc_TryAddToGroup.SendRequest(Reseption.RcClient.Instance.Rc, this.CurrSelected.Id, null);
        }

        /// <summary>
        /// Looks up the item by friend id among m_content's children. A state that is not a friend
        /// removes the item, a changed online flag updates it and re-sorts, and an unknown friend
        /// gets a new item. For example, friend 7 going offline moves its item behind the online
        /// ones.
        /// </summary>
        private void OnChangeFriendState(Rc2Cl_ChangeFriendState state)
        {
            FriendListItem item = null;
            for (int i = 0; i < this.m_content.childCount; i++)
            {
                FriendListItem component = this.m_content.GetChild(i).GetComponent<FriendListItem>();
                if ((component != null) && (component.Id == state.m_friendId))
                {
                    item = component;
                    break;
                }
            }
            if (item != null)
            {
                if (!state.m_friend)
                {
                    UnityEngine.Object.Destroy(item.gameObject);
                }
                else
                {
                    if (item.Online != state.m_online)
                    {
                        item.Online = state.m_online;
                        this.UpdateSort();
                    }
                }
            }
            else if (state.m_friend)
            {
                // The new item is appended to m_content without a re-sort.
                FriendListItem newItem = UnityEngine.Object.Instantiate<FriendListItem>(this.m_friendListItemPref);
                newItem.m_chatView = this.m_chatView;
                newItem.transform.SetParent(this.m_content, false);
                newItem.Init(state.m_friendId, state.m_name, this);
                newItem.Online = state.m_online;
            }
            // Closes the selection when the changed friend is the selected one, whatever kind of
            // change it was.
            if ((this.CurrSelected != null) && (this.CurrSelected.Id == state.m_friendId))
            {
                this.CurrSelected.Close();
            }
        }

        public void OnPressCloseSelection()
        {
            if (this.CurrSelected != null)
            {
                this.CurrSelected.Close();
            }
        }

        private void OnDestroy()
        {
            Reseption.RcClient.Instance.Rc.OnChangeFriendState -= new Action<Rc2Cl_ChangeFriendState>(this.OnChangeFriendState);
        }

        private void Start()
        {
            foreach (FriendInfo info in Reseption.RcClient.Instance.Rc.Friends)
            {
                FriendListItem item = UnityEngine.Object.Instantiate<FriendListItem>(this.m_friendListItemPref);
                item.m_chatView = this.m_chatView;
                item.transform.SetParent(this.m_content, false);
                item.Init(info.id, info.name, this);
                item.Online = info.online;
            }
            // Subscribing after the initial items are built means later changes arrive through
            // OnChangeFriendState.
            Reseption.RcClient.Instance.Rc.OnChangeFriendState += new Action<Rc2Cl_ChangeFriendState>(this.OnChangeFriendState);
            this.UpdateSort();
        }

        /// <summary>
        /// Reorders children so that active online items come first and active offline items
        /// follow. Items are keyed by FriendName, so two active items with the same name make
        /// Dictionary.Add throw.
        /// </summary>
        private void UpdateSort()
        {
            Dictionary<string, FriendListItem> onlineItems = new Dictionary<string, FriendListItem>();
            Dictionary<string, FriendListItem> offlineItems = new Dictionary<string, FriendListItem>();
            for (int i = 0; i < this.m_content.childCount; i++)
            {
                FriendListItem component = this.m_content.GetChild(i).GetComponent<FriendListItem>();
                // Inactive children are left in place; because the others are detached and
                // appended again, inactive ones end up before them.
                if ((component != null) && component.gameObject.activeInHierarchy)
                {
                    if (component.Online)
                    {
                        onlineItems.Add(component.FriendName, component);
                    }
                    else
                    {
                        offlineItems.Add(component.FriendName, component);
                    }
                }
            }
            // Detaching every sorted item first and then re-adding them group by group puts them
            // at the end of the child list in that order.
            foreach (KeyValuePair<string, FriendListItem> pair in onlineItems)
            {
                pair.Value.transform.SetParent(null, false);
            }
            foreach (KeyValuePair<string, FriendListItem> pair in offlineItems)
            {
                pair.Value.transform.SetParent(null, false);
            }
            foreach (KeyValuePair<string, FriendListItem> pair in onlineItems)
            {
                pair.Value.transform.SetParent(this.m_content, false);
            }
            foreach (KeyValuePair<string, FriendListItem> pair in offlineItems)
            {
                pair.Value.transform.SetParent(this.m_content, false);
            }
            // Turning the grid layout off and on again makes it lay out the new child order.
            this.m_content.GetComponent<GridLayoutGroup>().enabled = false;
            this.m_content.GetComponent<GridLayoutGroup>().enabled = true;
        }
    }
}
