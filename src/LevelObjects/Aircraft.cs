/*
 * Carries the local player along a straight line from the start to the target point. Init seats
 * the player under m_playerPos and swaps in a distant camera offset, and Update then moves the
 * aircraft and spins its engines every frame. Once the local player's state is ACTIVE, Jump
 * restores the saved parent and camera offset and turns on parachute mode, only once. Trigger
 * contacts with layer 20 enable the jump button on entry; on exit they schedule this aircraft's
 * destruction in 20 s and force a jump through the UI if none has happened.
 */
using UnityEngine;
using MMO.Common;
using MMO.Client;
using MMO.Client.Unity;
using Core;
using UI.Battle;

namespace LevelObjects
{
    public class Aircraft : MonoBehaviour
    {
        public Transform m_playerPos;
        public float m_speed;
        public Transform[] m_engines;
        private Vector3 m_startPos;
        private Vector3 m_targetPos;
        private Vector3 m_cameraOffset;
        private Transform m_playerParent;
        private bool m_playerJump = false;
        private Vector3 m_moveDir;

        public void Init(Vector3 startPos, Vector3 targetPos)
        {
            m_startPos = startPos;
            m_targetPos = targetPos;
            transform.position = m_startPos;
            // The player's previous parent is saved so Jump can return it to the same hierarchy.
            m_playerParent = Game.Instance.Rules.LocalPlayer.transform.parent;
            Game.Instance.Rules.LocalPlayer.transform.parent = m_playerPos;
            Game.Instance.Rules.LocalPlayer.transform.localPosition = Vector3.zero;
            Build3D.Camera3d camera = Game.Instance.Rules.LocalPlayer.GetComponent<Build3D.Camera3d>();
            // The player's current camera offset is kept so Jump can restore it; the 50-unit z
            // offset applies only while riding.
            m_cameraOffset = camera.Offset;
            camera.Offset = new Vector3(0, 0, 50);
            // m_moveDir stays zero until Init sets it, so the aircraft does not move before Init
            // runs.
            m_moveDir = (m_targetPos - m_startPos).normalized;
        }

        private void OnTriggerEnter(Collider col)
        {
            if (col.gameObject.layer != 20)
            {
                return;
            }
            BattleUi ui = Core.Game.Instance.Rules.m_canvas.GetComponent<BattleUi>();
            ui.SetCanJump();
        }

        private void OnTriggerExit(Collider col)
        {
            if (col.gameObject.layer != 20)
            {
                return;
            }
            GameObject.Destroy(gameObject, 20f);
            if (m_playerJump)
            {
                return;
            }
            BattleUi ui = Core.Game.Instance.Rules.m_canvas.GetComponent<BattleUi>();
            ui.OnPressJumpFromAir();
        }

        public void Update()
        {
            transform.forward = m_moveDir;
            transform.position += m_moveDir * m_speed * Time.deltaTime;
            foreach (Transform engine in m_engines)
            {
                // The angle grows with Time.time, spinning each engine about its local z axis at
                // 1000 degrees per second.
                engine.localRotation = Quaternion.Euler(0f, 0f, 1000.0f * Time.time);
            }
            if (Core.Game.Instance.Rules.LocalPlayer.State == MMO.Common.EItemStates.ACTIVE)
            {
                Jump();
            }
        }

        private void Jump()
        {
            // Update calls Jump on every frame while the player is ACTIVE, and this flag makes the
            // detach happen once.
            if (m_playerJump)
            {
                return;
            }
            m_playerJump = true;
            Game.Instance.Rules.LocalPlayer.transform.position = m_playerPos.position;
            Game.Instance.Rules.LocalPlayer.transform.parent = m_playerParent;
            Build3D.Camera3d camera = Game.Instance.Rules.LocalPlayer.GetComponent<Build3D.Camera3d>();
            camera.Offset = m_cameraOffset;
            Game.Instance.Rules.LocalPlayer.transform.position = m_playerPos.position;
            Game.Instance.Rules.LocalPlayer.SetParachuteMode(true);
        }
    }
}
