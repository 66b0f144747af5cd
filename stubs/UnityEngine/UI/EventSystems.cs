// Stand-in for Unity's UnityEngine.EventSystems (stubs/UnityEngine): UIBehaviour, event data, the pointer handler interfaces,
// the event system's pointer input and EventTrigger.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
    }

    // Base of the UI components: the player loop calls these messages by name, and subclasses override them.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    // What Unity's event system with its input module does for the mouse (a touch's stand-in) each frame before the
    // scripts' Update: a press goes to the topmost active pointer handler whose rect holds the pointer (UI positions are
    // screen pixels), the release to that same object, and a click to it when released over it.
    public static class PointerInput
    {
        static GameObject s_pressed;

        internal static void Process()
        {
            PointerEventData data = new PointerEventData { position = Input.mousePosition };
            if (Input.GetMouseButtonDown(0))
            {
                s_pressed = Hit(data.position);
                Send<IPointerDownHandler>(s_pressed, h => h.OnPointerDown(data));
            }
            else if (s_pressed != null && !Input.GetMouseButton(0))
            {
                GameObject pressed = s_pressed;
                s_pressed = null;
                Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                if (Hit(data.position) == pressed) Send<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            }
        }

        static GameObject Hit(Vector2 point)
        {
            GameObject top = null;
            foreach (GameObject root in EngineLoop.SceneObjects().Where(g => g.transform.parent == null))
                root.transform.Walk(t =>
                {
                    Rect r = ((RectTransform)t).rect;
                    Vector3 s = t.lossyScale;
                    if (t.gameObject.activeInHierarchy && t.GetComponents<IPointerDownHandler>().Any(h => ((Behaviour)h).isActiveAndEnabled)
                        && new Rect(r.x * s.x, r.y * s.y, r.width * s.x, r.height * s.y).Contains(point - (Vector2)t.position)) top = t.gameObject;
                });
            return top;
        }

        static void Send<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (T handler in go.GetComponents<T>()) if (((Behaviour)(object)handler).isActiveAndEnabled) call(handler);
        }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    // The scene's list of pointer events, each with the calls wired to it.
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }

        public List<Entry> triggers = new List<Entry>();

        public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers) if (entry.eventID == id) entry.callback.Invoke(eventData);
        }
    }
}
