/*
 * Destructible props that add themselves to a game-wide pool on Start and then deactivate. When
 * enabled they act by move mode: m_bRest or NONE put the rigidbody to sleep, RANDOM_WALK wanders
 * around the start point, TREE waits to be pushed or tilted, and WATER_TOWER waits to fall below a
 * height. The last two then destroy the prop with a death effect. A trigger contact with an object
 * tagged Player also destroys it, subject to the mode and effect rules in OnTriggerEnter.
 * SetCellPos only stores grid coordinates.
 */
using UnityEngine;
using System.Collections;
using Core;

namespace LevelObjects
{

    [RequireComponent(typeof(BoxCollider))]
    public class DestructibleEnv : MonoBehaviour
    {
        public int CellPosX
        {
            get;
            private set;
        }
        public int CellPosY
        {
            get;
            private set;
        }
        public MoveMode m_eMoveMode = MoveMode.NONE;
        public float m_fSpeed;
        public float m_fMoveDist;
        public Transform m_deathEffect = null;

        public bool m_bRest = false;

        void Start()
        {
            // OnEnable runs before Start on first activation, and deactivating here stops any
            // coroutine it started. Each later activation runs OnEnable again and starts the
            // mode's coroutine afresh.
            Game.Instance.DestructibleEnvPool.Add(this);
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            // Removal is skipped once the pool has been released, so destruction during teardown
            // does not touch it.
            if (!Game.Instance.DestructibleEnvPoolObjReleased)
            {
                Game.Instance.DestructibleEnvPool.Remove(this);
            }
        }

        public void SetCellPos(int x, int y)
        {
            CellPosX = x;
            CellPosY = y;
        }

        void OnEnable()
        {
            // These are separate checks, not else-if, so m_bRest sleeps the body in any mode,
            // including ones that also start a coroutine.
            if (m_bRest)
            {
                GetComponent<Rigidbody>().Sleep();
            }
            if (m_eMoveMode == MoveMode.RANDOM_WALK)
            {
                StartCoroutine(AnimateRandomWalk());
            }
            if (m_eMoveMode == MoveMode.TREE)
            {
                StartCoroutine(AnimateRandomTree());
            }
            if (m_eMoveMode == MoveMode.NONE)
            {
                GetComponent<Rigidbody>().Sleep();
            }
            if (m_eMoveMode == MoveMode.WATER_TOWER)
            {
                StartCoroutine(AnimateWaterTower());
            }
        }

        IEnumerator AnimateWaterTower()
        {
            // It waits one frame, then polls every 0.2 s; below y 4.5 it spawns an 8 s death
            // effect and destroys the prop.
            yield return 0;
            while (true)
            {
                yield return new WaitForSeconds(0.2f);
                if (transform.position.y < 4.5f)
                {
                    Factory.Instance.SpawnEffect(m_deathEffect, transform.position, transform.rotation, 8f);
                    EntryPoint.AppEntry.DestroyGameObject(gameObject, 0);
                }
            }
        }

        IEnumerator AnimateRandomTree()
        {
            Vector3 vStartPos = transform.position;
            Vector3 vStartAngles = transform.up;
            // A sleeping body stays still until a collision or force wakes it.
            GetComponent<Rigidbody>().Sleep();
            // Each tree gets a random poll interval of 0.3 to 0.5 s.
            float fTimeDelay = UnityEngine.Random.Range(0.3f, 0.5f);

            yield return 0;
            while (true)
            {
                yield return new WaitForSeconds(fTimeDelay);
                float fAnglDif = Vector3.Angle(vStartAngles, transform.up);
                // The tree counts as felled when it moves more than 4 units on x or z, or tilts
                // more than 45 degrees from its start. Example: a 50-degree lean triggers on the
                // next poll.
                if (Mathf.Abs(vStartPos.x - transform.position.x) > 4 ||
                    Mathf.Abs(vStartPos.z - transform.position.z) > 4 ||
                    fAnglDif > 45)
                {
                    Factory.Instance.SpawnEffect(m_deathEffect, transform.position, transform.rotation, 5f);
                    EntryPoint.AppEntry.DestroyGameObject(gameObject, 0);
                    break;
                }
            }
        }

        IEnumerator AnimateRandomWalk()
        {
            Vector3 vStartPos = transform.position;
            Vector3 vDir = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f));
            vDir.Normalize();
            transform.rotation = Quaternion.LookRotation(vDir);
            float fOldDirChangeTime = Time.time;
            yield return 0;
            while (true)
            {
                yield return new WaitForSeconds(0.07f);
                // The prop moves m_fSpeed units every 0.07 s, so the speed is per step: 0.5 gives
                // about 7.1 units per second.
                transform.position = transform.position + vDir * m_fSpeed;
                // Heading decisions wait 0.5 s after the last change, so a reversal is not undone
                // on the next step while the prop is still out of range.
                if (Time.time - fOldDirChangeTime > 0.5f)
                {
                    // Beyond m_fMoveDist on either axis it pauses 2, 3 or 4 whole seconds, because
                    // integer Range excludes the maximum, then reverses.
                    if (Mathf.Abs(transform.position.x - vStartPos.x) > m_fMoveDist || Mathf.Abs(transform.position.z - vStartPos.z) > m_fMoveDist)
                    {
                        yield return new WaitForSeconds(UnityEngine.Random.Range(2, 5));
                        vDir = -vDir;
                        transform.rotation = Quaternion.LookRotation(vDir);
                        fOldDirChangeTime = Time.time;
                    }
                    // Range(0,100) returns 0 to 99, so values under 3 give a 3% chance per step to
                    // pause 1 to 3 s and pick a new heading.
                    if (UnityEngine.Random.Range(0, 100) < 3)
                    {
                        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
                        vDir = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f));
                        vDir.Normalize();
                        transform.rotation = Quaternion.LookRotation(vDir);
                        fOldDirChangeTime = Time.time;
                    }
                }
            }
        }

        private void OnTriggerEnter(Collider col)
        {
            if (col.gameObject.tag == "Player")
            {
                // TRASH with an effect stops the spawned effect's rigidbody, if it has one, and
                // removes the prop at once; without an effect the prop is removed after 10 s.
                if (m_eMoveMode == MoveMode.TRASH)
                {
                    if (m_deathEffect != null)
                    {
                        Utils.ObjectInPool pool = Factory.Instance.SpawnEffect(m_deathEffect, transform.position, transform.rotation, 10f);
                        if (pool != null)
                        {
                            Rigidbody rb = pool.GetComponent<Rigidbody>();
                            if (rb != null)
                            {
                                rb.Sleep();
                                rb.velocity = Vector3.zero;
                            }
                        }
                        EntryPoint.AppEntry.DestroyGameObject(gameObject, 0f);
                    }
                    else
                    {
                        EntryPoint.AppEntry.DestroyGameObject(gameObject, 10f);
                    }
                }
                else
                {
                    // Other modes are destroyed only if they have a death effect; without one this
                    // trigger does nothing.
                    if (m_deathEffect != null)
                    {
                        Factory.Instance.SpawnEffect(m_deathEffect, transform.position, transform.rotation, 5f);
                        EntryPoint.AppEntry.DestroyGameObject(gameObject, 0f);
                    }
                }
            }
        }
    }
}
