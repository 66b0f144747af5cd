/*
 * Shows one vehicle entry in a list. Init spawns the vehicle's TankView under the pivot's parent
 * and marks the entry active when any item in Rc.Items has the same vehicle id. LateUpdate then
 * animates that view every frame. While the entry is active the view spins, and the flag set by
 * SetSelected moves it between a small resting pose beside the entry and a large pose in front of
 * the main camera.
 */
using LevelObjects;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class VehicleListElement : MonoBehaviour
    {
        public Transform m_viewPivot;
        public Button m_startBtn;
        public Transform m_firstElement;
        public Transform m_endElement;

        TankView m_view;
        bool m_bIsActive = false;
        VehicleList m_owner;
        bool m_bIsSelected = false;

        public bool IsActive
        {
            get
            {
                return m_bIsActive;
            }

            set
            {
                m_bIsActive = value;
            }
        }

        public StaticData.vehicle Record { get; private set; }

        public Button StartBtn { get { return m_startBtn; } }

        public Vector3 ViewPos { get { return m_viewPivot.position; } }

        /// <summary>
        /// Until this runs, LateUpdate returns early because m_view is null. IsActive stays false
        /// when no item matches the record's id.
        /// </summary>
        public void Init(StaticData.vehicle record, VehicleList owner)
        {
            m_owner = owner;
            Record = record;
            m_view = Factory.Instance.InstanceTankView(Record.id.Value, m_viewPivot.parent);
            m_view.EnableParticles(false);
            foreach (var it in Reseption.RcClient.Instance.Rc.Items)
            {
                if (it.vehicle_id.Value == record.id.Value)
                {
                    m_bIsActive = true;
                    break;
                }
            }

        }

        public void SetSelected(bool bSelected)
        {
            m_bIsSelected = bSelected;
        }

        void Start()
        {

        }

        void LateUpdate()
        {
            if (m_view == null)
                return;

            // Turns 35 degrees per second about local Y, scaled by deltaTime so the speed does not
            // depend on frame rate.
            if (m_bIsActive)
                m_view.transform.localRotation = m_view.transform.localRotation * Quaternion.Euler(0, 35 * Time.deltaTime, 0);

            if (!m_bIsSelected)
            {
                // Lerp factor deltaTime*20 shrinks the view quickly toward scale 70, and its
                // position snaps each frame to one unit below the pivot's parent.
                m_view.transform.localScale = Vector3.Lerp(m_view.transform.localScale, new Vector3(70, 70, 70), Time.deltaTime * 20);
                
                m_view.transform.position = m_viewPivot.parent.position + new Vector3(0, -1, 0);
            }
            else
            {

                // A selected view grows more slowly toward scale 120 and is pinned 18 units along
                // world Z and 2 units below the main camera.
                m_view.transform.localScale = Vector3.Lerp(m_view.transform.localScale, new Vector3(120, 120, 120), Time.deltaTime * 6);
                m_view.transform.position = Camera.main.transform.position + new Vector3(0, -2, 18);
            }
        }
    }
}
