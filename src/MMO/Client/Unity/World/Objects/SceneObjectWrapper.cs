using System;
using System.Collections;
using System.Collections.Generic;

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
