/*
 * Moves a networked character through a Unity CharacterController, turning look, move and jump
 * requests and server position updates into one displacement per frame. Request methods store
 * values and bump revision counters only when a change exceeds 0.01, so subclasses can tell when
 * something needs sending. Init must run before Update, which orients the view, builds the frame's
 * motion in CalcMotion and applies it with Move. Collision hits on layer 8 set a stair flag that
 * lasts for one motion step. CalcMissVec lets subclasses choose how hard the view is pulled toward
 * the interpolated server position.
 */
using System;
using MMO.Common;
using LevelObjects;
using UnityEngine;
using MMO.Common.Mathv;
using MMO.Common.NetData;


namespace Core
{
    public class BaseVehicleMovement : IMovementController
    {
        /// <summary>
        /// Upward speed given by a jump; CalcMotion drains it at this many units per second, so the
        /// upward push lasts about one second.
        /// </summary>
        protected const float JUMP_POWER = 17f;

        protected ItemView m_itemView;
        protected Vector3 m_requestLook = new Vector3(0, 0, 1);
        protected Vector3 m_serverPos = Vector3.zero;
        protected Vector3 m_serverMoveDir = Vector3.forward;
        protected Vector3 m_interpolateTargetPos = Vector3.zero;
        protected float m_requestMove = 0f;
        protected float m_requestRotate = 0f;
        protected bool m_requestJump = false;

        protected CharacterController m_characterController;
        
        protected int m_requestRevisionId = 0;
        /// <summary>
        /// Counts look changes apart from m_requestRevisionId, so look updates can be sent on their
        /// own schedule.
        /// </summary>
        protected int m_requestLoockRevisionId = 0;

        protected float m_serverPosTime = 0;
        protected bool m_stayOnStair = false;

        Vector3 m_addStairMove = Vector3.zero;

        float m_jumpSpeed = 0;

        /// <summary>
        /// Seconds the controller has stayed grounded without a break, used to leave parachute mode
        /// after landing.
        /// </summary>
        float m_inGroundTime = 0;




        public ItemView ItemView
        {
            get { return m_itemView; }
        }

        public bool IsStayOnStair
        {
            get { return m_stayOnStair; }
        }

        /// <summary>
        /// Standing on a stair counts as grounded even when the controller reports otherwise.
        /// </summary>
        public bool IsGrounded
        {
            get
            {
                return m_characterController.isGrounded || m_stayOnStair;
            }
        }

        public float CurrRotation { get; set; }
        public Vector3 CurrSpeed { get; private set; }
        public bool InParachuteMode { get; private set; }

        public void Init(ItemView itemView, CharacterController controller)
        {
            m_itemView = itemView;
            m_characterController = controller;
        }

        public void SetParachuteMode(bool enable)
        {
            InParachuteMode = enable;
        }


        /// <summary>
        /// The point is normalized and kept only when it differs from the stored look by more than
        /// 0.01, so small jitter does not bump the revision.
        /// </summary>
        public void RequestLoock(Vector3 vPoint)
        {
            vPoint.Normalize();
            if (Vector3.Distance(m_requestLook, vPoint) > 0.01f)
            {
                m_requestLook = vPoint;
                m_requestLoockRevisionId++;
            }
        }

        /// <summary>
        /// Fails without a controller or when airborne outside parachute mode; otherwise flags the
        /// jump for sending and starts the upward speed.
        /// </summary>
        public bool RequestJump()
        {
            if (m_characterController == null)
                return false;

            if (!m_characterController.isGrounded && !InParachuteMode)
                return false;

            m_requestJump = true;
            m_jumpSpeed = JUMP_POWER;
            return true;
        }

        /// <summary>
        /// Move and rotate share one revision counter, and a change of 0.01 or less is ignored.
        /// </summary>
        public void RequestMove(float normSpeed)
        {
            if (Math.Abs(m_requestMove - normSpeed) > 0.01f)
            {
                m_requestMove = normSpeed;
                m_requestRevisionId++;
            }
        }

        public void RequestRotate(float normSpeed)
        {
            if (Math.Abs(m_requestRotate - normSpeed) > 0.01f)
            {
                m_requestRotate = normSpeed;
                m_requestRevisionId++;
            }
        }

        /// <summary>
        /// The arrival time lets CalcMotion stop a remote item after a second without updates, and
        /// the interpolation target restarts from this position.
        /// </summary>
        public void SetServerMoveTarget(Vector3 serverPos, float serverSpeed)
        {
            m_serverPos = serverPos;
            m_serverPosTime = Time.time;
            m_interpolateTargetPos = m_serverPos;
            m_requestMove = serverSpeed;
        }

        public void SetServerRotateTarget(float rotate)
        {
            // The angle is in radians from +Z toward +X: 0 gives (0, 0, 1) and π/2 gives (1, 0,
            // 0).
            m_serverMoveDir = new Vector3((float)Math.Sin(rotate), 0, (float)Math.Cos(rotate));
        }

        public virtual void Update()
        {
            if (ItemView.Item.State == EItemStates.Death)
                return;

            // A dead item returns before this point, so it keeps its last CurrSpeed.
            UpdateLook();
            UpdateRotate();
            UpdateMove();
            CurrSpeed = this.m_characterController.velocity;
        }

        public virtual void LateUpdate()
        {
            if (ItemView == null) return;

            foreach (var item in ItemView.View.m_aimBones)
            {
                // Adds to each aim bone a yaw of minus the look vector's y component, taken as
                // radians.
                item.transform.rotation *= Quaternion.Euler(0, -m_requestLook.y * Mathf.Rad2Deg, 0);
            }
        }

        protected virtual Vector3 CalcMissVec()
        {
            return m_interpolateTargetPos - m_itemView.transform.position;
        }

        private void UpdateLook()
        {            
            // The look is flattened to the horizontal plane so the body turns only around the
            // vertical axis.
            Vector3 requestVec = m_requestLook;
            requestVec.y = 0;
            requestVec.Normalize();

            Quaternion lookRotation = Quaternion.LookRotation(requestVec);
            if (ItemView.Item.IsMine == true)
            {
                m_itemView.transform.rotation = lookRotation;
            }
            else
            {
                // Other players' items turn 10 × deltaTime of the remaining angle each frame, e.g.
                // 20% at 0.02 s.
                m_itemView.transform.rotation = Quaternion.Lerp(m_itemView.transform.rotation, lookRotation, Time.deltaTime * 10f);
            }
        }

        private void UpdateRotate()
        {

        }

        public void OnControllerColliderHit(ControllerColliderHit hit)
        {
            Collider col = hit.collider;
            // Only colliders on layer 8 set the stair flag; UpdateMove clears it before each Move,
            // so it stays set only while such hits keep coming.
            if (col == null || col.gameObject.layer != 8)
                return;
            m_stayOnStair = true;
        }

        /// <summary>
        /// Builds the displacement from backup (gravity, stair climb or jump lift) and diffVec
        /// (travel along the server heading plus a correction toward the interpolated target); the
        /// checks below decide which parts are returned.
        /// </summary>
        private Vector3 CalcMotion()
        {
            Vector3 backup = Vector3.zero;
            if (!m_stayOnStair)
            {                
                 backup = (InParachuteMode ? Physics.gravity * 0.45f : Physics.gravity) * Time.deltaTime;
            }
            else
            {
                // On a stair, gravity is replaced by climbing at the move speed plus 15% of it
                // forward along the heading.
                backup = new Vector3(0, 1f, 0) * Time.deltaTime * m_requestMove * m_itemView.MoveSpeed
                    + 0.15f * m_serverMoveDir * Time.deltaTime* m_requestMove * m_itemView.MoveSpeed;
            }

            float mul = 1;
            // Parachute mode doubles horizontal travel in diffVec but not the advance of the
            // interpolation target.
            if (InParachuteMode)
                mul = 2;
            m_interpolateTargetPos += m_serverMoveDir * Time.deltaTime * m_requestMove * m_itemView.MoveSpeed;

            Vector3 missEnergy = CalcMissVec();
            // The miss term closes deltaTime of the gap per frame: a 2 m gap at 0.02 s moves 0.04
            // m.
            Vector3 diffVec = m_serverMoveDir * Time.deltaTime* m_requestMove * m_itemView.MoveSpeed * mul + missEnergy * Time.deltaTime;
            
                          

            if (m_jumpSpeed > 0 && !InParachuteMode)
            {
                // While jump speed is positive, lift plus full diffVec is returned early, skipping
                // ground timing and the airborne check.
                backup += Vector3.up * m_jumpSpeed * Time.deltaTime;
                m_jumpSpeed -= JUMP_POWER * Time.deltaTime;
                return diffVec + backup;
            }

            if (m_characterController.isGrounded)
            {
                m_inGroundTime += Time.deltaTime;
            }
            else
            {
                m_inGroundTime = 0;
            }

            // Parachute mode ends after half a second on the ground, but only below height 30.
            if (InParachuteMode && m_inGroundTime > 0.5f)
            {
                if (m_itemView.transform.position.y < 30)
                {
                    m_itemView.SetParachuteMode(false);
                }
            }

            // Falling outside parachute mode gets gravity only, with no horizontal travel.
            if (!m_characterController.isGrounded && !m_stayOnStair && !InParachuteMode)
            {
                return backup;
            }

            // если не было обновлений от сервера более секунды, перестать ходить
            if (Mathf.Abs(m_requestMove) < 0.01f)
                return backup;

            // A remote item with no server update for over a second stops and snaps to its last
            // server position.
            if (!ItemView.Item.IsMine && Time.time - m_serverPosTime > 1f)
            {
                m_requestMove = 0;
                m_itemView.transform.position = m_serverPos;
                return backup;
            }
            return diffVec + backup;
        }

        private void UpdateMove()
        {
            // Own items and visible remote ones are simulated; invisible remote ones are placed at
            // the server position without physics.
            if (ItemView.Item.IsMine || ItemView.View.IsVisible)
            {
                Vector3 delta = CalcMotion();
                // The stair flag is cleared after use and before Move, so a hit during this Move
                // decides the next frame.
                m_stayOnStair = false;
                m_characterController.Move(delta);
            }
            else
            {
                ItemView.transform.position = m_serverPos;
            }
        }
    }
}
