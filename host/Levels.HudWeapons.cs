// The battle HUD's weapons and dialogs: in the in-game GUI, the weapons lying in reach as slots to pick up, the player's
// weapon slots (ammo, cooldown, drop button), the active weapon's icon and the hp bar, the sniper auto-aim bar; the kill
// feed with its row prefab, the respawn countdown, the battle menu with its options prefab and buttons, the support
// button, and the HUD's reload and menu buttons; the damage flash and the hit marker start hidden. The weapons lying in
// the level take the players' pick-up zone, on "Ignore Raycast" as the level's other triggers.
using System.Linq;
using Core.Weapon;
using UnityEngine;
using UnityEngine.UI;

public static partial class Levels
{
    static void BattleHudWeapons(Rules.GameRules rules)
    {
        UI.Battle.BattleUi hud = rules.m_canvas;
        Transform gui = hud.m_inGameGui;
        // A slot for each weapon lying in reach, pressed to pick it up.
        UI.ActivePickUpView pickUps = Child<UI.ActivePickUpView>(gui, "ActivePickUpView");
        pickUps.m_slots = Enumerable.Range(0, 3).Select(i =>
        {
            UI.ActivePickUpViewSlot slot = Child<UI.ActivePickUpViewSlot>(pickUps, "Slot" + i);
            slot.gameObject.AddComponent<Button>().onClick.AddListener(slot.OnPressPickUp);
            return slot;
        }).ToArray();
        // The player's slot of each kind: pressed to take its weapon, with the drop button.
        foreach (ESlotType type in new[] { ESlotType.MELEE, ESlotType.PISTOL, ESlotType.AUTO1, ESlotType.AUTO2, ESlotType.GRENADE })
        {
            UI.LocalPlayerWeaponSlot slot = Child<UI.LocalPlayerWeaponSlot>(gui, "WeaponSlot" + type);
            slot.m_type = type;
            slot.gameObject.AddComponent<Button>().onClick.AddListener(slot.OnActivate);
            slot.m_dropWeapon.onClick.AddListener(slot.DropWeapon);
        }
        Child<UI.LocalPLayerActiveSlotView>(gui, "ActiveSlot");
        // The sniper's auto-aim progress, in the sniper reticle, which shows while a zoomed weapon is in hand.
        Child<UI.SniperAutoAttackIndicator>(hud.m_sniperReticle, "SniperAutoAttack");
        Child<UI.LocalPlayerHpBar>(gui, "HpBar");
        Button(gui, "ReloadBtn", hud.OnPressReload);
        Button(gui, "MenuBtn", hud.OnShowBattleMenu);

        UI.KillList kills = Child<UI.KillList>(hud, "KillList");
        kills.m_cellPref = Prefab<UI.KillListElement>(kills.m_cellPref);
        UI.BattleMenuDlg menu = hud.m_battleMenu;
        menu.m_optionsDlgPref = Prefab<UI.OptionsDlg>(menu.m_optionsDlgPref, OptionsLists).transform;
        Button(menu, "OptionsBtn", menu.OnShowOptionsDlg);
        Button(menu, "OkBtn", menu.OnPressOk);
        Button(menu, "ExitBtn", menu.OnPressExitGame);
        Child<Button>(menu, "SupportBtn").gameObject.AddComponent<UI.Buttons.Support>();
        Hide(menu, hud.m_respTimeDlg, hud.m_sniperReticle, hud.m_blood, hud.m_bloodTarget);

        // The pick-up zone of a weapon lying in the level, well inside the server's reach.
        LevelObjects.Weapon loot = LevelObjects.Factory.Instance.m_weaponInLevelView;
        if (loot.GetComponent<SphereCollider>() == null)
        {
            SphereCollider zone = loot.gameObject.AddComponent<SphereCollider>();
            zone.isTrigger = true;
            zone.radius = 3f;
            loot.gameObject.layer = 2;
        }
    }
}
