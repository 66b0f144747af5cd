// The host's level table: the hangar's options, controls, name, profile, language and top list.
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;

public static partial class Levels
{
    static void HangarOptions(SelectCharacterScreen screen)
    {
        // The options dialog prefab, and its controls page with a panel for each scheme.
        OptionsDlg options = Prefab<OptionsDlg>(Child<OptionsDlg>(screen, "placeholder"), OptionsLists);
        ControlSelector controls = Child<ControlSelector>(options, "Controls");
        controls.m_arButtons = new[] { Child<Button>(controls, "Scheme0"), Child<Button>(controls, "Scheme1") };
        for (int i = 0; i < controls.m_arButtons.Length; i++)
        {
            // id copies i for the lambda alone. A for loop shares one i, so without the copy both
            // buttons would call OnSelect(2); with it, Scheme0 selects 0 and Scheme1 selects 1.
            // The panel's id below reads i at once and needs no copy.
            int id = i;
            controls.m_arButtons[i].onClick.AddListener(() => controls.OnSelect(id));
            Child<ControlsPanel>(controls, "Panel" + i).m_iId = i;
        }
        // The OptionsBtn component goes onto the same object as the header's OptionsBtn Button.
        OptionsBtn optionsBtn = Child<Button>(screen.m_header, "OptionsBtn").gameObject.AddComponent<OptionsBtn>();
        optionsBtn.m_options = Replace(optionsBtn.m_options, options);

        // The name dialog, and the profile that opens it.
        ChangeNameDlg changeName = screen.m_changeNameDlg.gameObject.AddComponent<ChangeNameDlg>();
        changeName.m_buttonOk.onClick.AddListener(changeName.OnPressOk);
        // Cancel closes through the screen's own handler, while Ok goes to the dialog.
        changeName.m_buttonCancel.onClick.AddListener(screen.OnCloseChangeNameDlg);
        UserProfileDlg profile = Child<UserProfileDlg>(screen, "UserProfileDlg");
        profile.m_accountListPref = Prefab<Button>(profile.m_accountListPref);
        Child<Text>(profile.m_accountListPref, "Text");
        Button(screen.m_header, "ProfileBtn", () => profile.gameObject.SetActive(true));
        Hide(profile, profile.m_selectAccountDlg, profile.m_googleOk);

        // The language chooser, and a title that the language changes.
        ButtonSelectLanguage language = Child<Button>(screen.m_header, "LanguageBtn").gameObject.AddComponent<ButtonSelectLanguage>();
        // Each language is paired with the child named by its enum value, so RU finds the child
        // "RU"; the array keeps the order EN, RU, PL.
        language.m_arLanguages = new[] { ELanguage.EN, ELanguage.RU, ELanguage.PL }
            .Select(l => new LanguageContentView { m_eName = l, m_view = Child<RectTransform>(language, l.ToString()) }).ToArray();
        Hide(language.m_selectDlg);
        Child<Text>(screen.m_header, "Title").gameObject.AddComponent<LocalizedText>().m_strKey = "UPGRADE_NAME_Armor";

        Child<ShowIfVip>(screen.m_header, "Vip");
        Child<Button>(screen.m_header, "ShareBtn").gameObject.AddComponent<SharedBtn>();
        Child<Button>(screen.m_header, "SupportBtn").gameObject.AddComponent<UI.Buttons.Support>();

        Child<MessageBox>(screen.m_mainPage, "Messages");

        TopPlayerView top = Child<TopPlayerView>(screen.m_mainPage, "TopPlayers");
        // Both lists are 1-based by name and 0-based in the array: Top1 lands at index 0 and Near3
        // at index 2.
        top.m_itemsTop5 = Enumerable.Range(1, 5).Select(i => Child<TopPlayerViewItem>(top, "Top" + i)).ToArray();
        top.m_itemsMyPos = Enumerable.Range(1, 3).Select(i => Child<TopPlayerViewItem>(top, "Near" + i)).ToArray();
    }

    // The options dialog's lists with their choices, each list and the slider wired to its handler.
    static void OptionsLists(OptionsDlg options)
    {
        foreach (Dropdown list in new[] { options.m_renderQualityList, options.m_soundList, options.m_autoAttackList, options.m_maxDistList })
        {
            // Each of the four lists gets the same three choices appended, so its handler receives
            // an index from 0 to 2.
            list.AddOptions(new List<string> { "0", "1", "2" });
        }
        options.m_renderQualityList.onValueChanged.AddListener(options.OnSelectRenderQuality);
        options.m_soundList.onValueChanged.AddListener(options.OnSelectSound);
        options.m_autoAttackList.onValueChanged.AddListener(options.OnSelectAutoAttack);
        options.m_maxDistList.onValueChanged.AddListener(options.OnSelectMaxList);
        // The slider's float is scaled to a whole number by truncation: 0.456 gives 45, and 1
        // gives 100.
        options.m_sens.onValueChanged.AddListener(value => options.OnSelectSens((int)(value * 100f)));
    }
}
