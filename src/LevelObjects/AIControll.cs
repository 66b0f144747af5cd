/*
 * Drives attacks for an AI-owned foreign player. OnUpdate scans at most once every 0.4 s while the
 * local player is ACTIVE and collects the item views within 30 units. It takes the first one whose
 * flattened line from the first weapon slot is not blocked by the MapCell layer, and sends the
 * server an ATTACK request toward that view's position.
 */
using Core;
using UnityEngine;
using MMO.Common.Operations;
using MMO.Client;
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using MMO.Client.Unity.Operations;
using LevelObjects;

namespace LevelObjects
{
    public class AiControll
    {
        private ForeignPlayer m_owner;
        /// <summary>
        /// Time.time of the last scan; starting at 0 means no scan runs during the first 0.4 s of
        /// game time.
        /// </summary>
        private float m_fOldAttackTime = 0f;

        public AiControll(ForeignPlayer owner)
        {
            m_owner = owner;
        }

        public void Attack(Vector3 vTo)
        {
            MMO.Client.Unity.Operations.Cl2Sv_AiRequest.SendRequest(Core.Game.Instance.NetGame,
                                        m_owner.Item.Id,
                                        MMO.Common.Operations.Cl2Sv_AiRequest.EAiReqType.ATTACK,
                                        m_owner.View.m_weaponSlots[0].transform.position,
                                        vTo);
        }

        public void OnUpdate(float fDt)
        {
            CheckAttack();
        }

        private void CheckAttack()
        {
            if (Time.time - m_fOldAttackTime < 0.4f)
            {
                return;
            }
            // The timestamp is updated before the local-player checks, so a scan skipped for a
            // missing or inactive player still waits the full 0.4 s.
            m_fOldAttackTime = Time.time;
            if (Core.Game.Instance.Rules.LocalPlayer == null)
            {
                return;
            }
            if (Core.Game.Instance.Rules.LocalPlayer.State == MMO.Common.EItemStates.ACTIVE)
            {
                System.Collections.Generic.List<ItemView> lst = new System.Collections.Generic.List<ItemView>();
                Collider[] colliders = Physics.OverlapSphere(m_owner.transform.position, 30f);
                foreach (Collider col in colliders)
                {
                    // Only colliders with an attached rigidbody carrying an ItemView count, and
                    // the owner's own item is excluded so it never targets itself.
                    if (col.attachedRigidbody == null)
                    {
                        continue;
                    }
                    ItemView view = col.attachedRigidbody.GetComponent<ItemView>();
                    if (view != null)
                    {
                        if (view.Item != m_owner.Item)
                        {
                            lst.Add(view);
                        }
                    }
                }
                foreach (ItemView view in lst)
                {
                    Vector3 vTo = view.transform.position - m_owner.View.m_weaponSlots[0].transform.position;
                    // Zeroing y makes the line-of-sight ray horizontal at muzzle height, ending
                    // above or below the target at its x and z.
                    vTo.y = 0;
                    Debug.DrawLine(m_owner.View.m_weaponSlots[0].transform.position, m_owner.View.m_weaponSlots[0].transform.position + vTo);
                    // The mask 1 << layer index limits the ray to MapCell colliders; the first
                    // unblocked view in overlap order is attacked and the loop stops, so at most
                    // one request goes out per scan.
                    if (!Physics.Raycast(m_owner.View.m_weaponSlots[0].transform.position, vTo.normalized, vTo.magnitude, 1 << LayerMask.NameToLayer("MapCell")))
                    {
                        Attack(view.transform.position);
                        break;
                    }
                    
                }
            }
        }
    }
}
