/*
 * Keeps, per prefab name, a list of every copy it made, in use or free. Each Instantiate overload
 * goes through Take, which reuses a free copy or clones the prefab and links the clone back to
 * this pool, then sets the pose and calls onAwake(true) when it is set. ObjectInPool.SetNoUse
 * later leads to Release, which parks the copy under the root, calls onAwake(false) and
 * deactivates it. ObjectsUsed rises on each handout and falls on each release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    // Hands out copies of prefabs, reusing the copies that went back to the pool (ObjectInPool.SetNoUse).
    public class ObjectsPool
    {
        Transform m_root;
        /// <summary>
        /// Keyed by prefab.name, so prefabs with equal names share one list.
        /// </summary>
        Dictionary<string, List<ObjectInPool>> m_pool = new Dictionary<string, List<ObjectInPool>>();

        // Free objects wait under root (the scene's top when null).
        public ObjectsPool(Transform root)
        {
            m_root = root;
        }

        // The pooled objects by prefab name.
        public Dictionary<string, List<ObjectInPool>> Pool
        {
            get { return m_pool; }
        }

        // How many of the pooled objects are in use.
        public int ObjectsUsed { get; private set; }

        public ObjectInPool Instantiate(ObjectInPool prefab, Vector3 vPos, Quaternion qRot)
        {
            // A null parent puts the copy at the scene's top before the world pose is set.
            ObjectInPool obj = Take(prefab, null);
            obj.transform.position = vPos;
            obj.transform.rotation = qRot;
            Awake(obj);
            return obj;
        }

        public ObjectInPool Instantiate(ObjectInPool prefab, Transform where)
        {
            ObjectInPool obj = Take(prefab, where);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            Awake(obj);
            return obj;
        }

        // The prefab of that name from the Resources.
        public ObjectInPool Instantiate(string strPrefabName, Transform where)
        {
            GameObject prefab = Resources.Load(strPrefabName) as GameObject;
            if (prefab == null)
            {
                throw new ArgumentException("No pooled prefab named " + strPrefabName);
            }
            // A prefab without ObjectInPool gives null here, so Take throws ArgumentNullException.
            return Instantiate(prefab.GetComponent<ObjectInPool>(), where);
        }

        public void Cleanup()
        {
            foreach (List<ObjectInPool> objects in m_pool.Values)
            {
                foreach (ObjectInPool obj in objects)
                {
                    // Unity's == reports copies destroyed elsewhere as null, so they are skipped.
                    if (obj != null)
                    {
                        UnityEngine.Object.Destroy(obj.gameObject);
                    }
                }
            }
            m_pool.Clear();
            ObjectsUsed = 0;
        }

        /// <summary>
        /// Reached from ObjectInPool.ReturnToPool, which returns early for copies not in use, so
        /// each handout is counted down once.
        /// </summary>
        internal void Release(ObjectInPool obj)
        {
            obj.InUse = false;
            ObjectsUsed--;
            // Moving the free copy off its last parent keeps it from being destroyed along with
            // that parent.
            obj.transform.SetParent(m_root, false);
            if (obj.onAwake != null)
            {
                obj.onAwake(false);
            }
            obj.gameObject.SetActive(false);
        }

        ObjectInPool Take(ObjectInPool prefab, Transform parent)
        {
            if (prefab == null)
            {
                throw new ArgumentNullException("prefab", "A pooled prefab needs an ObjectInPool");
            }
            List<ObjectInPool> objects;
            if (!m_pool.TryGetValue(prefab.name, out objects))
            {
                objects = new List<ObjectInPool>();
                m_pool.Add(prefab.name, objects);
            }
            // Drops copies destroyed outside the pool before a free one is looked for.
            objects.RemoveAll(o => o == null);

            ObjectInPool obj = objects.Find(o => !o.InUse);
            if (obj != null)
            {
                obj.transform.SetParent(parent, false);
                obj.gameObject.SetActive(true);
                obj.InUse = true;
                ObjectsUsed++;
                return obj;
            }

            obj = UnityEngine.Object.Instantiate(prefab, parent);
            // Without this link ReturnToPool would destroy the copy instead of releasing it.
            obj.Pool = this;
            obj.InUse = true;
            objects.Add(obj);
            ObjectsUsed++;
            return obj;
        }

        // A reused object learns that it is handed out again; a new one starts by itself.
        void Awake(ObjectInPool obj)
        {
            if (obj.onAwake != null)
            {
                obj.onAwake(true);
            }
        }
    }
}
