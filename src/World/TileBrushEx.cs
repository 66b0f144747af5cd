using UnityEngine;

namespace World
{
    // A tile with several looks; m_iVariantId picks the one shown (the map keeps it when it copies the tile).
    public class TileBrushEx : TileBrush
    {
        public int m_iVariantId;
        public Transform[] m_arVariants;

        void Start()
        {
            if (m_arVariants == null)
            {
                return;
            }
            for (int i = 0; i < m_arVariants.Length; i++)
            {
                if (m_arVariants[i] != null)
                {
                    m_arVariants[i].gameObject.SetActive(i == m_iVariantId);
                }
            }
        }
    }
}
