using UnityEngine;

namespace Core
{
    // What the game keeps with a battle item (Item.UserData): the object that shows it.
    public class ItemUserData
    {
        public Transform m_unityObject;
    }
}
