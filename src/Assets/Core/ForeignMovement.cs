/*
 * Applies server movement messages to another player's item: each message sets the target
 * position, speed and heading, then snaps the view to the server position when it has drifted too
 * far. Snap limits widen in the air, on stairs and under a parachute.
 */
using MMO.Common;
using LevelObjects;
using UnityEngine;
using MMO.Common.Mathv;
using MMO.Common.NetData;

namespace Core
{
    public class ForeignMovement :  BaseVehicleMovement
    {
        /// <summary>
        /// Goes through the same ground and parachute check as a local jump, so it may do nothing.
        /// </summary>
        public void OnItemJump()
        {
            RequestJump();
        }

        public void OnItemMoved(ItemMoved moved)
        {
            if (ItemView == null || ItemView.Item.State != EItemStates.Alive)
                return;

            SetServerMoveTarget(new Vector3(moved.m_position.x, moved.m_position.y, moved.m_position.z),
                    Mathv.Flt.UnPackSByte(moved.m_requestVel));

            this.SetServerRotateTarget(moved.m_rotation);
            RequestMove(Mathv.Flt.UnPackSByte(moved.m_requestVel));

            // Defaults are 4 m total and 3 m vertical; 20 and 10 in parachute mode; 10 and 8 when
            // airborne or on a stair.
            float MIN_DIST = 4;
            float MIN_HEIGHT = 3;
            if (InParachuteMode)
            {
                MIN_DIST = 20;
                MIN_HEIGHT = 10;
            }
            else if (!IsGrounded || IsStayOnStair)
            {
                MIN_DIST = 10;
                MIN_HEIGHT = 8;
            }

            if (ItemView == null)
                return;

            if (Vector3.Distance(ItemView.transform.position, m_serverPos) > MIN_DIST)
            {
                ItemView.transform.position = m_serverPos;
            }
            else if (Mathf.Abs(ItemView.transform.position.y - m_serverPos.y) > MIN_HEIGHT && IsGrounded)
            {
                ItemView.transform.position = m_serverPos;
            }
        }
    }
}
