/*
 * Runs the loadout screen with a mech preview and its weapon slots. OnEnable creates a new
 * colorizing material, using default colours for non-VIP users and saved colours for VIP users,
 * then calls SelectMech. SelectMech builds the tank preview under m_pivot, sets up the slots,
 * applies the material and saves the choice. Picking a slot hides the slot panel and opens
 * SelectSlotWeapon, and closing the picker shows the panel again. OnPressSpawn sends the vehicle,
 * each slot's weapon and a spawn request, and an OK reply hides the screen. OnDisable removes the
 * preview and shows the owner's view again.
 */
using System.Collections.Generic;
using Assets.MMO;
using Core;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Client.Unity.Operations;
using MMO.Client.Unity.Reseption;
using MMO.Common;
using UnityEngine;
using UnityEngine.Advertisements;
using Utils;
using Utils.UiAnim;

namespace UI.MechSetup
{
    public class SetupWeapons : MonoBehaviour
    {
        public AnimFade m_slotRoot;
        public SelectSlotWeapon m_selectWeapon;
        public Transform m_pivot;
        public Camera m_renderCamera;
        public Transform m_buttonsPanel;
        public AnimPos m_mechView;
        public SelectCharacterScreen m_selectCharScreen;

        public Material MechMaterial
        {
            get { return m_colorizeMaterial; }
        }


        /// <summary>
        /// Filled from the children of m_slotRoot in each SelectMech call; OnPressSpawn walks it.
        /// </summary>
        WeaponSlot[] m_slots;

        public TankView Mech
        {
            get { return m_mech; }
        }
        public int CurrMechId
        {
            get; set;
        }
        TankView m_mech;

        UnityEngine.Material m_colorizeMaterial;

        public void OnPressChangeSlot(WeaponSlot slot)
        {
            // Ignores slot clicks while the weapon picker is already open.
            if (m_selectWeapon.gameObject.activeInHierarchy)
            {
                return;
            }

            if (m_mechView != null)
            {
                // Plays the mech view animation forward here and reversed in OnCloseChangeSlotDlg.
                m_mechView.m_reverse = false;
                m_mechView.Play();    
            }
            
            m_slotRoot.gameObject.SetActive(false);
            if (m_buttonsPanel != null)
            {
                m_buttonsPanel.gameObject.SetActive(false);
            }
            m_selectWeapon.gameObject.SetActive(true);
            m_selectWeapon.BeginChangeSlot(slot);

        }

        /// <summary>
        /// Leaves m_selectWeapon as it is; SelectSlotWeapon.OnPressClose is what hides it.
        /// </summary>
        public void OnCloseChangeSlotDlg()
        {
            if (m_mechView != null)
            {
                m_mechView.m_reverse = true;
                m_mechView.Play();
            }

            m_slotRoot.gameObject.SetActive(true);
            if (m_buttonsPanel != null)
            {
                m_buttonsPanel.gameObject.SetActive(true);
            }
        }

        public void OnPressSpawn()
        {
            // Sent in this order: vehicle change, one equip per slot, then spawn; only the spawn
            // request has a reply handler.
            Cl2Sv_TryChangeVehicle.SendRequest(Core.Game.Instance.NetGame, CurrMechId, LocalStorage.Instance.m_primaryColor,
                LocalStorage.Instance.m_secondaryColor);
            foreach (var slot in m_slots)
            {
                Cl2Sv_EquipWeapon.SendRequest(Core.Game.Instance.NetGame,slot.WeaponDbId, (int)slot.m_slotType);
            }
            Cl2Sv_TrySpawn.SendRequest(Core.Game.Instance.NetGame, Responce_TrySpawn);
            foreach (var slot in m_slots)
            {
                // Logs each equipped weapon's name, looked up in StaticDb by the slot's weapon id.
                Fabric.Answers.Answers.LogCustom("UseWeapon", new Dictionary<string, object> { {"name", StaticDb.Instance.weapon[slot.WeaponDbId].name.Value } } );
            }
        }

        void Responce_TrySpawn(IOperationHandler handler, EOpRet retCode)
        {
            if (retCode == EOpRet.OK)
                gameObject.SetActive(false);
        }

        public void SelectMech(int id)
        {
            CurrMechId = id;
            if (m_mech != null)
            {
                // Destroys the previous preview so only one mech exists under m_pivot.
                Destroy(m_mech.gameObject);
                m_mech = null;
            }

            if (m_selectCharScreen != null)
            {
                // Hides the owner screen's vehicle preview while this one is shown; OnDisable
                // shows it again.
                m_selectCharScreen.CurrVehicleView.gameObject.SetActive(false);
            }

            m_mech = Instantiate(Factory.Instance.m_tanks[id]);
            
            m_mech.transform.SetParent(m_pivot, false);
            m_mech.transform.localPosition = Vector3.zero;
            m_mech.transform.localRotation = Quaternion.identity;
            // Slots are found under m_slotRoot, not on the mech, and are set up again on every
            // call.
            m_slots = m_slotRoot.gameObject.GetComponentsInChildren<WeaponSlot>();
            foreach (var slot in m_slots)
            {
                slot.Init(this);
            }
            UpdateMechColors();
            LocalStorage.Instance.m_selectedMech = id;
            LocalStorage.Instance.Save();
        }

        public void UpdateMechColors()
        {
            // All renderers share the one material, so changing its colours recolours the whole
            // mech; Mech must already exist.
            var renderers = Mech.GetComponentsInChildren<MeshRenderer>();
            foreach (var r in renderers)
            {
                r.material = m_colorizeMaterial;
            }
        }

        void OnEnable()
        {
            m_slotRoot.gameObject.SetActive(true);
            m_selectWeapon.gameObject.SetActive(false);
            if (m_colorizeMaterial != null)
            {
                // OnEnable can run again through OnPressBackFromSlot, and a material made with new
                // isn't freed automatically, so the old one is destroyed first.
                Destroy(m_colorizeMaterial);
            }
            m_colorizeMaterial = new Material(Shader.Find("VC_Standard_Spec"));

            // Non-VIP users always get the default colours, and the default vehicle when there is
            // no owner screen, whatever is saved.
            if (Rc.Instance.IsVip == false)
            {
                m_colorizeMaterial.SetColor("_FirstColor", LocalStorage.DEF_PRIMARY);
                m_colorizeMaterial.SetColor("_SecondColor", LocalStorage.DEF_SECONDARY);

                if (m_selectCharScreen != null)
                {
                    SelectMech(m_selectCharScreen.SelectedVehicle);
                }
                else
                {
                    SelectMech(LocalStorage.DEF_VEHICLE);
                }
            }
            else
            {
                m_colorizeMaterial.SetColor("_FirstColor", LocalStorage.Instance.m_primaryColor);
                m_colorizeMaterial.SetColor("_SecondColor", LocalStorage.Instance.m_secondaryColor);

                if (m_selectCharScreen != null)
                {
                    SelectMech(m_selectCharScreen.SelectedVehicle);
                }
                else
                {
                    SelectMech(LocalStorage.Instance.m_selectedMech);
                }
            }

            m_selectWeapon.gameObject.SetActive(false);

            

            if (m_renderCamera != null)
            {

                // Detaches the camera and resets its scale and position; because it's no longer a
                // child, OnDestroy destroys it separately.
                m_renderCamera.transform.parent = null;
                m_renderCamera.transform.localScale = Vector3.one;
                m_renderCamera.transform.position = Vector3.zero;

                m_renderCamera.gameObject.SetActive(true);
            }

        }

        /// <summary>
        /// Rebuilds the material and the mech preview by running OnEnable again.
        /// </summary>
        public void OnPressBackFromSlot()
        {
            OnEnable();
        }
        /// <summary>
        /// Turns off the render camera, destroys the preview and shows the owner's vehicle view
        /// again.
        /// </summary>
        void OnDisable()
        {
            if (m_renderCamera != null)
            {
                m_renderCamera.gameObject.SetActive(false);
            }

            if (m_mech != null)
            {
                Destroy(m_mech.gameObject);
                m_mech = null;
            }

            if (m_selectCharScreen != null)
            {
                m_selectCharScreen.CurrVehicleView.gameObject.SetActive(true);
            }
        
        }

        void OnDestroy()
        {
            if (m_renderCamera != null)
            {
                Destroy(m_renderCamera.gameObject);
            }
        }
        
    }
}
