/*
 * Builds a blurred snapshot of the current screen to use as a RawImage background. On enable it
 * hides the image and fades m_childrens to zero. A coroutine then waits for the end of the frame,
 * copies the screen into a texture, blurs it into a new RenderTexture and reveals both. Blur
 * downsamples to quarter size and applies a number of four-tap cone filter passes set by
 * iterations, through a shared material built from the Hidden/BlurEffectConeTap shader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public class BlurBackground : MonoBehaviour
    {
        public RawImage m_target;
        public CanvasGroup m_childrens;
        // Blur iterations - larger number means more blur.
        public int iterations = 3;

        // Blur spread for each iteration. Lower values
        // should be used when iterations > 3
        public float blurSpread = 0.2f;

        void OnEnable()
        {
            if (m_target == null)
            {
                m_target = GetComponent<RawImage>();
            }

            // The image and the children are hidden before the capture, so neither the old
            // background nor the overlay's own content ends up in the screenshot.
            m_target.enabled = false;
            m_childrens.alpha = 0;
            StartCoroutine(UpdateTarget());

        }

        IEnumerator UpdateTarget()
        {
            
            // We should only read the screen buffer after rendering is complete
            yield return new WaitForEndOfFrame();

            // Create a texture the size of the screen
            int width = Screen.width;
            int height = Screen.height;
            var tex = new Texture2D(width, height);

            // Read screen contents into the texture
            var textureRect = new Rect(0, 0, Screen.width, Screen.height);
            tex.ReadPixels(textureRect, 0, 0);

            // Apply uploads the pixels that were read to the GPU, so Blur can sample tex as a
            // source.
            tex.Apply();
            var rt = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            rt.filterMode = FilterMode.Bilinear;
            Blur(tex, rt);
            // The CPU texture is destroyed once it has been blurred. A RenderTexture left over
            // from an earlier enable is also destroyed before it is replaced, so repeated enables
            // do not pile up textures.
            Destroy(tex);
            if (m_target.texture is RenderTexture)
            {
                Destroy(m_target.texture);
            }
            m_target.texture = rt;
            m_target.enabled = true;
            m_childrens.alpha = 1;

        }

        /// <summary>
        /// Static, so every BlurBackground shares one material. It is created on first use and
        /// flagged DontSave so it is not saved with the scene.
        /// </summary>
        static Material m_Material = null;
        protected Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(Shader.Find("Hidden/BlurEffectConeTap"));
                    m_Material.hideFlags = HideFlags.DontSave;
                }
                return m_Material;
            }
        }
       

        // Performs one blur iteration.
        public void FourTapCone(RenderTexture source, RenderTexture dest, int iteration)
        {
            // The tap offset widens with each pass. With blurSpread 0.2, pass 0 uses 0.5, pass 1
            // uses 0.7 and pass 2 uses 0.9.
            float off = 0.5f + iteration * blurSpread;
            Graphics.BlitMultiTap(source, dest, material,
                new Vector2(-off, -off),
                new Vector2(-off, off),
                new Vector2(off, off),
                new Vector2(off, -off)
            );
        }

        // Downsamples the texture to a quarter resolution.
        private void DownSample4x(Texture source, RenderTexture dest)
        {
            float off = 1.0f;
            Graphics.BlitMultiTap(source, dest, material,
                new Vector2(-off, -off),
                new Vector2(-off, off),
                new Vector2(off, off),
                new Vector2(off, -off)
            );
        }

        void Blur(Texture source, RenderTexture destination)
        {
            // Blurring runs at a quarter of the size per axis. For example, a 1920x1080 screen is
            // blurred at 480x270, and the final Blit scales it back up into destination.
            int rtW = source.width / 4;
            int rtH = source.height / 4;
            RenderTexture buffer = RenderTexture.GetTemporary(rtW, rtH, 0);

            // Copy source to the 4x4 smaller texture.
            DownSample4x(source, buffer);

            // Blur the small texture
            for (int i = 0; i < iterations; i++)
            {
                RenderTexture buffer2 = RenderTexture.GetTemporary(rtW, rtH, 0);
                FourTapCone(buffer, buffer2, i);
                // Each pass takes a fresh temporary buffer and returns the previous one to the
                // pool, so at most two temporaries exist at once.
                buffer.Release();
                RenderTexture.ReleaseTemporary(buffer);
                buffer = buffer2;
            }
            Graphics.Blit(buffer, destination);
            buffer.Release();
            RenderTexture.ReleaseTemporary(buffer);
        }
    }
}
