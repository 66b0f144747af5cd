using System;
using UnityEngine;

namespace Utils
{
    // An object that an ObjectsPool hands out again once it is no longer used.
    public class ObjectInPool : MonoBehaviour
    {
        // True when the pool hands it out again, false when it goes back to the pool.
        public Action<bool> onAwake;

        internal ObjectsPool Pool { get; set; }
        internal bool InUse { get; set; }

        // Goes back to the pool after fDelay seconds.
        public void SetNoUse(float fDelay)
        {
            CancelInvoke("ReturnToPool");
            if (fDelay > 0)
            {
                Invoke("ReturnToPool", fDelay);
            }
            else
            {
                ReturnToPool();
            }
        }

        void ReturnToPool()
        {
            if (!InUse)
            {
                return;
            }
            if (Pool != null)
            {
                Pool.Release(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
