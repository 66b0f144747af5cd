/*
 * Drives the local player: each frame it sends changed requests to the item, treats its own
 * position as the server position and its rotate request as the heading angle, then runs the
 * shared movement. Because CalcMissVec returns zero, motion comes from input alone.
 */
using MMO.Common;
using LevelObjects;
using UnityEngine;

namespace Core
{
    public class PlayerMovement : BaseVehicleMovement
    {
        float m_oldRequestTime = 0;

        float m_oldLookRequest = 0;

        /// <summary>
        /// Starting at -1 makes the first Update send, since the revision counters start at 0.
        /// </summary>
        int m_oldSendingRevisionId = -1;
        int m_oldSendingLookRevisionId = -1;

        public override void Update()
        {
            UpdateRequests();
            m_serverPos = m_itemView.transform.position;
            SetServerRotateTarget(m_requestRotate);
            base.Update();
        }

        protected override Vector3 CalcMissVec()
        {
            return Vector3.zero;
        }

        private void UpdateRequests()
        {
            // Movement is sent when the request changed, every second while moving faster than
            // 0.1, or every 0.1 s while not grounded.
            if (m_requestRevisionId != m_oldSendingRevisionId
            || ((Time.time - m_oldRequestTime > 1f && m_requestMove > 0.1f) || (!IsGrounded && Time.time - m_oldRequestTime > 0.1f)))
            {
                ItemView.Item.RequestMove(m_requestMove, m_requestRotate, m_itemView.transform.position);
                m_oldSendingRevisionId = m_requestRevisionId;
                m_oldRequestTime = Time.time;
            }

            // A look change waits until 0.2 s after the last look send; the revision still
            // differs, so it goes out on a later frame.
            if (m_requestLoockRevisionId != m_oldSendingLookRevisionId && Time.time - m_oldLookRequest > 0.2f)
            {
                ItemView.Item.RequestLookToPoint(m_requestLook);
                m_oldSendingLookRevisionId = m_requestLoockRevisionId;
                m_oldLookRequest = Time.time;
            }

            // A jump is sent once, then the flag is cleared.
            if (m_requestJump)
            {
                ItemView.Item.RequestJump();
                m_requestJump = false;
            }
        }
    }
}
