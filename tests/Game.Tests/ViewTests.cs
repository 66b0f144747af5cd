/*
 * Builds shadow setups and view objects in code on the Views level. It checks them through the
 * global shader state they leave: keywords, the _CustomShadowMap0 and _CustomScreenShadow
 * textures, and the _World2CustomShadow matrices. Lod and ShadowedCamera give the shadow tests one
 * sun, one main camera and one LOD. EngineLoop.Frame then lets CameraShadows render, except in one
 * test that drives a ShadowController by hand. The view tests step frames with Play.Frames or
 * EngineLoop.Frame and feed pointer input through Input.Set.
 */
using System.Collections.Generic;
using System.Linq;
using Shadows;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using Xunit;

namespace Tests
{
    // The rendering helpers and the small view behaviours, on objects built as a level holds them.
    public class ViewTests : LoggedErrors
    {
        // ---- cascaded shadows ----

        // A LOD as the inspector fills it: cascades end at the given ranges, one blur pass, four-tap PCF.
        static ShadowCollector.LOD Lod(float range0, float range1, float range2, float range3)
        {
            // Two 512 x 512 cascades per side make the 1024 x 1024 atlas expected for four. The -1
            // masks set every bit, so every layer casts and receives.
            return new ShadowCollector.LOD
            {
                shadowRange0 = range0,
                shadowRange1 = range1,
                shadowRange2 = range2,
                shadowRange3 = range3,
                shadowMapCascadeWidth = 512,
                shadowMapCascadeHeight = 512,
                shadowCastersLayerMask = -1,
                shadowRecieversLayerMask = -1,
                shadowMapShader = Shader.Find("Custom/ShadowMap"),
                screenShadowShader = Shader.Find("Custom/ScreenShadow"),
                screenShadowHorizDownScale = 1,
                screenShadowVertDownScale = 1,
                screenShadowBlurShader = Shader.Find("Hidden/ScreenShadowBlur"),
                screenShadowBlurPassIndex0 = 0,
                screenShadowBlurHorizDownScale0 = 1,
                screenShadowBlurVertDownScale0 = 0,
                screenShadowBlurPassIndex1 = -2,
                pcfMode = ShadowCollector.PCFMode.PCF4,
                shadowColor = new Color(0f, 0f, 0f, 0.5f),
            };
        }

        // The battle level's sun carrying the shadow settings, and its camera carrying CameraShadows.
        static Camera ShadowedCamera(params ShadowCollector.LOD[] lods)
        {
            // The tests later find the sun with FindObjectOfType<Light>, so it has to be the one
            // light in the loaded level.
            Play.Load("Views");
            GameObject sun = new GameObject("Sun");
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            // Soft to begin with, so the tests can see the collector change it: to None when it
            // takes over, or to Hard when it has no range.
            sun.AddComponent<Light>().shadows = LightShadows.Soft;
            ShadowCollector collector = sun.AddComponent<ShadowCollector>();
            collector._lods = lods;
            collector._sceneBoundsMin = new Vector3(-300f, -20f, -300f);
            collector._sceneBoundsMax = new Vector3(300f, 60f, 300f);
            GameObject view = new GameObject("Main Camera");
            view.tag = "MainCamera";
            // The camera sits 8 up and 20 back, facing +z and pitched 15 degrees down. A point 100
            // along its view lands near y -18 and z 77, still inside the scene bounds above.
            view.transform.position = new Vector3(0f, 8f, -20f);
            view.transform.rotation = Quaternion.Euler(15f, 0f, 0f);
            Camera camera = view.AddComponent<Camera>();
            view.AddComponent<CameraShadows>().defaultShadowCollector = collector;
            return camera;
        }

        static GameObject Named(string name)
        {
            // Searches among camera objects, since the tests look for shadow cameras by name. It
            // returns null when no active one has the name, which the tests read as that camera
            // not existing.
            return Object.FindObjectsOfType<Camera>().Select(c => c.gameObject).FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        [Fact]
        public void CameraShadowsActivateRenderEachFrameAndDeactivate()
        {
            Camera camera = ShadowedCamera(Lod(10f, 30f, 60f, 100f));
            Light sun = Object.FindObjectOfType<Light>();
            EngineLoop.Frame();

            // Activated: the light's own shadows give way to four cascades packed in one 2x2 atlas.
            Assert.Equal(LightShadows.None, sun.shadows);
            Assert.True(Shader.IsKeywordEnabled("CUSTOM_SHADOWS_SCREEN"));
            Assert.True(Shader.IsKeywordEnabled("CUSTOM_SHADOWS_CASCADES_4"));
            Assert.True(Shader.IsKeywordEnabled("CUSTOM_SHADOWS_PCF4"));
            RenderTexture atlas = (RenderTexture)Shader.GetGlobalTexture("_CustomShadowMap0");
            Assert.Equal(new[] { 1024, 1024 }, new[] { atlas.width, atlas.height });
            Assert.Equal(RenderTextureFormat.Depth, atlas.format);
            Assert.All(new[] { "ShadowMapCamera0", "ShadowMapCamera1", "ShadowMapCamera2", "ShadowMapCamera3", "ScreenShadowMapCamera" }, name => Assert.NotNull(Named(name)));

            // Rendered: each cascade's slice of the view, on the view axis, falls in its own tile of the atlas.
            float[] middles = { 5f, 20f, 45f, 80f };
            // middles are the centres of the slices 0-10, 10-30, 30-60 and 60-100. Each tile spans
            // 0.5 in u and v from its corner.
            Vector2[] tiles = { new Vector2(0f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 0.5f), new Vector2(0.5f, 0.5f) };
            for (int i = 0; i < 4; i++)
            {
                // The matrix takes a world point to atlas coordinates. For example, cascade 2's
                // point 45 along the view must land with u in 0-0.5 and v in 0.5-1.
                Vector3 uv = Shader.GetGlobalMatrix("_World2CustomShadow" + i).MultiplyPoint(camera.transform.position + camera.transform.forward * middles[i]);
                Assert.InRange(uv.x, tiles[i].x, tiles[i].x + 0.5f);
                Assert.InRange(uv.y, tiles[i].y, tiles[i].y + 0.5f);
            }
            Texture screen = Shader.GetGlobalTexture("_CustomScreenShadow");
            Assert.Equal(new[] { 320, 360 }, new[] { screen.width, screen.height });

            // Deactivated with its camera: keywords off, the shadow cameras and maps gone.
            camera.gameObject.SetActive(false);
            EngineLoop.Frame();
            Assert.False(Shader.IsKeywordEnabled("CUSTOM_SHADOWS_SCREEN"));
            // Unity's == reports the destroyed render texture as null, and the global slot is
            // emptied as well.
            Assert.True(atlas == null && Shader.GetGlobalTexture("_CustomShadowMap0") == null);
            Assert.Null(Named("ShadowMapCamera0"));
        }

        // The cascades that the LOD's ranges give (each range past the one before adds one), and how they are packed.
        [Theory]
        [InlineData(10f, 0f, 0f, 0f, 1, 0, 0, 0, null)]
        [InlineData(10f, 30f, 0f, 0f, 2, 0, 0, 0, null)]
        [InlineData(10f, 30f, 20f, 100f, 2, 0, 0, 0, null)]
        [InlineData(10f, 30f, 60f, 0f, 3, 0, 0, 0, null)]
        [InlineData(10f, 30f, 60f, 100f, 4, 0, 0, 0, null)]
        [InlineData(10f, 30f, 60f, 0f, 3, 1, 2, 0, "CUSTOM_SHADOW_MAPS_3")]
        [InlineData(10f, 30f, 60f, 100f, 4, 0, 1, 1, "CUSTOM_SHADOW_MAPS_2_01")]
        [InlineData(10f, 30f, 60f, 100f, 4, 0, 0, 2, "CUSTOM_SHADOW_MAPS_2_012")]
        [InlineData(10f, 30f, 60f, 100f, 4, 1, 2, 3, "CUSTOM_SHADOW_MAPS_4")]
        public void ShadowCascadesFollowTheRangesAndSkipSchedule(float range0, float range1, float range2, float range3, int cascades, int skip1, int skip2, int skip3, string maps)
        {
            // Counting stops at the first range not past the one before. For example, 10, 30, 20,
            // 100 gives two cascades: 20 is not past 30, even though 100 is past 20.
            ShadowCollector.LOD lod = Lod(range0, range1, range2, range3);
            lod.cascadeRegularSkipParams.skipCount1 = skip1;
            lod.cascadeRegularSkipParams.skipCount2 = skip2;
            lod.cascadeRegularSkipParams.skipCount3 = skip3;
            ShadowedCamera(lod);
            EngineLoop.Frame();
            // Only the keyword for the cascade count is on; a single cascade turns on none of the
            // three.
            for (int n = 2; n <= 4; n++) Assert.Equal(n == cascades, Shader.IsKeywordEnabled("CUSTOM_SHADOWS_CASCADES_" + n));
            for (int i = 0; i < 4; i++) Assert.Equal(i < cascades, Named("ShadowMapCamera" + i) != null);
            string[] variants = { "2_0", "2_01", "2_012", "3", "3_01", "3_12", "4" };
            // At most one of the seven map variants is on. When the row gives null (every row with
            // all skip counts at zero) none is on; otherwise it is the one named.
            Assert.Equal(maps == null ? new string[0] : new[] { maps }, variants.Select(v => "CUSTOM_SHADOW_MAPS_" + v).Where(Shader.IsKeywordEnabled));
        }

        [Fact]
        public void ShadowsWithoutRangeLeaveTheLightItsOwn()
        {
            ShadowedCamera(Lod(0f, 30f, 60f, 100f));
            Light sun = Object.FindObjectOfType<Light>();
            // Switched off just before the frame. The Hard seen afterwards is therefore written by
            // the collector, not left over from Soft.
            sun.shadows = LightShadows.None;
            EngineLoop.Frame();
            Assert.Equal(LightShadows.Hard, sun.shadows);
            Assert.False(Shader.IsKeywordEnabled("CUSTOM_SHADOWS_SCREEN"));
            Assert.Null(Named("ShadowMapCamera0"));
        }

        // Turns of over 10 degrees a frame skip the third cascade for 3 frames, turns of over 30 the far one instead.
        static ShadowCollector.LOD TurningLod()
        {
            ShadowCollector.LOD lod = Lod(10f, 30f, 60f, 100f);
            lod.fastCameraRotationSpeed = 10f;
            lod.ultraFastCameraRotationSpeed = 30f;
            lod.cascadeFastSkipParams.skipCount2 = 3;
            lod.cascadeUltraFastSkipParams.skipCount3 = 3;
            return lod;
        }

        // On a turn past the ultra-fast angle the far cascade keeps its last map for the frames its ultra-fast skip count
        // gives; once still, it follows. On turns between the two angles the third cascade keeps its map by the fast count.
        [Fact]
        public void FastTurnsSkipTheFarCascade()
        {
            Camera camera = ShadowedCamera(TurningLod());
            EngineLoop.Frame();
            Matrix4x4 near = Shader.GetGlobalMatrix("_World2CustomShadow0"), far = Shader.GetGlobalMatrix("_World2CustomShadow3");

            // Yaw 0 to 45 in one frame is 45 degrees, past the ultra-fast 30. Cascade 0 follows
            // the turn; cascade 3 keeps its matrix.
            camera.transform.rotation = Quaternion.Euler(15f, 45f, 0f);
            EngineLoop.Frame();
            Assert.NotEqual(near, Shader.GetGlobalMatrix("_World2CustomShadow0"));
            Assert.Equal(far, Shader.GetGlobalMatrix("_World2CustomShadow3"));

            near = Shader.GetGlobalMatrix("_World2CustomShadow0");
            // A frame with no turn: cascade 0's matrix stays as it was, and cascade 3 renders
            // again.
            EngineLoop.Frame();
            Assert.Equal(near, Shader.GetGlobalMatrix("_World2CustomShadow0"));
            Assert.NotEqual(far, Shader.GetGlobalMatrix("_World2CustomShadow3"));

            // Yaw 45 to 65 and then 65 to 85 are 20-degree turns, between the fast 10 and the
            // ultra-fast 30. The third cascade's matrix from after the first turn is kept through
            // the second, while the far cascade moves with each.
            camera.transform.rotation = Quaternion.Euler(15f, 65f, 0f);
            EngineLoop.Frame();
            Matrix4x4 third = Shader.GetGlobalMatrix("_World2CustomShadow2");
            far = Shader.GetGlobalMatrix("_World2CustomShadow3");
            camera.transform.rotation = Quaternion.Euler(15f, 85f, 0f);
            EngineLoop.Frame();
            Assert.Equal(third, Shader.GetGlobalMatrix("_World2CustomShadow2"));
            Assert.NotEqual(far, Shader.GetGlobalMatrix("_World2CustomShadow3"));
        }

        // Set to a second camera, the controller keeps its turn angles: a slow turn skips no cascade.
        [Fact]
        public void ASecondViewCameraKeepsTheTurnAngles()
        {
            Camera camera = ShadowedCamera(TurningLod());
            // Without CameraShadows, only this controller renders, and only when Render is called
            // here.
            Object.DestroyImmediate(camera.GetComponent<CameraShadows>());
            Light sun = Object.FindObjectOfType<Light>();
            ShadowController controller = new ShadowController(Object.FindObjectOfType<ShadowCollector>());
            controller.SetViewCamera(new GameObject("Other").AddComponent<Camera>(), sun);
            controller.SetViewCamera(camera, sun);
            controller.Render();
            Matrix4x4 far = Shader.GetGlobalMatrix("_World2CustomShadow3");
            // Yaw 0 to 5 is under both the 10 and 30 degree speeds, so the far cascade has to
            // render again rather than keep its matrix.
            camera.transform.rotation = Quaternion.Euler(15f, 5f, 0f);
            controller.Render();
            Assert.NotEqual(far, Shader.GetGlobalMatrix("_World2CustomShadow3"));
            controller.Destroy();
        }

        // ---- pre-baked shadow ----

        // What a mech's root does with the zone it enters, as a view that takes the zone's shadow would.
        class ShadowReceiver : MonoBehaviour
        {
            GlobalShadowTrigger m_zone;
            public GlobalShadowTrigger Zone { get { return m_zone; } }
            /// <summary>
            /// The exit clears only when the leaving zone is the stored one, so exiting an older
            /// zone doesn't drop a newer one.
            /// </summary>
            void OnShadowTriggerEnter(GlobalShadowTrigger zone) { m_zone = zone; }
            void OnShadowTriggerExit(GlobalShadowTrigger zone) { if (m_zone == zone) m_zone = null; }
        }

        [Fact]
        public void ShadowZoneHandsItsBakedShadowToWhatEntersAndLeaves()
        {
            Play.Load("Views");
            GameObject baker = new GameObject("ShadowCamera");
            baker.transform.position = new Vector3(0f, 50f, 0f);
            baker.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Camera ortho = baker.AddComponent<Camera>();
            ortho.orthographic = true;
            ortho.orthographicSize = 20f;
            ortho.nearClipPlane = 1f;
            // Looking straight down from y 50, size 20 covers x and z from -20 to 20. The clip
            // planes at 1 and 101 reach from y 49 down to -51.
            ortho.farClipPlane = 101f;
            GlobalShadowRender render = baker.AddComponent<GlobalShadowRender>();
            render.shadowTexture = new Texture2D(render.shadowSize, render.shadowSize);

            GameObject zone = new GameObject("ShadowZone");
            BoxCollider area = zone.AddComponent<BoxCollider>();
            area.isTrigger = true;
            // A trigger box of 40 x 20 x 40 at the origin: (5, 0, -10) lies inside it, while (100,
            // 0, 0) and (-100, 0, 0) lie outside.
            area.size = new Vector3(40f, 20f, 40f);
            GlobalShadowTrigger trigger = zone.AddComponent<GlobalShadowTrigger>();

            GameObject mech = new GameObject("Mech");
            // The Rigidbody is on the root and the collider on a child. The test depends on the
            // zone's messages reaching the root, where ShadowReceiver sits, rather than Body.
            mech.AddComponent<Rigidbody>().isKinematic = true;
            ShadowReceiver receiver = mech.AddComponent<ShadowReceiver>();
            GameObject body = new GameObject("Body");
            body.transform.SetParent(mech.transform, false);
            body.AddComponent<BoxCollider>();
            mech.transform.position = new Vector3(100f, 0f, 0f);
            EngineLoop.Frame();
            Assert.Null(receiver.Zone);

            mech.transform.position = new Vector3(5f, 0f, -10f);
            EngineLoop.Frame();
            Assert.Same(trigger, receiver.Zone);
            Assert.Same(render.shadowTexture, receiver.Zone.GetShadowTexture());
            // The baked camera sees 40 x 40 units from above: the mech's spot in its texture.
            Vector3 uv = receiver.Zone.GetShadowMatrix().MultiplyPoint(mech.transform.position);
            // u = (5 + 20) / 40 = 0.625 from x and v = (-10 + 20) / 40 = 0.25 from z, to three
            // decimals.
            Assert.Equal(0.625f, uv.x, 3);
            Assert.Equal(0.25f, uv.y, 3);

            mech.transform.position = new Vector3(-100f, 0f, 0f);
            EngineLoop.Frame();
            Assert.Null(receiver.Zone);
        }

        // ---- view behaviours ----

        [Fact]
        public void AnimationHideBlinksItsContent()
        {
            Play.Load("Views");
            AnimationHide blink = new GameObject("Warning").AddComponent<AnimationHide>();
            // At the 1/30 step that the rotation test below implies, 0.5 is 15 frames. So the
            // content is shown after 14 frames, hidden after 17 and shown again after 32.
            blink.m_fTime = 0.5f;
            GameObject content = blink.m_content.gameObject;
            Play.Frames(14);
            Assert.True(content.activeSelf);
            Play.Frames(3);
            Assert.False(content.activeSelf);
            Play.Frames(15);
            Assert.True(content.activeSelf);
        }

        [Fact]
        public void BlurBackgroundShowsTheBlurredScreenAtTheEndOfTheFrame()
        {
            Play.Load("Views");
            BlurBackground blur = new GameObject("DialogBack").AddComponent<BlurBackground>();
            Assert.False(blur.m_target.enabled);
            Assert.Equal(0f, blur.m_childrens.alpha);

            // After one frame the grabbed screen is shown at full screen size and the children are
            // fully opaque.
            EngineLoop.Frame();
            Assert.True(blur.m_target.enabled);
            Assert.Equal(1f, blur.m_childrens.alpha);
            Assert.Equal(new[] { Screen.width, Screen.height }, new[] { blur.m_target.texture.width, blur.m_target.texture.height });

            // Shown again, the dialog's new background takes the place of the last one, which goes.
            Texture first = blur.m_target.texture;
            // Toggled off and on, as a dialog shown a second time would be; two frames give the
            // new grab time to replace the old one.
            blur.enabled = false;
            blur.enabled = true;
            EngineLoop.Frame();
            EngineLoop.Frame();
            Assert.True(blur.m_target.texture != first && blur.m_target.texture != null);
            // A destroyed texture compares equal to null, so the old grab was destroyed and not
            // merely swapped out.
            Assert.True(first == null);
        }

        [Fact]
        public void ConstRotationSpinsOnlyWhileVisible()
        {
            Play.Load("Views");
            ConstRotation spin = new GameObject("Coin").AddComponent<ConstRotation>();
            spin.yangle = 90f;
            MeshRenderer look = spin.gameObject.AddComponent<MeshRenderer>();
            Play.Frames(31);
            // 31 frames reach 90 degrees, which puts 30 steps of 1/30 at 90 degrees a second.
            Assert.Equal(90f, spin.transform.localRotation.eulerAngles.y, 1);

            look.enabled = false;
            Play.Frames(15);
            Assert.Equal(90f, spin.transform.localRotation.eulerAngles.y, 1);

            // Seen again, it stands where the time since its start has turned it.
            look.enabled = true;
            Play.Frames(1);
            // 90 x 46 / 30 = 138. All 31 + 15 + 1 frames since the start count, less one as above,
            // including the hidden ones.
            Assert.Equal(90f * 46 / 30, spin.transform.localRotation.eulerAngles.y, 1);
        }

        [Fact]
        public void DragRotatorTurnsTheModelWhileItsPointerIsDown()
        {
            Play.Load("Views");
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            GameObject model = new GameObject("Mech");
            DragRotator drag = new GameObject("DragArea").AddComponent<DragRotator>();
            drag.m_rotateTarget = model.transform;
            // Set to the press point first, so the drag measures from x 640.
            Input.Set("mouseX", 640f);
            drag.OnPointerDown(new PointerEventData { pointerId = 1, position = new Vector2(640f, 360f) });

            // A tenth of the screen to the right turns it 40 degrees to the left.
            Input.Set("mouseX", 768f);
            // 768 - 640 = 128, and a tenth of the screen turns 40 degrees, so the yaw goes 360 -
            // 40 = 320.
            EngineLoop.Frame();
            Assert.Equal(320f, model.transform.eulerAngles.y, 1);

            // Another pointer's release doesn't end the drag; its own does.
            drag.OnPointerUp(new PointerEventData { pointerId = 2 });
            // 704 is 64 back from 768, half of 128, so the model turns 20 degrees back to 340.
            Input.Set("mouseX", 704f);
            EngineLoop.Frame();
            Assert.Equal(340f, model.transform.eulerAngles.y, 1);
            drag.OnPointerUp(new PointerEventData { pointerId = 1 });
            Input.Set("mouseX", 0f);
            EngineLoop.Frame();
            Assert.Equal(340f, model.transform.eulerAngles.y, 1);
        }
    }

    // Fails the test that logs an error or exception: the player loop logs what a message throws and goes on. What a
    // former test left running goes with its level first.
    public abstract class LoggedErrors : System.IDisposable
    {
        /// <summary>
        /// The handler adds to this list and Dispose reads it, each under a lock on the list.
        /// </summary>
        readonly List<string> m_errors = new List<string>();

        protected LoggedErrors()
        {
            Play.Load("Empty");
            // Subscribed only after Empty has loaded, so messages logged while the former level
            // goes don't count.
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string message, string stackTrace, LogType type)
        {
            // Warnings, plain logs and LogType.Assert don't fail the test.
            if (type == LogType.Error || type == LogType.Exception) lock (m_errors) m_errors.Add(message);
        }

        /// <summary>
        /// xUnit disposes each test's own instance after the test. The handler comes off the static
        /// event before the check, so it is removed even when the assertion fails, and Assert.Empty
        /// reports the collected messages.
        /// </summary>
        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            lock (m_errors) Assert.Empty(m_errors);
        }
    }
}
