// Stand-in for Unity's UnityEngine.UI.ScrollRect (stubs/UnityEngine): the horizontal scroll position, kept and read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Not a layout engine: the position is stored clamped to [0, 1] (where a clamped or elastic ScrollRect settles)
    // rather than derived from the content's bounds.
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] float m_HorizontalNormalizedPosition;

        public float horizontalNormalizedPosition { get { return m_HorizontalNormalizedPosition; } set { m_HorizontalNormalizedPosition = Mathf.Clamp01(value); } }
    }
}
