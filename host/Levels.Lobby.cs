// The host's level table: the way into a battle. The matchmaking lobby with its briefing slides, the hangar's
// custom-game dialog. The battle levels that the server sends the players to are in Levels.Battle.cs.
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;

public static partial class Levels
{
    const int BRIFING_SLIDES = 3;

    static void Lobby()
    {
        UI.Lobby lobby = Root<UI.Lobby>();
        BrifingScreen brifing = Child<BrifingScreen>(lobby, "BrifingScreen");
        brifing.m_arSlides = Children(brifing, "Slide", BRIFING_SLIDES);
        Hide(brifing.m_arSlides.Skip(1).ToArray());
        Button(brifing, "PrevBtn", brifing.OnPressPrev);
        Button(brifing, "NextBtn", brifing.OnPressNext);
    }

    // The custom-game dialog on the hangar: the open rooms' page with the row prefab, the new game's page, and the
    // password prompt of a private room.
    static void HangarCustomGame(SelectCharacterScreen screen)
    {
        CustomGameDlg dlg = screen.m_customGameDlg.gameObject.AddComponent<CustomGameDlg>();
        Button(screen.m_mainPage, "CustomGameBtn", screen.OnPressOpenCustomGameDlg);

        dlg.m_gameListItemPref = Prefab<GameListItem>(dlg.m_gameListItemPref, row => row.gameObject.AddComponent<Button>().onClick.AddListener(row.OnPressJoin));
        dlg.m_gameList.SetParent(dlg.m_selectGamePage, false);
        dlg.m_gameListLocker.SetParent(dlg.m_selectGamePage, false);
        Button(dlg.m_selectGamePage, "RefreshBtn", dlg.OnPressRefrashList);
        Button(dlg.m_selectGamePage, "CreateNewGameBtn", dlg.OnPressCreateNewGame);
        Button(dlg.m_selectGamePage, "ExitBtn", dlg.OnPressExit);

        foreach (Component field in new Component[] { dlg.m_cgMaxPlayers, dlg.m_cgRegion, dlg.m_cgIsPrivateGame, dlg.m_cgPassword })
        {
            field.transform.SetParent(dlg.m_createGamePage, false);
        }
        dlg.m_cgMaxPlayers.AddOptions(new List<string> { "4", "6", "8", "10" });
        dlg.m_cgMaxPlayers.value = 3;
        // A click on the toggle flips it, as the pointer does; the password is typed only for a private game.
        dlg.m_cgIsPrivateGame.gameObject.AddComponent<Button>().onClick.AddListener(() => dlg.m_cgIsPrivateGame.OnPointerClick(null));
        dlg.m_cgIsPrivateGame.onValueChanged.AddListener(isOn => dlg.OnPressTogglePrivateGame());
        dlg.m_cgPassword.interactable = false;
        Button(dlg.m_createGamePage, "CreateBtn", dlg.OnPressCreateGame);
        Button(dlg.m_createGamePage, "BackBtn", dlg.OnPressBack2GameList);

        dlg.m_password.transform.SetParent(dlg.m_enterPasswordDlg, false);
        Button(dlg.m_enterPasswordDlg, "OkBtn", dlg.OnPressOkPasswordDlg);
        Button(dlg.m_enterPasswordDlg, "CancelBtn", dlg.OnPressCancelPasswordDlg);
        Hide(dlg.m_createGamePage, dlg.m_dlgLocker, dlg.m_enterPasswordDlg);
    }
}
