using UnityEngine;

using Core;
using EntryPoint;

namespace LevelObjects
{
    /// <summary>
    /// послушать когда игрок зашел в мир
    /// </summary>
    public class EnterToWorldListener : MonoBehaviour
    {
        void Start()
        {
            // Placing this object in a loaded scene reports the load once. The object then
            // destroys itself, so it cannot report again.
            Game.Instance.OnLoadingWorldComplite();
            AppEntry.DestroyGameObject(gameObject, 0);
        }
    }
}
