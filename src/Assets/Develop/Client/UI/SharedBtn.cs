/*
 * Makes each click on the attached Button start a coroutine. The coroutine captures the whole
 * screen into a texture, passes it to the share utility with an empty first argument and a fixed
 * hashtag, and then destroys the texture.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    public class SharedBtn : MonoBehaviour
    {
        private void OnClick()
        {
            base.StartCoroutine(this.SaveScreenshot());
        }

        private void OnDestroy()
        {
            base.GetComponent<Button>().onClick.RemoveListener(new UnityAction(this.OnClick));
        }

        private IEnumerator SaveScreenshot()
        {
            // ReadPixels has to run after the frame has finished rendering, or it can capture an
            // unfinished frame.
            yield return new WaitForEndOfFrame();
            int width = Screen.width;
            int height = Screen.height;
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            tex.Apply();
            UM_ShareUtility.ShareMedia(string.Empty, "#WarBoxes", tex);
            Destroy(tex);
        }

        private void Start()
        {
            base.GetComponent<Button>().onClick.AddListener(new UnityAction(this.OnClick));
        }
    }
}
