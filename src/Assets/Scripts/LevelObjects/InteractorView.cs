/*
 * Base component for interactors spawned under an item. On Start it spawns m_effect, if set, at
 * its own position and rotation, passing 3f to SpawnEffect, then calls OnStart for subclasses.
 * ItemView.OnRemoveInteractor matches InstanceId when destroying it.
 */
using UnityEngine;
using MMO.Common;
using MMO.Client.Unity;

namespace LevelObjects
{
    public class InteractorView : MonoBehaviour
    {
        public Transform m_effect;
        public int InteractorId
        {
            get;
            set;
        }
        public int InstanceId
        {
            get;
            set;
        }

        void Start()
        {
            //spawning effect
            if (m_effect != null)
                Factory.Instance.SpawnEffect(m_effect, transform.position, transform.rotation, 3f);

            OnStart();
        }

        protected virtual void OnStart() { }
    }
    public class ShieldInteractorView : InteractorView
    {
        
    }
}
