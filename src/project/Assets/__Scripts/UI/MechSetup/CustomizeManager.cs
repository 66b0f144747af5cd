/*
 * Runs the customisation panel. On enable it loads the saved colours into both pickers and starts
 * from the owner's selected vehicle. Next and previous step through vehicle indices, wrapping
 * around the factory tank list, skip vehicles whose show_in_game is 0, and ask the owner to show a
 * preview. Save writes the vehicle and colours to LocalStorage only for VIP users; everyone else
 * gets the buy-gold dialog.
 */
using Core;
using MMO.Client.Unity.Reseption;
using UI;
using UnityEngine;

namespace UI.MechSetup
{
    public class Customize : MonoBehaviour
    {
        public ChangeColor m_primaryColor;
        public ChangeColor m_secondaryColor;

        public SelectCharacterScreen m_owner;

        private int m_startVehicelId;
        private int m_currVehicleId;
        

        public void OnEnable()
        {
            m_primaryColor.CurrColor = LocalStorage.Instance.m_primaryColor;
            m_secondaryColor.CurrColor = LocalStorage.Instance.m_secondaryColor;
            m_currVehicleId = m_startVehicelId = m_owner.SelectedVehicle;
        }

        public void OnPressNextMech(int add = 0)
        {
            // add counts the hidden vehicles already skipped. Example with 5 tanks and current 4:
            // id 5 wraps to 0; if 0 is hidden, the retry with add 1 gives 6, which wraps to 1.
            var id = m_currVehicleId + 1 + add;
            // The wrap subtracts the length only once.
            if (id >= LevelObjects.Factory.Instance.m_tanks.Length)
            {
                id -= LevelObjects.Factory.Instance.m_tanks.Length;
            }

            if (StaticDb.Instance.vehicle[id].show_in_game.Value == 0)
            {
                OnPressNextMech(add+1);
            }
            else
            {
                m_currVehicleId = id;
                m_owner.ChangePreviewTank(id);
            }
        }

        public void OnPressPrevMech(int add = 0)
        {
            // Mirrors OnPressNextMech with add going negative. Example with 5 tanks and current 0:
            // id -1 becomes 4; if 4 is hidden, add -1 gives -2, which becomes 3.
            var id = m_currVehicleId - 1 + add;
            if (id < 0)
            {
                id += LevelObjects.Factory.Instance.m_tanks.Length;
            }
            if (StaticDb.Instance.vehicle[id].show_in_game.Value == 0)
            {
                OnPressPrevMech(add-1);
            }
            else
            {
                m_currVehicleId = id;
                m_owner.ChangePreviewTank(id);
            }
        }

        public void OnPressSave()
        {
            // Non-VIP users can browse and preview but are sent to the buy-gold dialog instead of
            // saving.
            if (Rc.Instance.IsVip)
            {
                LocalStorage.Instance.m_selectedMech = m_currVehicleId;
                LocalStorage.Instance.m_primaryColor = m_primaryColor.CurrColor;
                LocalStorage.Instance.m_secondaryColor = m_secondaryColor.CurrColor;
                LocalStorage.Instance.Save();
                
                m_owner.OnPressBack();
            }
            else
            {
                m_owner.OnPressShowBuyGoldsDlg();
            }
        }
    }
}
