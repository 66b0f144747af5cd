using UnityEngine;

namespace  LevelObjects
{

    /// <summary>
    /// Зона в которой убирается обьект с радара (для маскировки)
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class EnamyRadarHideZone : MonoBehaviour
    {
        void Start()
        {
            // The collider is made a trigger at runtime so the zone never blocks movement. Unity
            // sends trigger events only if one side has a Rigidbody.
            BoxCollider col = GetComponent<BoxCollider>();
            col.isTrigger = true;
        }

        void OnTriggerEnter(Collider col)
        {
            // The ItemView must be on the collider's own GameObject. Parents are not searched.
            ItemView item = col.GetComponent<ItemView>();
            if (item == null)
            {
                return;
            }

            //скрываем обьект попавший в зону
            item.HideFromRadar(true);
        }

        void OnTriggerExit(Collider col)
        {
            ItemView item = col.GetComponent<ItemView>();
            if (item == null)
            {
                return;
            }

            //показываем обьект покинувший зону
            item.HideFromRadar(false);
        }
    }
}
