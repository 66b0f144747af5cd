/*
 * Drives the hangar's loadout picker and arsenal upgrades through the running client against the
 * test server from ServerTest. Each test opens the hangar with Play.Hangar, then clicks scene
 * paths or calls UI handlers directly, and waits for server round trips with Play.Until. The
 * constructor seeds the locally stored slot ids before each test, and Slot reads the picked weapon
 * back from the UI. Assertions check the screen, LocalStorage and the server-backed account
 * together. The balances asserted follow from a new account's 50 money and 1000 golds and from the
 * server's prices.
 */
using System;
using System.Linq;
using Core;
using Core.Weapon;
using GameServer;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using Reseption;
using UI;
using UI.Arsenal;
using UI.MechSetup;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class LoadoutTests : ServerTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from this array: one
        /// entry holds 999, an id matching no weapon of the account, and the rest hold -1.
        /// </summary>
        public LoadoutTests()
        {
            LocalStorage.Instance.m_mechSlots = new[] { -1, 999, -1, -1, -1, -1, -1 };
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns inactive objects, so the slot is found even
        /// while its panel is hidden. First throws when no slot of that type exists, which fails
        /// the test.
        /// </summary>
        static UI.MechSetup.WeaponSlot Slot(ESlotType type)
        {
            return Resources.FindObjectsOfTypeAll(typeof(UI.MechSetup.WeaponSlot)).Cast<UI.MechSetup.WeaponSlot>().First(s => s.m_slotType == type);
        }

        [Fact]
        public void LoadoutShowsTheMechWithAnOwnedWeaponInEachSlotAndClosesBackToTheMainPage()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_mainPage/BuyWeaponsBtn");
            SetupWeapons loadout = Object.FindObjectOfType<SetupWeapons>();
            // The loadout opens on the default vehicle, with the mech model parented under the
            // screen's pivot.
            Assert.Equal(LocalStorage.DEF_VEHICLE, loadout.CurrMechId);
            Assert.Equal(loadout.m_pivot, loadout.Mech.transform.parent);
            // The saved pistol id is unknown, so the slot takes the pistol the account owns, and keeps it.
            Assert.Equal(1, Slot(ESlotType.PISTOL).WeaponDbId);
            Assert.Equal("Pistol", Slot(ESlotType.PISTOL).m_name.text);
            Assert.Equal(1, LocalStorage.Instance.m_mechSlots[(int)ESlotType.PISTOL]);
            // Besides the UI slot, the mech's own pistol mount must hold a spawned WeaponView, so
            // the weapon shows on the model.
            Core.Weapon.WeaponSlot mount = loadout.Mech.m_weaponSlots.First(s => s.m_type == ESlotType.PISTOL);
            Assert.NotNull(mount.GetComponentInChildren<WeaponView>());

            // Back hides the loadout, destroys the mech (Unity's overloaded == makes a destroyed
            // object equal null), and shows the main page again.
            Play.Click("SelectCharacterScreen/Loadout/m_buttonsPanel/BackBtn");
            Assert.True(!loadout.gameObject.activeSelf && loadout.Mech == null && screen.m_mainPage.gameObject.activeSelf);
        }

        [Fact]
        public void PickerListsTheSlotsWeaponsByPriceAndBuysTheCentredOne()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            Play.Click("SelectCharacterScreen/m_mainPage/BuyWeaponsBtn");
            // Clicking the PISTOL slot opens the picker for that slot type.
            Play.Click("SelectCharacterScreen/Loadout/AnimFade/PISTOL");
            SelectSlotWeapon picker = Object.FindObjectOfType<SelectSlotWeapon>();
            WeaponsListItem[] items = picker.m_content.GetComponentsInChildren<WeaponsListItem>();
            // The rows are ordered by price, so the owned Pistol comes first; the second row, not
            // yet owned, has a black icon.
            Assert.Equal(new[] { "Pistol", "Sawed-off shotgun", "Revolver" }, items.Select(i => i.m_name.text));
            Assert.Equal(Color.black, items[1].m_icon.color);

            // Centring a row previews it in the slot and the info view (300 damage) without
            // saving: the stored slot id stays 1 until the choice is confirmed.
            Play.Click(items[1]);
            Play.Frames(1);
            Assert.Equal(9, Slot(ESlotType.PISTOL).WeaponDbId);
            Assert.Equal("Sawed-off shotgun", picker.m_infoView.m_name.text);
            Assert.Equal("300", picker.m_infoView.m_params.First(p => p.m_type == ParamInfo.EParamType.DAMAGE).m_value.text);
            Assert.Equal(1, LocalStorage.Instance.m_mechSlots[(int)ESlotType.PISTOL]);

            // Buying takes 30 of the new account's 50 money, leaving 20, and the buy button hides
            // once the server confirms ownership.
            picker.m_infoView.OnPressTryBuy();
            Assert.True(Play.Until(() => RcClient.Instance.Rc.IsHaveWeapon(9)));
            Assert.Equal(20, RcClient.Instance.Rc.Money);
            Assert.True(Play.Until(() => !picker.m_infoView.m_buyBtn.gameObject.activeSelf));

            // Row 0 is centred again and confirmed before AUTO1 opens. Its Machine gun row is
            // found by name, and with only 20 money its purchase opens the coins dialog.
            picker.OnClickVehicleList(0);
            Play.Frames(1);
            Play.Click("SelectCharacterScreen/Loadout/SelectSlotWeapon/m_selectBtn");
            Play.Click("SelectCharacterScreen/Loadout/AnimFade/AUTO1");
            items = picker.m_content.GetComponentsInChildren<WeaponsListItem>();
            picker.OnClickVehicleList(Array.FindIndex(items, i => i.m_name.text == "Machine gun"));
            Play.Frames(1);
            picker.m_infoView.OnPressTryBuy();
            Assert.NotNull(screen.GetComponentInChildren<BuyCoinsDlg>());

            // Reconnecting reloads the account from the server, which shows the purchase was
            // stored there and not only on the client.
            RcClient.Instance.Disconnect();
            Play.Hangar(m_server);
            Assert.True(RcClient.Instance.Rc.IsHaveWeapon(9));
        }

        [Fact]
        public void ArsenalUpgradeCountsDownRefusesASecondOneAndEndsForMoney()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            screen.OnPressArsenal();
            UpgradeInfoView upgrade = screen.m_arsenal.m_upgradeView;
            // Starting costs 100 golds, so 1000 golds become 900 once the upgrade is active.
            Assert.Equal("100", upgrade.m_startPrice.text);
            upgrade.PressStartUpgrade();
            Assert.True(Play.Until(() => RcClient.Instance.Rc.ActiveUpgrade != null));
            Play.Frames(40);
            // The countdown shows minutes and seconds and has already dropped below the full
            // duration.
            Assert.Equal("4:59", upgrade.m_time.text);
            Assert.Equal(900, RcClient.Instance.Rc.Golds);

            int errorCode = -1;
            // A second start, sent straight through the operation and not through the UI, is
            // refused with ERR_UPGRADE_RUNS while one upgrade runs. errorCode starts at -1 so
            // Until can tell when the response arrived.
            Cl2Rc_TryStartUpgrade.SendRequest(RcClient.Instance.Rc, MMO.Common.Operations.EUpgradeType.Cannon, screen.SelectedVehicle, false,
                (handler, ret) => errorCode = ((Cl2Rc_TryStartUpgrade.Handler)handler).Response.m_iErrorCode);
            Assert.True(Play.Until(() => errorCode != -1));
            Assert.Equal(Cl2Rc_TryStartUpgrade.ERR_UPGRADE_RUNS, errorCode);

            // Finishing early is paid in money: 50 becomes 45. The first upgrade row then shows
            // level 1 of 5.
            upgrade.PressEndUpgrade();
            Assert.True(Play.Until(() => RcClient.Instance.Rc.ActiveUpgrade == null));
            Assert.Equal(45, RcClient.Instance.Rc.Money);
            Assert.True(Play.Until(() => screen.m_arsenal.m_arUpgradesView[0].m_levelsCount.text == "1/5"));
        }

        [Fact]
        public void ArsenalEndNowRightAfterTheStartChecksTheRunningUpgradesPrice()
        {
            SelectCharacterScreen screen = Play.Hangar(m_server);
            // Buying parachute 3 spends all 50 money. The instant end that follows can't be paid,
            // so it opens the coins dialog.
            screen.OnOpenGarage();
            Play.Frames(2);
            screen.m_garage.OnPressOpenParachutes();
            screen.m_garage.OnPressSelectParachute(3);
            screen.m_garage.OnPressBuyVehicle();
            Assert.True(Play.Until(() => RcClient.Instance.Rc.Money == 0));
            screen.OnPressBack();
            screen.OnPressArsenal();
            UpgradeInfoView upgrade = screen.m_arsenal.m_upgradeView;
            upgrade.PressStartUpgrade();
            Assert.True(Play.Until(() => RcClient.Instance.Rc.ActiveUpgrade != null));
            upgrade.PressEndUpgrade();
            Assert.NotNull(screen.GetComponentInChildren<BuyCoinsDlg>());
        }
    }
}
