using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;


namespace UI
{
    /// <summary>
    /// без EventSystem, затычка на клик
    /// </summary>
    public class Thimble : MonoBehaviour
    {
        public UnityEvent onClick;

        /// <summary>
        /// Unity sends OnMouseDown only to objects with a Collider.
        /// </summary>
        public void OnMouseDown()
        {
            onClick.Invoke();
        }
    }
}
