using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MMO.Client.Unity.World.Objects
{
    // A server object of the battle's level as the client knows it: its replicated properties by name. The level's own
    // components (Destroyable, DominationPoint) find theirs by the name of their GameObject.
    public class SceneObjectWrapper
    {
        readonly Hashtable m_properties = new Hashtable();

        public Action<string, object> PropertyChanged;

        // Null until the server has sent it.
        public object GetProperty(string strName)
        {
            return m_properties[strName];
        }

        internal void SetProperty(string strName, object value)
        {
            m_properties[strName] = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(strName, value);
            }
        }
    }

    // A level component that follows the server's scene object of its GameObject's name: from its start, it hears the
    // values already there of the properties that it reads, then each property that the server sends.
    public abstract class SceneObjectFollower : MonoBehaviour
    {
        SceneObjectWrapper m_object;

        protected abstract string[] Properties { get; }

        protected abstract void OnPropertyChanged(string strName, object value);

        void Start()
        {
            m_object = NetGame.Instance.Scene.Find(name);
            m_object.PropertyChanged += Hear;
            foreach (string strName in Properties)
            {
                Hear(strName, m_object.GetProperty(strName));
            }
        }

        void OnDestroy()
        {
            if (m_object != null)
            {
                m_object.PropertyChanged -= Hear;
            }
        }

        void Hear(string strName, object value)
        {
            if (value != null)
            {
                OnPropertyChanged(strName, value);
            }
        }
    }

    // The server objects of the battle's level (NetGame.Scene), and the rules' own properties.
    public class Scene
    {
        readonly Dictionary<string, SceneObjectWrapper> m_objects = new Dictionary<string, SceneObjectWrapper>();

        public Scene()
        {
            RulesImpl = new SceneObjectWrapper();
        }

        // The game rules' properties: a SceneObjectWrapper.
        public object RulesImpl { get; private set; }

        // The object of that name; its properties come with the server's item (EItemType.SceneObject) of that name.
        public SceneObjectWrapper Find(string strName)
        {
            SceneObjectWrapper obj;
            if (!m_objects.TryGetValue(strName, out obj))
            {
                m_objects[strName] = obj = new SceneObjectWrapper();
            }
            return obj;
        }

        // The server's item of a scene object: its properties now and as they change.
        internal void Attach(Item item)
        {
            SceneObjectWrapper obj = Find(item.Name);
            foreach (DictionaryEntry property in item.Property)
            {
                obj.SetProperty((string)property.Key, property.Value);
            }
            item.PropertyChanged += (changed, strName, value) => obj.SetProperty(strName, value);
        }
    }
}
