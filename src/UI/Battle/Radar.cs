/*
 * Minimap and big-map view. After Game reports the local player connected, or on enable, a
 * coroutine waits for Rules. Then, every 0.1 s, it moves and rotates m_view from the player's
 * transform and sizes the safe-zone and death-zone circles from the scene's GameZone. m_inited
 * records whether the loop was started; OnDisable clears it because deactivating the object stops
 * its coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using LevelObjects;
using MMO.Client.Unity;
using MMO.Server.World.Objects;
using UnityEngine;
using UnityEngine.UI;
using Core;

namespace UI.Battle
{
    public class Radar : MonoBehaviour
    {
        public Image m_view;
        public RectTransform m_safeZone;
        public RectTransform m_deathZone;

        public bool m_bigMapMode;

        private bool m_inited = false;
        // Use this for initialization
        void Start()
        {
            Game.Instance.WaitPlayerConnected(OnLocalPlayerConnected);
        }

        void OnLocalPlayerConnected(Item localPlayer)
        {
            // A coroutine cannot be started on an inactive object, so in that case the start is
            // left to OnEnable.
            if (gameObject.activeInHierarchy)
            {
                m_inited = true;
                StartCoroutine(UpdateRadar());
            }
            else
            {
                
                m_inited = false;
            }
        }

        public void OnEnable()
        {
            // In minimap mode this starts the loop only when m_inited does not mark one as
            // running. Big-map mode starts one on every enable.
            if (m_bigMapMode || !m_inited)
                StartCoroutine(UpdateRadar());
        }

        public void OnDisable()
        {
            
            m_inited = false;
        }

        IEnumerator UpdateRadar()
        {
            yield return new WaitForSeconds(0.5f);

            while (Game.Instance.Rules == null)
            {
                yield return new WaitForSeconds(0.1f);
            }

            // The flag is also set here, so a loop started from OnEnable is marked as running.
            m_inited = true;

            GameZone gameZone = FindObjectOfType<GameZone>();

            Player pl = Game.Instance.Rules.LocalPlayer;

            while (true)
            {
                yield return new WaitForSeconds(0.1f);

                Transform playerTransform = pl.transform;
                float yaw = playerTransform.rotation.eulerAngles.y;

                if (!m_bigMapMode)
                {
                    // Minimap mode turns the map by the player's yaw and offsets it by the negated
                    // world x/z, rotated the same way, so the player stays at the view's center.
                    // With yaw 0 and the player at (10, 0, 20), the map shifts by (-10, -20).
                    Quaternion viewRotation = Quaternion.Euler(0, 0, yaw);
                    m_view.transform.rotation = viewRotation;
                    m_view.transform.localPosition = viewRotation * new Vector3(-playerTransform.position.x, -playerTransform.position.z, 0);
                }
                else
                {
                    // Big-map mode flips and counter-rotates the map and places it at the player's
                    // own x/z instead of the negated position.
                    m_view.transform.rotation = Quaternion.Euler(0, 0, -yaw - 180);
                    m_view.transform.localPosition = new Vector3(playerTransform.position.x, playerTransform.position.z, 0);
                }

                if (gameZone != null)
                {
                    // GameZone gives radii, but the UI circles are sized by diameter, so a radius
                    // of 50 gives 100 by 100.
                    float safeDiameter = gameZone.targetRadius * 2;
                    float deathDiameter = gameZone.radius * 2;

                    m_safeZone.localPosition = new Vector3(gameZone.targetCenterX, gameZone.targetCenterY, 0);
                    m_safeZone.sizeDelta = new Vector2(safeDiameter, safeDiameter);
                    m_deathZone.localPosition = new Vector3(gameZone.centerX, gameZone.centerY, 0);
                    m_deathZone.sizeDelta = new Vector2(deathDiameter, deathDiameter);
                }
            }
        }
    }
}
