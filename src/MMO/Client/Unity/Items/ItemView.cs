using UnityEngine;

namespace MMO.Client.Unity.Items
{
    // The base of a level object that shows an Item.
    public class ItemView : MonoBehaviour
    {
        public Item Item { get; protected set; }
    }
}
