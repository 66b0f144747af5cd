// The hangar's social screens in the host's level table: the chat and friends panel, the group panel, the request
// pop-ups and the clan window, with what their scene sets that a blank placeholder can't.
using System.Linq;
using UI.Clan;
using UI.Group;
using UI.Social;
using UI.Social.Chat;
using UI.Social.Friends;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Levels
{
    /// <summary>
    /// The group panel's slot count. Its slots are named Slot0 to Slot3, 0-based, unlike the names
    /// that Children makes.
    /// </summary>
    const int GROUP_SLOTS = 4;

    /// <summary>
    /// Wires the hangar's social panel, the main page's friends bar and its social and group
    /// controls, the request pop-ups and the clan window. The parts that start closed are hidden in
    /// one last step, after all their children are made.
    /// </summary>
    static partial void HangarSocial(UI.SelectCharacterScreen screen)
    {
        // The social panel: the chat with its name menu and ban dialog, and the friend list whose rows open a whisper chat.
        SocialDlg social = screen.m_social;
        Button(social, "ExitBtn", social.OnPressExit);
        ChatView chat = Child<ChatView>(social, "ChatView");
        chat.m_messagePref = Prefab<MessageView>(chat.m_messagePref);
        // The true argument counts inactive children too, so a link button that already carries a
        // Text, even a hidden one, gets no second one.
        if (chat.m_messagePref.m_linkButton.GetComponentInChildren<Text>(true) == null)
        {
            Child<Text>(chat.m_messagePref.m_linkButton, "Text");
        }
        // The message prefab starts with its link button and its menu hidden.
        Hide(chat.m_messagePref.m_linkButton, chat.m_messagePref.m_menu);
        chat.m_globalChannel.onClick.AddListener(chat.OnPressGlobalChat);
        chat.m_clanChannel.onClick.AddListener(chat.OnPressClanChat);
        Button(chat, "SendBtn", chat.OnSubmitMessage);
        Button(chat, "AddToGroupBtn", chat.OnPressAddToGroup);
        // The menu's entries are moved under the menu with false, so they keep their local
        // position, rotation and scale rather than their world ones.
        chat.m_menuUserName.transform.SetParent(chat.m_menu, false);
        chat.m_inviteToClan.transform.SetParent(chat.m_menu, false);
        chat.m_inviteToClan.onClick.AddListener(chat.OnPressInviteToClan);
        chat.m_turnTo.transform.SetParent(chat.m_menu, false);
        chat.m_turnTo.onClick.AddListener(chat.OnPressTurnTo);
        Button(chat.m_menu, "AddFriendBtn", chat.OnPressInviteToFriend);
        Button(chat.m_menu, "ExitBtn", chat.OnPressExitFromMenu);
        ChatBanHammerDlg banHammer = chat.m_banHammerDlg;
        Button(banHammer, "BanHammerBtn", banHammer.OnActivateBanHammer);
        // The two ban buttons pass the ban's length as 1 and 24, the hours that their names give.
        Button(banHammer.m_buttons, "Ban1h", () => banHammer.Ban(1));
        Button(banHammer.m_buttons, "Ban24h", () => banHammer.Ban(24));
        Button(banHammer, "ExitBtn", banHammer.Exit);

        FriendList friends = Child<FriendList>(social, "FriendList");
        friends.m_friendListItemPref = Prefab<FriendListItem>(friends.m_friendListItemPref, row => row.gameObject.AddComponent<Button>().onClick.AddListener(row.OnPress));
        if (friends.m_friendListItemPref.m_chatView != null)
        {
            // A row's chat view is the panel's, set as the row is made.
            Object.DestroyImmediate(friends.m_friendListItemPref.m_chatView.gameObject);
            friends.m_friendListItemPref.m_chatView = null;
        }
        // A grid lays out the friend rows in the content.
        friends.m_content.gameObject.AddComponent<GridLayoutGroup>();
        friends.m_closeSelection.onClick.AddListener(friends.OnPressCloseSelection);
        Button(friends, "RemoveFriendBtn", friends.OnPressRemoveFriend);
        Button(friends, "InviteToBattleBtn", friends.OnPressInviteToBattle);
        UserInfoDlg userInfo = Child<UserInfoDlg>(social, "UserInfoDlg");
        userInfo.m_buttonAddFriend.gameObject.AddComponent<Button>().onClick.AddListener(userInfo.OnPressAddToFriend);
        Button(userInfo, "ExitBtn", userInfo.OnPressExit);

        // On the main page: the friends bar, the social and clan buttons, and the group panel with its slots.
        UI.FriendsDlg friendsBar = Child<UI.FriendsDlg>(screen.m_mainPage, "FriendsDlg");
        // The friends bar's list view is the whole social panel.
        friendsBar.m_listView = Replace(friendsBar.m_listView, social.transform);
        Button(friendsBar, "OpenListBtn", friendsBar.OnPressOpenList);
        ActiveIfNotReadMsg socialBtn = Child<ActiveIfNotReadMsg>(screen.m_mainPage, "SocialBtn");
        // The social button opens the panel through the screen's handler.
        socialBtn.gameObject.AddComponent<Button>().onClick.AddListener(screen.OnPressShowSocialBtn);
        Button(screen.m_mainPage, "ClansBtn", screen.OnPressOpenClansDlg);
        GroupDlg group = Child<GroupDlg>(screen.m_mainPage, "GroupDlg");
        group.m_canvasGroup = Replace(group.m_canvasGroup, group.gameObject.AddComponent<CanvasGroup>());
        group.m_arSlots = Enumerable.Range(0, GROUP_SLOTS).Select(i => Child<GroupSlot>(group, "Slot" + i)).ToArray();
        // Each slot starts with its ready state, its not-ready state and its name hidden.
        foreach (GroupSlot slot in group.m_arSlots) Hide(slot.m_stateNoReady, slot.m_stateReady, slot.m_name);
        Button(group, "ExitGroupBtn", group.OnPressExitGroup);
        screen.m_startBtn.onClick.AddListener(screen.OnPressStartBtn);
        screen.m_readyBtn.onClick.AddListener(screen.OnPressStartReady);
        // The ready and not-ready buttons share one handler.
        screen.m_notReadyBtn.onClick.AddListener(screen.OnPressStartReady);

        // The friend and group requests that pop up over the hangar.
        FriendRequestMessageBox friendRequest = Child<FriendRequestMessageBox>(screen, "FriendRequestMessageBox");
        // Each pop-up gets a CanvasGroup of its own, added to its own object, as the group panel
        // did.
        friendRequest.m_canvasGroup = Replace(friendRequest.m_canvasGroup, friendRequest.gameObject.AddComponent<CanvasGroup>());
        Button(friendRequest, "OkBtn", friendRequest.OnPressOk);
        Button(friendRequest, "CancelBtn", friendRequest.OnPressCancel);
        GroupRequestMessageBox groupRequest = Child<GroupRequestMessageBox>(screen, "GroupRequestMessageBox");
        groupRequest.m_canvasGroup = Replace(groupRequest.m_canvasGroup, groupRequest.gameObject.AddComponent<CanvasGroup>());
        Button(groupRequest, "OkBtn", groupRequest.OnPressOk);
        Button(groupRequest, "CancelBtn", groupRequest.OnPressCancel);

        // The clan window: the top clans page, my clan page with its members, and the create dialog.
        ClanDlg clans = screen.m_clansDlg.gameObject.AddComponent<ClanDlg>();
        clans.m_myClanBtn.onClick.AddListener(clans.OnPressMyClan);
        clans.m_createClanBtn.onClick.AddListener(clans.OnPressCreateClan);
        Button(clans, "TopClansBtn", clans.OnPressTopClan);
        Button(clans, "ExitBtn", clans.OnPressExit);
        TopClansView topClans = Child<TopClansView>(clans.m_topClansPage, "TopClansView");
        topClans.m_listItem = Prefab<TopClansViewItem>(topClans.m_listItem);
        // RowImage runs after Prefab, on the row prefab that the field now holds.
        RowImage(topClans.m_listItem);
        MyClanInfo myClan = Child<MyClanInfo>(clans.m_myClanPage, "MyClanInfo");
        // The kick button of each member row is wired to its own row.
        myClan.m_members.m_memListPref = Prefab<MembersListItem>(myClan.m_members.m_memListPref, row => row.m_kick.onClick.AddListener(row.OnPressKick));
        RowImage(myClan.m_members.m_memListPref);
        Button(myClan, "LeaveBtn", myClan.OnPressLeave);
        CreateClanDlg createClan = Child<CreateClanDlg>(clans, "CreateClanDlg");
        // The window's create dialog is the CreateClanDlg child found here.
        clans.m_createClanDlg = Replace(clans.m_createClanDlg, createClan.transform);
        createClan.m_group = Replace(createClan.m_group, createClan.gameObject.AddComponent<CanvasGroup>());
        Button(createClan, "CreateBtn", createClan.OnPressCreateClan);
        Button(createClan, "CancelBtn", createClan.OnPressCancel);

        // Hidden last, after their buttons and children are made: the chat menu, the ban dialog,
        // the user info, my clan page, the create dialog and its waiter.
        Hide(chat.m_menu, banHammer, userInfo, clans.m_myClanPage, createClan, createClan.m_waiter);
    }

    // The list rows tint their own Image.
    static void RowImage(Component prefab)
    {
        // Adds an Image only when the prefab has none, so a row that already has one keeps it and
        // a second call adds nothing.
        if (prefab.GetComponent<Image>() == null)
        {
            prefab.gameObject.AddComponent<Image>();
        }
    }
}
