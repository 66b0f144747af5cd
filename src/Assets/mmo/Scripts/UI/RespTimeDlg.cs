/*
 * Shows a countdown in m_text. ShowTimer starts a coroutine that displays the count, waits one
 * second and decrements, then hides the dialog once the count reaches zero or below. For example,
 * 3 shows 3, 2, 1, and 0 shows 0 once before hiding.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace UI
{
    public class RespTimeDlg : MonoBehaviour
    {
        public Text m_text;

        public void ShowTimer(int iCount)
        {
            StartCoroutine(AnimateTimer(iCount));
        }

        IEnumerator AnimateTimer(int iCount)
        {
            while(true)
            {
                m_text.text = iCount.ToString();
                yield return new WaitForSeconds(1f);

                --iCount;
                if(iCount <= 0)                
                    break;                                
            }

            gameObject.SetActive(false);
        }

        void Update()
        {

        }
    }
}
