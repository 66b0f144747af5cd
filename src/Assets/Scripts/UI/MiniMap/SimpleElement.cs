/*
 * Marks a scene object for the minimap. On enable it registers with the current rules' minimap one
 * frame later and can push its position every frame. It tells the minimap when it is disabled or
 * destroyed, and each call is skipped when the rules or the minimap are absent.
 */
using UnityEngine;
using System.Collections;

namespace UI.MiniMap
{
	public class SimpleElement : MonoBehaviour
	{
		public ETileType m_eType;
		public Color m_color;
		[Range(0, 3)]
		public int m_iLayerId;
		public bool m_updatePos;
	
		void OnEnable()
		{
			StartCoroutine(OnEnableDelay());
			if(m_updatePos)
				StartCoroutine(OnUpdateDelay());
		}

        void OnDisable()
        {
            if (Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.MiniMap != null)
            {
                Core.Game.Instance.Rules.MiniMap.OnDisableTile(this);
            }
            // Also ends the per-frame position loop and any pending registration.
            StopAllCoroutines();
        }

        void OnDestroy()
        {
            if (Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.MiniMap != null)
            {
                Core.Game.Instance.Rules.MiniMap.OnDestroyTile(this);
            }
        }

        IEnumerator OnEnableDelay()
        {
            yield return null;
            
            if(Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.MiniMap != null)
            {
                Core.Game.Instance.Rules.MiniMap.OnEnableTile(this);
            }
        }

        IEnumerator OnUpdateDelay()
		{
            yield return null;

            // Clearing m_updatePos ends the loop on its next frame.
            while (m_updatePos)
            {                
                if (Core.Game.Instance.Rules != null && Core.Game.Instance.Rules.MiniMap != null)
                {
                    Core.Game.Instance.Rules.MiniMap.UpdatePos(this);
                }
                
                yield return null;
            }
		}
		
	}
}
