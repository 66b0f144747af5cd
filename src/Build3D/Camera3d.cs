using UnityEngine;
using Core;

namespace Build3D
{
    // The local player's camera. In third person it stays behind and above the player (Offset: right, up, back); in
    // first person it is at the player's head. The mouse and the "attack" stick turn it, scaled by the options'
    // sensitivity, and the options' draw distance sets how far it sees. Sniper mode zooms by the weapon's reticle.
    public class Camera3d : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second at sensitivity 1 and full input; the turn step is also scaled by the
        /// frame time, so turning speed does not depend on frame rate.
        /// </summary>
        const float TURN_SPEED = 360f;
        const float MIN_PITCH = -60f;
        const float MAX_PITCH = 60f;
        const float FAR_CLIP_BASE = 200f;
        const float FAR_CLIP_STEP = 100f;

        Camera m_camera;
        Vector3 m_offset = new Vector3(0f, 4f, 8f);
        float m_yaw;
        float m_pitch;
        float m_defaultFov;

        public Vector3 Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }
        public LevelObjects.Player Player { get; set; }
        public bool FirstPersonMode { get; set; }

        public Camera Camera
        {
            get
            {
                if (m_camera == null)
                {
                    // The field of view is read only once, on the first lookup, so sniper zoom
                    // always divides the unzoomed value and never a value it zoomed before.
                    m_camera = LevelObjects.Player.ActiveCamera != null ? LevelObjects.Player.ActiveCamera : Camera.main;
                    if (m_camera != null)
                    {
                        m_defaultFov = m_camera.fieldOfView;
                    }
                }
                return m_camera;
            }
        }

        public void SetSniperMode(bool bEnable)
        {
            if (Camera == null)
            {
                return;
            }
            float fZoom = 1f;
            if (bEnable && Player != null && Player.ActiveWeapon != null)
            {
                // The zoom is floored at 1 so sniper mode never widens the view. For example, a
                // default of 60 degrees with zoom 4 gives 15 degrees. Turning the mode off leaves
                // the zoom at 1 and restores the default.
                fZoom = Mathf.Max(1f, Player.ActiveWeapon.WeaponRecord.reticle_zoom.Value);
            }
            Camera.fieldOfView = m_defaultFov / fZoom;
        }

        void Start()
        {
            m_yaw = transform.eulerAngles.y;
        }

        void LateUpdate()
        {
            if (Camera == null || Player == null)
            {
                return;
            }

            Vector4 stick = Utils.Joystick.Joystick.GetValue("attack");
            float fTurn = GameSettings.CameraSens * TURN_SPEED * Time.deltaTime;
            m_yaw += (Input.GetAxis("Mouse X") + stick.x) * fTurn;
            // Mouse Y is subtracted so that moving up looks up. Pitch stays within -60 to 60
            // degrees.
            m_pitch = Mathf.Clamp(m_pitch - (Input.GetAxis("Mouse Y") + stick.y) * fTurn, MIN_PITCH, MAX_PITCH);

            Quaternion qRot = Quaternion.Euler(m_pitch, m_yaw, 0f);
            Vector3 vPivot = Player.transform.position + Vector3.up * Offset.y;
            Camera.transform.rotation = qRot;
            // In first person the camera sits at the pivot, which is the player raised by
            // Offset.y. In third person the right and back offsets are turned with the view, so
            // the camera circles behind the player. Offset.z is negated, so a positive value means
            // back.
            Camera.transform.position = FirstPersonMode ? vPivot : vPivot + qRot * new Vector3(Offset.x, 0f, -Offset.z);
            // For example, a MaxDist of 3 gives a far plane of 500.
            Camera.farClipPlane = FAR_CLIP_BASE + GameSettings.MaxDist * FAR_CLIP_STEP;
        }
    }
}
