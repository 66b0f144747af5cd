/*
 * Holds the arena's prefab and asset tables in one ScriptableObject loaded from Resources, and
 * creates objects from them. Bullets and effects go through two ObjectsPool instances.
 * Interactors, tank views and named objects are created with Instantiate directly. Instance loads
 * the asset on first access and calls Init, which builds the pools and the lookup by name. Cleanup
 * swaps in fresh pools. Objects are looked up either by array index or by the name stored in each
 * ObjectInfo.
 */
using System.Collections.Generic;

using MMO.Client.Unity.World;
using MMO.Client.Unity.Main;

using Core.Weapon;
using Utils;

using UnityEngine;


namespace LevelObjects
{
    /// <summary>
    /// Фабрика для создания объектов на арене
    /// </summary>
    public class Factory : ScriptableObject, IPoolObjectsFactory
    {
        /// <summary>
        /// Cached instance, filled on the first access to Instance.
        /// </summary>
        static Factory s_factory = null;

        public ObjectInfo[] m_arObjects;
        public Sprite[] m_weaponSprites;
        public Transform[] m_bullets;
        public InteractorView[] m_interactors;
        public TankView[] m_tanks;

        public AudioClip m_audioButton;
        public Transform m_respShieldEffect;
        public WeaponController[] m_weapons;
        public EmojiInfo[] m_emoji;

        public Weapon m_weaponInLevelView;

        //просто эффекты
        public Transform m_hitEffectBody;
        public Transform m_hitEffectHead;
        //конец эффектов

        public Texture[] m_parachuteTextures;
        public HatView[] m_hats;

        /// <summary>
        /// Пул эффектов которые со временем убираются
        /// </summary>
        ObjectsPool m_effectsPool;
        ObjectsPool m_bulletsPool;

        /// <summary>
        /// Built once in Init from m_arObjects. For duplicate names the first entry wins.
        /// </summary>
        Dictionary<string, ObjectInfo> m_arName2Obj = new Dictionary<string, ObjectInfo>();

        public static Factory Instance 
        {
            get
            {
                if (s_factory == null)
                {
                    // If the asset is missing or is not a Factory, the code falls back to a fresh
                    // instance that has none of the asset's data.
                    s_factory = Resources.Load("ObjectsFactory") as Factory;

                    if (s_factory == null)
                    {
                        s_factory = CreateInstance<Factory>();
                    }

                    // Init runs only when the cached instance is first set, so the pools and the
                    // name table are built once.
                    s_factory.Init();
                }

                return s_factory;
            }
        }

        protected void Init()
        {
            m_effectsPool = new ObjectsPool(null);
            m_bulletsPool = new ObjectsPool(null);

            foreach (ObjectInfo info in m_arObjects)
            {
                // A duplicate is logged as an error and the later entry is skipped.
                if (m_arName2Obj.ContainsKey(info.m_strName))
                {
                    Debug.LogError("Dublicate object name! - " + info.m_strName);
                }
                else
                {
                    m_arName2Obj.Add(info.m_strName, info);
                }
            }
        }

        /// <summary>
        /// The old pools are cleaned before being replaced, so the factory stays usable afterwards
        /// with empty pools.
        /// </summary>
        public void Cleanup()
        {
            if (m_effectsPool != null)
            {
                m_effectsPool.Cleanup();                
            }

            if (m_bulletsPool != null)
            {
                m_bulletsPool.Cleanup();
            }

            m_effectsPool = new ObjectsPool(null);
            m_bulletsPool = new ObjectsPool(null);
        }

        public Sprite GetWeaponSprite(int iWeaponId)
        {
            // The weapon id is used directly as the array index.
            return m_weaponSprites[iWeaponId];
        }

        public void DumpPoolInfo()
        {
            // Diagnostic only. It logs the used count and flags pooled bullets that are null or
            // lack an ItemView.
            Debug.Log("Count:" + m_bulletsPool.ObjectsUsed);


            foreach (string strKey in m_bulletsPool.Pool.Keys)
            {
                foreach (ObjectInPool pToDump in m_bulletsPool.Pool[strKey])
                {
                    if (pToDump == null)
                    {
                        Debug.Log("NULLABLE OBJECT FOUND!");
                    }
                    else
                    {
                        ItemView itemView = pToDump.GetComponent<ItemView>();
                        if (itemView == null)
                        {
                            Debug.Log("LevelObjects.ItemView = null OBJECT FOUND!");
                        }
                    }
                }
            }
        }

        public InteractorView InstanceInteractor(int iInteratorId, int iInstanceId, Transform parent)
        {
            // An id past the end of the array or an empty slot returns null instead of throwing,
            // so callers must handle null.
            if (m_interactors.Length <= iInteratorId || m_interactors[iInteratorId] == null)
            {
                return null;
            }

            // The object is spawned at the parent's pose and then parented, which keeps that world
            // pose.
            InteractorView pNew = Instantiate(m_interactors[iInteratorId], parent.position, parent.rotation);

            pNew.transform.parent = parent;
            pNew.InstanceId = iInstanceId;
            pNew.InteractorId = iInteratorId;

            return pNew;
        }

        public Transform InstanceBullet(int iBulletId, Vector3 vPos)
        {
            return InstanceBullet(iBulletId, vPos, Quaternion.identity);
        }

        public Transform InstanceBullet(int iBulletId, Vector3 vPos, Quaternion qRol)
        {
            // The bullet prefab is picked by index, and its ObjectInPool component is handed to
            // the bullets pool.
            return m_bulletsPool.Instantiate(m_bullets[iBulletId].GetComponent<ObjectInPool>(), vPos, qRol).transform;
        }


        public Transform InstanceObject(string strName, Vector3 vPos)
        {
            return InstanceObject(strName, vPos, Quaternion.identity);
        }

        public Transform InstanceObject(string strName, Vector3 vPos, Quaternion qRol)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name.
            ObjectInfo info = m_arName2Obj[strName];
            Transform trNew = Instantiate(info.m_prefab, vPos, qRol);

            // The object is parented under the current rules object if there is one; otherwise it
            // stays at the scene root.
            if (Core.Game.Instance.Rules != null)
            {
                trNew.parent = Core.Game.Instance.Rules.transform;
            }

            return trNew;
        }

        
        public ObjectInPool SpawnEffect(string strPrefabName, Transform where)
        {
            // The effect is looked up by prefab name in the effects pool.
            ObjectInPool pEffect = m_effectsPool.Instantiate(strPrefabName, where);
            ParticleSystem[] pss = pEffect.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem part in pss)
            {
                // Play is called on every child particle system, so a reused pooled effect starts
                // again.
                part.Play();
            }

            return pEffect;
        }

        public ObjectInPool SpawnEffect(Transform prefab, Transform where)
        {
            ObjectInPool pEffect = m_effectsPool.Instantiate(prefab.GetComponent<ObjectInPool>(), where);
            ParticleSystem[] pss = pEffect.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem part in pss)
            {
                part.Play();
            }

            return pEffect;
        }

        /// <summary>
        /// Аля дерьво но сойдет
        /// </summary>
        public ObjectInPool SpawnEffect(Transform prefab, Vector3 vPos, Quaternion qRol, float fNotUseTime)
        {
            ObjectInPool pEffect = m_effectsPool.Instantiate(prefab.GetComponent<ObjectInPool>(), vPos, qRol);

            ParticleSystem[] pss = pEffect.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem part in pss)
            {
                part.Play();
            }

            // SetNoUse is called only for a positive time. Zero or a negative value skips it.
            if (fNotUseTime > 0)
            {
                pEffect.SetNoUse(fNotUseTime);
            }

            return pEffect;
        }

        public TankView InstanceTankView(int iId, Transform parent)
        {
            TankView select = null;
            // Falls back to entry 0 when the id is past the end of the array or the slot is empty.
            // For example, with 3 tanks, id 5 selects m_tanks[0].
            if (m_tanks.Length <= iId)
            {
                select = m_tanks[0];
            }
            else if (m_tanks[iId] == null)
            {
                select = m_tanks[0];
            }
            else
            {
                select = m_tanks[iId];
            }

            TankView pNew = Instantiate(select, parent.position, parent.rotation);
            pNew.transform.parent = parent;
            // After parenting, the local pose is reset so the view sits exactly at the parent's
            // origin.
            pNew.transform.localPosition = Vector3.zero;
            pNew.transform.localRotation = Quaternion.identity;

            return pNew;
        }

        /// <summary>
        /// Неэффективаая функция
        /// </summary>
        public EmojiInfo? FindEmoji(string tag)
        {
            // Linear scan that returns the first entry whose tag matches, or null if none does.
            // Because EmojiInfo is returned as a nullable value type, the caller gets a copy.
            foreach (EmojiInfo info in m_emoji)
            {
                if(info.m_tag == tag)
                {
                    return info;
                }
            }

            return null;
        }
    }
}
