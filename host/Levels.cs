// The host's level table: each level name that the code loads, with the root components of that level and what its
// scene sets that a blank placeholder can't: pages and dialogs that start hidden, prefabs that carry their component.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Weapon;
using MMO.Common.Operations;
using UI.Arsenal;
using UI.MechSetup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EWeaponSlotType = MMO.DbProxy.StaticData.EWeaponSlotType;
using Object = UnityEngine.Object;

public static partial class Levels
{
    /// <summary>
    /// Each name the host may load, mapped to the action that builds it; MechAngar and
    /// SelectCharacter both build the hangar, and each battle map passes its own name to
    /// BattleLevel.
    /// </summary>
    static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>
    {
        { "Start", () => Root<UI.StartScreen>() },
        { "MechAngar", Hangar },
        { "SelectCharacter", Hangar },
        { "SaleRoom", SaleRoom },
        { "Lobby", Lobby },
        { "Map", () => BattleLevel("Map") },
        { "Map2", () => BattleLevel("Map2") },
        { "MapDomination", () => BattleLevel("MapDomination") },
        { "MapDestroyBase", () => BattleLevel("MapDestroyBase") },
        { "HexGrid", HexGrid },
    };

    /// <summary>
    /// Program hands this to EngineLoop as its level builder. An unknown name is only reported:
    /// nothing is built and nothing is thrown.
    /// </summary>
    public static void Build(string name)
    {
        Console.WriteLine("host: level " + name);
        Action build;
        if (!s_levels.TryGetValue(name, out build))
        {
            Console.WriteLine("host: no level named " + name);
            return;
        }
        build();
    }

    /// <summary>
    /// A new top-level object named after T, holding one T; Program's show command lists it at
    /// depth 0.
    /// </summary>
    static T Root<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    /// <summary>
    /// Parented with worldPositionStays false, so the child keeps a zero local position under its
    /// parent; the name is what Program's command paths look it up by.
    /// </summary>
    static T Child<T>(Component parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    // A button whose click runs these handlers, as the scene wires them.
    static void Button(Component parent, string name, params UnityAction[] onClick)
    {
        Button button = Child<Button>(parent, name);
        // Listeners run in the order given. BuyWeaponsBtn runs the screen's handler before showing
        // the loadout, and BackBtn hides the loadout before the screen's back handler runs.
        foreach (UnityAction action in onClick) button.onClick.AddListener(action);
    }

    // What the scene holds in place of a blank placeholder.
    static T Replace<T>(Component placeholder, T with)
    {
        // DestroyImmediate removes the placeholder now rather than at the end of the frame, and
        // the caller stores the returned object in the field the placeholder held.
        Object.DestroyImmediate(placeholder.gameObject);
        return with;
    }

    /// <summary>
    /// Prefabs whose wiring has already run; static, so it outlives each level build.
    /// </summary>
    static readonly HashSet<Object> s_wired = new HashSet<Object>();

    // A prefab carrying T, in place of the scene's blank placeholder. What the prefab wires is wired once, as the loaded
    // prefab is kept from level to level.
    static T Prefab<T>(Component placeholder, Action<T> wire = null) where T : Component
    {
        // The prefab is loaded from Resources by T's name. HashSet.Add returns false for a prefab
        // already in the set, so building the hangar twice runs wire once, and the list row prefab
        // does not get a second Button.
        T prefab = Replace(placeholder, Resources.Load<T>(typeof(T).Name));
        if (wire != null && s_wired.Add(prefab)) wire(prefab);
        return prefab;
    }

    static void Hide(params Component[] objects)
    {
        // Deactivating the objects keeps them out of Program's find and show, which reach only
        // active objects, until a handler shows them again.
        foreach (Component c in objects) c.gameObject.SetActive(false);
    }

    // The hangar's social screens: chat, friends, groups and clans.
    static partial void HangarSocial(UI.SelectCharacterScreen screen);

    static void Hangar()
    {
        UI.SelectCharacterScreen screen = Root<UI.SelectCharacterScreen>();
        screen.m_garagePage = Replace(screen.m_garagePage, screen.m_garage.transform);
        // Only the options dialog is wired, by OptionsLists; the coin dialogs below load the same
        // BuyCoinsDlg resource with nothing to wire.
        screen.m_optionsDlgPref = Prefab<UI.OptionsDlg>(screen.m_optionsDlgPref, OptionsLists).transform;
        screen.m_buyGoldsDlgPref = Prefab<UI.BuyCoinsDlg>(screen.m_buyGoldsDlgPref);
        screen.m_garage.m_buyMoneyDlgPref = Prefab<UI.BuyCoinsDlg>(screen.m_garage.m_buyMoneyDlgPref).transform;
        // The parachute object gets the MeshRenderer that a blank object lacks.
        screen.m_garage.m_parachute.gameObject.AddComponent<MeshRenderer>();
        screen.m_garage.m_btnSkins.onClick.AddListener(screen.m_garage.OnPressOpenSkins);
        screen.m_garage.m_btnHats.onClick.AddListener(screen.m_garage.OnPressOpenHats);
        screen.m_garage.m_btnParachutes.onClick.AddListener(screen.m_garage.OnPressOpenParachutes);
        Customize customize = Root<Customize>();
        customize.m_secondaryColor = Child<UI.ChangeColor>(customize, "m_secondaryColor");

        SetupWeapons loadout = Loadout(screen);
        Button(screen.m_mainPage, "BuyWeaponsBtn", screen.OnPressOpenBuyWeapons, () => loadout.gameObject.SetActive(true));
        Button(loadout.m_buttonsPanel, "BackBtn", () => loadout.gameObject.SetActive(false), screen.OnPressBack);

        // The arsenal's five upgrade tabs.
        ArsenalView arsenal = screen.m_arsenal;
        // One tab per EUpgradeType value, in the order Enum.GetValues returns, each named after
        // its value and given its type.
        arsenal.m_arUpgradesView = Enum.GetValues(typeof(EUpgradeType)).Cast<EUpgradeType>().Select(type =>
        {
            UpgradeSelectView tab = Child<UpgradeSelectView>(arsenal, type.ToString());
            tab.m_eType = type;
            return tab;
        }).ToArray();
        // The upgrade view's coin dialog is the same BuyCoinsDlg resource as the screen's and the
        // garage's.
        arsenal.m_upgradeView.m_buyMoneyDlgPref = Prefab<UI.BuyCoinsDlg>(arsenal.m_upgradeView.m_buyMoneyDlgPref).transform;
        arsenal.m_upgradeView.m_buttonStartUpgrade.onClick.AddListener(arsenal.m_upgradeView.PressStartUpgrade);
        arsenal.m_upgradeView.m_buttonEndNow.onClick.AddListener(arsenal.m_upgradeView.PressEndUpgrade);
        HangarSocial(screen);
        HangarMoney(screen);
        HangarOptions(screen);
        HangarCustomGame(screen);
        HangarCamera(screen);
        // Hidden last, after everything under them is built and wired; the loadout is shown again
        // by BuyWeaponsBtn.
        Hide(screen.m_arsenal, screen.m_garage, screen.m_social, screen.m_changeNameDlg, screen.m_socialDlg, screen.m_rateUsDlg,
            screen.m_customGameDlg, screen.m_clansDlg, screen.m_ourAdsBanner, screen.m_serverQuestionDlg, screen.m_readyBtn, screen.m_notReadyBtn,
            loadout);
    }

    // The loadout page, with a weapon slot of each kind and the weapon picker's rows.
    static SetupWeapons Loadout(Component parent)
    {
        SetupWeapons loadout = Child<SetupWeapons>(parent, "Loadout");
        // Each view slot kind is paired with its static-data slot type, with AUTO1 mapping to
        // AUTO; each slot is named after its view kind, e.g. MELEE.
        foreach (KeyValuePair<ESlotType, EWeaponSlotType> kind in new Dictionary<ESlotType, EWeaponSlotType> {
            { ESlotType.MELEE, EWeaponSlotType.MELEE }, { ESlotType.PISTOL, EWeaponSlotType.PISTOL },
            { ESlotType.AUTO1, EWeaponSlotType.AUTO }, { ESlotType.GRENADE, EWeaponSlotType.GRENADE } })
        {
            UI.MechSetup.WeaponSlot slot = Child<UI.MechSetup.WeaponSlot>(loadout.m_slotRoot, kind.Key.ToString());
            slot.m_slotType = kind.Key;
            slot.m_weaponSlotType = kind.Value;
            // The slot object gets a Button so that a click reaches OnPressChange.
            slot.gameObject.AddComponent<Button>().onClick.AddListener(slot.OnPressChange);
        }
        SelectSlotWeapon picker = loadout.m_selectWeapon;
        // Pressing select closes the picker first, then tells the loadout that its slot dialog
        // closed.
        picker.m_selectBtn.onClick.AddListener(picker.OnPressClose);
        picker.m_selectBtn.onClick.AddListener(loadout.OnCloseChangeSlotDlg);
        picker.m_infoView.m_buyBtn.onClick.AddListener(picker.m_infoView.OnPressTryBuy);
        // The row wiring goes through Prefab, so the row prefab gets exactly one Button however
        // many times the hangar is built.
        picker.m_itemPref = Prefab<WeaponsListItem>(picker.m_itemPref, row => row.gameObject.AddComponent<Button>().onClick.AddListener(row.OnPressToItem));
        // One parameter row per EParamType; the same Text child serves as the row's object and as
        // its value text.
        picker.m_infoView.m_params = Enum.GetValues(typeof(ParamInfo.EParamType)).Cast<ParamInfo.EParamType>().Select(type =>
        {
            Text value = Child<Text>(picker.m_infoView, type.ToString());
            return new ParamInfo { m_type = type, m_obj = value.transform, m_value = value };
        }).ToArray();
        return loadout;
    }
}
