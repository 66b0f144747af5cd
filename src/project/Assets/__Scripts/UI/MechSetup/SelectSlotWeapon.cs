/*
 * Runs a horizontal carousel for choosing the weapon of one slot. BeginChangeSlot rebuilds the
 * items: visible weapons sorted by ascending price, kept only if the factory has a prefab and the
 * slot type matches, then scrolled to the equipped weapon. Update maps the scroll position to the
 * nearest item. When that item changes, it switches between the select button and the info panel,
 * applies the weapon to the slot and refreshes the info view. The index math assumes m_arItems
 * lines up with the children of m_content.
 */
using System.Collections.Generic;
using MMO.Client.Unity.Reseption;
using Reseption;
using UnityEngine;
using UnityEngine.UI;
using Utils.StaticDatas;

namespace UI.MechSetup
{
    public class SelectSlotWeapon : MonoBehaviour
    {
        public ScrollRect m_list;
        public Transform m_content;
        public WeaponsListItem m_itemPref;
        public WeaponInfo m_infoView;
        public bool m_shopMode;
        public Button m_selectBtn;
        public Transform m_info;

        private WeaponSlot m_currSlot;
        private WeaponsListItem m_currentSelected;

        private List<WeaponsListItem> m_arItems = new List<WeaponsListItem>();

        public void BeginChangeSlot(WeaponSlot slot)
        {
            m_currSlot = slot;
            ClearItems();
            int iSelItemIndex = 0;
            // Keys come out in ascending price; weapons with the same price keep the order in
            // which StaticDb lists them.
            SortedDictionary<int, List<StaticData.weapon>> sortedWeapon = new SortedDictionary<int, List<StaticData.weapon>>();
            foreach (var r in StaticDb.Instance.weapon)
            {
                var data = r.Value;

                if (data.show_in_game.Value == 0)
                    continue;

                if (!sortedWeapon.ContainsKey(data.price.Value))
                {
                    sortedWeapon.Add(data.price.Value, new List<StaticData.weapon>());
                }
                sortedWeapon[data.price.Value].Add(data);

            }

            foreach (var pair in sortedWeapon)
            {
                foreach (var data in pair.Value)
                {
                    // Weapons with no prefab in the factory are left out of the list.
                    var levelWeapon = LevelObjects.Factory.Instance.m_weapons[data.id.Value];
                    if (levelWeapon == null)
                        continue;

                    if (data.weapon_slot_type_id.Value == (int)slot.m_weaponSlotType)
                    {
                        var item = Instantiate(m_itemPref);
                        item.Init(this, data.id.Value, m_arItems.Count, levelWeapon.m_icon, data.name.Value);

                        item.transform.SetParent(m_content, false);

                        if (!m_shopMode)
                        {
                            if (!Rc.Instance.IsHaveWeapon(data.id.Value))
                            {
                                // Outside shop mode, weapons the player doesn't own show as black
                                // icons.
                                item.m_icon.color = Color.black;
                            }
                        }

                        float width = item.GetComponent<RectTransform>().rect.width;
                        var content = m_content.GetComponent<RectTransform>();
                        // Content grows by each item's width so the scroll range covers every
                        // item; ClearItems resets the width to 0.
                        content.sizeDelta = new Vector2(content.sizeDelta.x + width, content.sizeDelta.y);
                        m_arItems.Add(item);

                        // If no item matches the equipped weapon, index 0 stays selected.
                        if (slot.WeaponDbId == data.id.Value)
                        {
                            iSelItemIndex = m_arItems.Count - 1;
                        }
                    }
                }
            }

            // Normalized position is sibling index divided by the last index; for example, item 2
            // of 5 gives 2 / 4 = 0.5. With no matching weapons, m_arItems[0] throws.
            m_list.horizontalNormalizedPosition = (float) m_arItems[iSelItemIndex].transform.GetSiblingIndex() /
                                                  (float) (m_content.childCount - 1);
        }

        public void OnClickVehicleList(int index)
        {
            // Uses the same mapping as the scroll in BeginChangeSlot, from index to position.
            m_list.horizontalNormalizedPosition = (float)index / (float)(m_content.childCount - 1);
        }

        public void OnPressClose()
        {
            gameObject.SetActive(false);
        }

        void ClearItems()
        {
            foreach (var i in m_arItems)
            {
                // Detaching first makes childCount drop at once, because Destroy only takes effect
                // at the end of the frame.
                i.transform.SetParent(null, false);
                Destroy(i.gameObject);
            }
            m_arItems.Clear();
            var content = m_content.GetComponent<RectTransform>();
            content.sizeDelta = new Vector2(0, content.sizeDelta.y);
        }

        // Update is called once per frame
        void Update()
        {
            // Rounds to the nearest item; for example, position 0.6 with 5 children gives 0.6 × 4
            // + 0.5 = 2.9, which becomes 2. Indexes beyond the list are clamped to the last item.
            var index = (int) (m_list.horizontalNormalizedPosition*(m_content.childCount-1) + 0.5f);
            if (index >= m_arItems.Count)
            {
                index = m_arItems.Count - 1;
            }
            if (m_currentSelected != m_arItems[index])
            {
                m_currentSelected = m_arItems[index];
                
                if (!m_shopMode)
                {
                    if (RcClient.Instance.Rc.IsHaveWeapon(m_currentSelected.WeaponDbId))
                    {
                        m_selectBtn.gameObject.SetActive(true);
                        m_info.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_selectBtn.gameObject.SetActive(false);
                        m_info.gameObject.SetActive(true);
                    }
                }
                // The slot follows every highlighted item, owned or not, and receives the
                // ownership flag.
                m_currSlot.SetWeapon(m_currentSelected.WeaponDbId, RcClient.Instance.Rc.IsHaveWeapon(m_currentSelected.WeaponDbId));
                
                m_infoView.UpdateData(m_currentSelected.WeaponDbId);
            }

            if (!Input.GetMouseButton(0))
            {
                // While the mouse button is up, moves 10% of the remaining distance per frame
                // toward the highlighted item, so the carousel settles on it.
                m_list.horizontalNormalizedPosition = Mathf.Lerp(m_list.horizontalNormalizedPosition, (float)m_currentSelected.transform.GetSiblingIndex()/ (float)(m_content.childCount - 1), 0.1f);
            }
        }
    }

}
