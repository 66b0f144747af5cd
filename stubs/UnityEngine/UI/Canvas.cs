// Stand-in for Unity's Canvas, CanvasGroup and Sprite (stubs/UnityEngine), and UnityEngine.UI's CanvasScaler and layout groups.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }

    // Selectables under a group whose interactable is false are not interactable (see Selectable.IsInteractable).
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    // Only referenced and assigned by the game (Image.sprite, icons); it has no members of its own here.
    public class Sprite : Object
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class CanvasScaler : UIBehaviour
    {
    }

    // Not a layout engine: the game only toggles enabled to make the grid rebuild.
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}
