/*
 * Renders custom cascaded shadows from a directional light for one view camera. Up to four
 * orthographic cameras draw depth into shadow map textures or shared atlases. A screen-space
 * camera then redraws the shadow receivers with a replacement shader into a downscaled texture,
 * and optional blur passes filter that texture before it is published as the global
 * _CustomScreenShadow. SetViewCamera computes per-LOD cascade projections and calls Activate,
 * which derives cascade counts, texture layouts and rotation thresholds; SetLOD(0) then builds the
 * textures, cameras, shader keywords and camera callbacks. Each frame, shadow map camera 0's
 * pre-cull fits every cascade camera and decides skips, the screen camera's post-render runs the
 * blurs, and the view camera's post-render releases the result.
 */
using System;
using UnityEngine;

namespace Shadows
{
    public class ShadowController
    {
        /// <summary>
        /// Per-LOD settings taken from the collector. This class also writes derived data into
        /// these entries: projection matrices, cascade centers and sizes, cascade count, texture
        /// layout variant and converted rotation thresholds. Every per-frame step reads the entry
        /// at _currentLODIndex.
        /// </summary>
        private ShadowCollector.LOD[] _lods;
        /// <summary>
        /// World-space box of the scene. Its eight corners, projected into the light's base space,
        /// set the limits that each cascade volume is clamped to in UpdateShadowMapCamera.
        /// </summary>
        private Vector3 _sceneBoundsMin;
        private Vector3 _sceneBoundsMax;

        /// <summary>
        /// Camera whose frustum the cascades cover. Null means no camera is bound, and Activate
        /// returns early in that case.
        /// </summary>
        private Camera _viewCamera;
        /// <summary>
        /// Projection times view of a shadow camera reset to a fixed pose: at the origin, with the
        /// light's rotation, orthographic size 1, aspect 1 and clip planes 0 to 2. World points
        /// transformed by it give x and y as distances along the light's right and up axes, and z
        /// grows by one unit per unit moved along the light's forward axis.
        /// </summary>
        private Matrix4x4 _shadowMapBaseViewProjectionMatrix;
        /// <summary>
        /// Maps a cascade camera's clip space, -1 to 1 on each axis, into texture coordinates
        /// inside that cascade's region of its shadow map. Only the diagonal and the last column
        /// are ever written, so every other entry keeps the zero default of the struct.
        /// </summary>
        private Matrix4x4 _projectionToShadowMatrix0;
        private Matrix4x4 _projectionToShadowMatrix1;
        private Matrix4x4 _projectionToShadowMatrix2;
        private Matrix4x4 _projectionToShadowMatrix3;

        /// <summary>
        /// Min and max of the scene box corners in base shadow space. CalculateSceneShadowVolume
        /// recomputes it whenever a shadow map camera is set up.
        /// </summary>
        private ShadowCollector.ShadowVolume _sceneShadowVolume;
        /// <summary>
        /// Light axes cached in Activate. UpdateShadowMapCamera uses them to turn base-space box
        /// centers back into world positions.
        /// </summary>
        private Vector3 _right;
        private Vector3 _up;
        private Vector3 _forward;

        /// <summary>
        /// Camera 0 is set up whenever shadows are active. Cameras 1 to 3 are set up only for LODs
        /// with that many cascades, and when unused their objects are deactivated rather than
        /// destroyed.
        /// </summary>
        private Camera _shadowMapCamera0;
        private Camera _shadowMapCamera1;
        private Camera _shadowMapCamera2;
        private Camera _shadowMapCamera3;

        /// <summary>
        /// Direction vector from the previous frame, compared by dot product to measure how fast
        /// the view turns. It is only updated while adaptive skipping is enabled for the current
        /// LOD.
        /// </summary>
        private Vector3 _lastCameraDirection;
        /// <summary>
        /// Active skip schedule. PreShadowMapsRender switches between the regular, fast and ultra
        /// fast parameter sets, and SetCascadeSkipMode loads the chosen set into the counts below.
        /// </summary>
        private ShadowCollector.CascadeSkipMode _currentCascadeSkipMode;
        /// <summary>
        /// Frame counters for cascades 1 to 3. A value of zero or less makes the cascade render and
        /// adds its skip count; a positive value is decremented and the camera is disabled for that
        /// frame.
        /// </summary>
        private int _cascadeSkipCounter1;
        private int _cascadeSkipCounter2;
        private int _cascadeSkipCounter3;
        /// <summary>
        /// Skip counts of the active schedule. Once a counter is in step, a count of n renders that
        /// cascade once every n + 1 frames.
        /// </summary>
        private int _cascadeSkipCount1;
        private int _cascadeSkipCount2;
        private int _cascadeSkipCount3;

        /// <summary>
        /// Camera that redraws shadow receivers from the view camera's position, using a
        /// replacement shader, into _screenShadowTexture.
        /// </summary>
        private Camera _screenShadowCamera;
        private RenderTextureFormat _intermediateScreenShadowTextureFormat;
        /// <summary>
        /// Formats chosen by SetupScreenShadowBlurMaterial, one for the first screen render target
        /// and one for the output of the first blur pass.
        /// </summary>
        private RenderTextureFormat _screenShadowTextureFormat0;
        private RenderTextureFormat _screenShadowTextureFormat1;
        /// <summary>
        /// Format used for the last texture of the screen shadow chain.
        /// </summary>
        private RenderTextureFormat _screenShadowTextureFormat;

        /// <summary>
        /// Index into _lods of the active LOD. A value equal to _lods.Length means no LOD is
        /// active.
        /// </summary>
        private int _currentLODIndex;

        /// <summary>
        /// Normalized viewport rectangle of each cascade inside its shadow map. Cascades that share
        /// an atlas get disjoint rectangles.
        /// </summary>
        private Rect _shadowMapRect0;
        private Rect _shadowMapRect1;
        private Rect _shadowMapRect2;
        private Rect _shadowMapRect3;

        /// <summary>
        /// Depth shadow maps. Several of these fields may reference the same atlas texture, and
        /// GetShadowMapTexture allows for that when it reuses textures.
        /// </summary>
        private RenderTexture _shadowMapTexture0;
        private RenderTexture _shadowMapTexture1;
        private RenderTexture _shadowMapTexture2;
        private RenderTexture _shadowMapTexture3;
        /// <summary>
        /// Temporary render texture with the screen shadow result. It exists from the screen
        /// camera's pre-cull until the view camera has rendered.
        /// </summary>
        private RenderTexture _screenShadowTexture;
        /// <summary>
        /// Material built from the LOD's blur shader and used by both blur passes.
        /// </summary>
        private Material _screenShadowBlurMaterial;

        private Light _light;
        /// <summary>
        /// _isStarted guards the one-time conversion of rotation thresholds from degrees to
        /// cosines.
        /// </summary>
        private bool _isStarted;
        /// <summary>
        /// Keeps the camera callbacks from being added twice.
        /// </summary>
        private bool _isSubscribedToCameraEvents;
        private bool _isSubscribedToQualityManager;

        /// <summary>
        /// Builds a new LOD array of the collector's length holding its entries, keeps the scene
        /// bounds, and picks the screen shadow formats once from what the device supports. Nothing
        /// is rendered until SetViewCamera supplies a camera and a light.
        /// </summary>
        public ShadowController(ShadowCollector shadowCollectorParams)
        {
            _lods = new ShadowCollector.LOD[shadowCollectorParams._lods.Length];
            for (var i = 0; i < shadowCollectorParams._lods.Length; i++)
            {
                _lods[i] = shadowCollectorParams._lods[i];
            }
            _sceneBoundsMax = shadowCollectorParams._sceneBoundsMax;
            _sceneBoundsMin = shadowCollectorParams._sceneBoundsMin;
            // RGHalf is a two-channel half-float format, and it serves textures that a later blur
            // pass reads. Devices without it fall back to RGB565.
            _intermediateScreenShadowTextureFormat = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGHalf) ? RenderTextureFormat.RGHalf : RenderTextureFormat.RGB565;
            // The last texture of the chain uses the single-channel R8 format where supported, and
            // RGB565 otherwise.
            _screenShadowTextureFormat = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8) ? RenderTextureFormat.R8 : RenderTextureFormat.RGB565;
        }

        /// <summary>
        /// Returns the bound camera, or null once ClearViewCamera has released it.
        /// </summary>
        public Camera GetViewCamera()
        {
            return _viewCamera;
        }

        /// <summary>
        /// Renders shadow map camera 0 and the screen shadow camera explicitly. Rendering camera 0
        /// raises its pre-cull callback, which fits all cascade cameras and binds and clears the
        /// first shadow map. That is why camera 0 is rendered before the screen shadow camera here.
        /// Cameras 1 to 3 are not rendered by this method.
        /// </summary>
        public void Render()
        {
            if (_shadowMapCamera0 != null)
            {
                _shadowMapCamera0.Render();
            }
            if (_screenShadowCamera != null)
            {
                _screenShadowCamera.Render();
            }
        }

        /// <summary>
        /// Binds a view camera and a light. A repeated call with the same pair does nothing. The
        /// camera's field of view, aspect and near plane are captured here, so later changes to
        /// them take effect only when a different camera or light is set.
        /// </summary>
        public void SetViewCamera(Camera camera, Light light)
        {
            if (_viewCamera == camera && _light == light)
            {
                return;
            }
            // Setting the index to the inactive value makes the SetLOD(0) inside Activate rebuild
            // everything. Without it, SetLOD's same-index check would skip the rebuild whenever
            // LOD 0 was already active for the previous camera.
            _currentLODIndex = _lods.Length;
            _viewCamera = camera;
            _light = light;
            var fov = camera.fieldOfView;
            var aspect = camera.aspect;
            var nearClipPlane = camera.nearClipPlane;
            for (var i = 0; i < _lods.Length; i++)
            {
                SetupViewCameraShadowsParams(ref _lods[i], fov, aspect, nearClipPlane);
            }
            // Activate needs the per-LOD matrices computed above. The screen camera settings are
            // applied afterwards so that they copy the new view camera.
            Activate();
            ApplySettingsToScreenShadowCamera();
        }

        /// <summary>
        /// Acts only on the camera that is currently bound. A call with any other camera leaves the
        /// controller unchanged.
        /// </summary>
        public void ClearViewCamera(Camera camera)
        {
            if (ReferenceEquals(_viewCamera, camera))
            {
                _viewCamera = null;
                Deactivate();
            }
        }

        /// <summary>
        /// For one LOD, computes a perspective projection for each cascade's depth slice of the
        /// view frustum. It also records where each slice lies in clip-space depth. A slice exists
        /// only while the ranges keep increasing, range0 &lt; range1 &lt; range2 &lt; range3, and
        /// the first range that does not increase ends the chain.
        /// </summary>
        private void SetupViewCameraShadowsParams(ref ShadowCollector.LOD lod, float fov, float aspect, float nearClipPlane)
        {
            // Cascade 0 always spans from the near plane to range0, even when it is the only
            // cascade.
            lod.cameraShadowsRangeProjectionMatrix0 = Matrix4x4.Perspective(fov, aspect, nearClipPlane, lod.shadowRange0);
            if (lod.shadowRange0 < lod.shadowRange1)
            {
                lod.cameraShadowsRangeProjectionMatrix1 = Matrix4x4.Perspective(fov, aspect, lod.shadowRange0, lod.shadowRange1);
                Matrix4x4 projectionMatrix0;
                Vector4 depth1;
                if (lod.shadowRange1 < lod.shadowRange2)
                {
                    lod.cameraShadowsRangeProjectionMatrix2 = Matrix4x4.Perspective(fov, aspect, lod.shadowRange1, lod.shadowRange2);
                    Vector4 depth2;
                    if (lod.shadowRange2 < lod.shadowRange3)
                    {
                        lod.cameraShadowsRangeProjectionMatrix3 = Matrix4x4.Perspective(fov, aspect, lod.shadowRange2, lod.shadowRange3);
                        // Every slice boundary is projected with this single matrix, which spans
                        // from the near plane to the farthest range in use. As a result all
                        // centers and sizes share one clip-space depth scale.
                        projectionMatrix0 = Matrix4x4.Perspective(fov, aspect, nearClipPlane, lod.shadowRange3);
                        // Each boundary distance goes in as a positive z with w = 1, and the z of
                        // the result is used without dividing by w. Example with near 1 and two
                        // cascades ending at 10 and 100: m22 is about -1.0202 and m23 about
                        // -2.0202, so the distances 1, 10 and 100 map to about -3.04, -12.22 and
                        // -104.04.
                        depth2 = projectionMatrix0 * new Vector4(0.0f, 0.0f, lod.shadowRange2, 1.0f);
                        var depth3 = projectionMatrix0 * new Vector4(0.0f, 0.0f, lod.shadowRange3, 1.0f);
                        // The center is the negated midpoint of the two boundary depths. The
                        // stored size is the square of half their distance, because the center
                        // plus the nearer depth equals half of (nearer depth minus farther depth).
                        lod.shadowCascadeCenters.w = (depth2.z + depth3.z) * -0.5f;
                        lod.shadowCascadeSqHalfSizes.w = lod.shadowCascadeCenters.w + depth2.z;
                        lod.shadowCascadeSqHalfSizes.w *= lod.shadowCascadeSqHalfSizes.w;
                    }
                    else
                    {
                        projectionMatrix0 = Matrix4x4.Perspective(fov, aspect, nearClipPlane, lod.shadowRange2);
                        depth2 = projectionMatrix0 * new Vector4(0.0f, 0.0f, lod.shadowRange2, 1.0f);
                    }
                    depth1 = projectionMatrix0 * new Vector4(0.0f, 0.0f, lod.shadowRange1, 1.0f);
                    lod.shadowCascadeCenters.z = (depth2.z + depth1.z) * -0.5f;
                    lod.shadowCascadeSqHalfSizes.z = lod.shadowCascadeCenters.z + depth1.z;
                    lod.shadowCascadeSqHalfSizes.z *= lod.shadowCascadeSqHalfSizes.z;
                }
                else
                {
                    // With only two cascades the combined matrix ends at range1, and the z and w
                    // components of the center and size vectors are left untouched.
                    projectionMatrix0 = Matrix4x4.Perspective(fov, aspect, nearClipPlane, lod.shadowRange1);
                    depth1 = projectionMatrix0 * new Vector4(0.0f, 0.0f, lod.shadowRange1, 1.0f);
                }
                var depth0 = projectionMatrix0 * new Vector4(0.0f, 0.0f, lod.shadowRange0, 1.0f);
                // In the two-cascade example, y gets center 58.13 and a squared half size of about
                // 2108, from a half size of 45.91.
                lod.shadowCascadeCenters.y = (depth0.z + depth1.z) * -0.5f;
                lod.shadowCascadeSqHalfSizes.y = lod.shadowCascadeCenters.y + depth0.z;
                lod.shadowCascadeSqHalfSizes.y *= lod.shadowCascadeSqHalfSizes.y;
                var depthn = projectionMatrix0 * new Vector4(0.0f, 0.0f, nearClipPlane, 1.0f);
                // In the same example, x gets center 7.63 and a squared half size of about 21.1,
                // from a half size of 4.59.
                lod.shadowCascadeCenters.x = (depth0.z + depthn.z) * -0.5f;
                lod.shadowCascadeSqHalfSizes.x = lod.shadowCascadeCenters.x + depthn.z;
                lod.shadowCascadeSqHalfSizes.x *= lod.shadowCascadeSqHalfSizes.x;
            }
        }

        /// <summary>
        /// Runs for every camera through Camera.onPreCull while subscribed. Cameras are matched by
        /// reference, so only this controller's cameras do any work. The camera 0 branch does the
        /// per-frame fitting for all cascades, which relies on camera 0 culling before cameras 1 to
        /// 3.
        /// </summary>
        public void OnCameraPreCull(Camera camera)
        {
            if (ReferenceEquals(camera, _shadowMapCamera0))
            {
                PreShadowMapsRender();
            }
            else if (ReferenceEquals(camera, _shadowMapCamera1))
            {
                PreShadowMapRenderCascade1();
            }
            else if (ReferenceEquals(camera, _shadowMapCamera2))
            {
                PreShadowMapRenderCascade2();
            }
            else if (ReferenceEquals(camera, _shadowMapCamera3))
            {
                PreShadowMapRenderCascade3();
            }
            else if (ReferenceEquals(camera, _screenShadowCamera))
            {
                PreScreenShadowRender();
            }
        }

        /// <summary>
        /// After the screen shadow camera renders, runs the blurs and publishes the result. After
        /// the view camera renders, releases that result.
        /// </summary>
        private void OnCameraPostRender(Camera camera)
        {
            if (ReferenceEquals(camera, _screenShadowCamera))
            {
                PostScreenShadowRender();
            }
            else if (ReferenceEquals(camera, _viewCamera))
            {
                PostMainCameraRender();
            }
        }

        /// <summary>
        /// Per-frame work started by shadow map camera 0. It fits cascade 0 and binds and clears
        /// its texture. For multi-cascade LODs it then updates the skip schedule from the view
        /// rotation and either fits or disables each further cascade camera. The view matrix is
        /// read once, so every cascade uses the same camera pose for this frame.
        /// </summary>
        private void PreShadowMapsRender()
        {
            var worldToCameraMatrix = _viewCamera.worldToCameraMatrix;
            UpdateShadowMapCamera(ref _lods[_currentLODIndex].cameraShadowsRangeProjectionMatrix0, ref worldToCameraMatrix, ref _lods[_currentLODIndex].shadowVolumeCorrection0, ref _projectionToShadowMatrix0, "_World2CustomShadow0", _shadowMapCamera0);
            RenderTexture.active = _shadowMapTexture0;
            // The viewport spans the whole texture, so the clear below covers every cascade region
            // of an atlas that shares cascade 0's texture.
            GL.Viewport(new Rect(0, 0, _shadowMapTexture0.width, _shadowMapTexture0.height));
            GL.Clear(true, false, Color.black);
            if (1 < _lods[_currentLODIndex].cascadeCount)
            {
                // A threshold of -1, set by Activate, turns adaptive skipping off for this LOD.
                // The schedule then stays as SetLOD loaded it.
                if (-1.0f < _lods[_currentLODIndex].fastCameraRotationSpeed)
                {
                    // The third column of the view matrix serves as the direction. It has unit
                    // length when the camera transform has no scale, so its dot product with the
                    // previous frame's vector is the cosine of the angle between the two.
                    var cameraDirection = new Vector3(worldToCameraMatrix.m02, worldToCameraMatrix.m12, worldToCameraMatrix.m22);
                    var rotationSpeed = Vector3.Dot(cameraDirection, _lastCameraDirection);
                    // On the first frame the stored vector is zero, so the dot product is 0. With
                    // positive cosine thresholds, that selects the ultra fast set.
                    _lastCameraDirection = cameraDirection;
                    // Smaller cosines mean faster turns, because Activate stored the thresholds as
                    // cosines. Example with thresholds of 10 and 30 degrees, whose cosines are
                    // about 0.985 and 0.866: a dot of 0.95 selects the fast set, 0.80 the ultra
                    // fast set and 0.99 the regular set.
                    if (rotationSpeed < _lods[_currentLODIndex].fastCameraRotationSpeed)
                    {
                        if (rotationSpeed < _lods[_currentLODIndex].ultraFastCameraRotationSpeed)
                        {
                            // The mode is reloaded only when it changes, because
                            // SetCascadeSkipMode also resets the phase of counters 2 and 3.
                            if (_currentCascadeSkipMode != ShadowCollector.CascadeSkipMode.UltraFast)
                            {
                                SetCascadeSkipMode(ShadowCollector.CascadeSkipMode.UltraFast, ref _lods[_currentLODIndex].cascadeUltraFastSkipParams);
                            }
                        }
                        else if (_currentCascadeSkipMode != ShadowCollector.CascadeSkipMode.Fast)
                        {
                            SetCascadeSkipMode(ShadowCollector.CascadeSkipMode.Fast, ref _lods[_currentLODIndex].cascadeFastSkipParams);
                        }
                    }
                    else if (_currentCascadeSkipMode != ShadowCollector.CascadeSkipMode.Regular)
                    {
                        SetCascadeSkipMode(ShadowCollector.CascadeSkipMode.Regular, ref _lods[_currentLODIndex].cascadeRegularSkipParams);
                    }
                }
                // Example with a skip count of 2: at counter 0 the cascade renders and the counter
                // becomes 2. The next two frames count down to 1 and then 0 with the camera
                // disabled, and the fourth frame renders again.
                if (_cascadeSkipCounter1 <= 0)
                {
                    _cascadeSkipCounter1 += _cascadeSkipCount1;
                    UpdateShadowMapCamera(ref _lods[_currentLODIndex].cameraShadowsRangeProjectionMatrix1, ref worldToCameraMatrix, ref _lods[_currentLODIndex].shadowVolumeCorrection1, ref _projectionToShadowMatrix1, "_World2CustomShadow1", _shadowMapCamera1);
                }
                else
                {
                    // A disabled camera does not render this frame, so its region of the shadow
                    // map is not redrawn. PostScreenShadowRender enables it again before the next
                    // frame's decision.
                    _cascadeSkipCounter1--;
                    _shadowMapCamera1.enabled = false;
                }
                // Cascades 2 and 3 follow the same counter scheme, each with its own counter and
                // count.
                if (2 < _lods[_currentLODIndex].cascadeCount)
                {
                    if (_cascadeSkipCounter2 <= 0)
                    {
                        _cascadeSkipCounter2 += _cascadeSkipCount2;
                        UpdateShadowMapCamera(ref _lods[_currentLODIndex].cameraShadowsRangeProjectionMatrix2, ref worldToCameraMatrix, ref _lods[_currentLODIndex].shadowVolumeCorrection2, ref _projectionToShadowMatrix2, "_World2CustomShadow2", _shadowMapCamera2);
                    }
                    else
                    {
                        _cascadeSkipCounter2--;
                        _shadowMapCamera2.enabled = false;
                    }
                    if (3 < _lods[_currentLODIndex].cascadeCount)
                    {
                        if (_cascadeSkipCounter3 <= 0)
                        {
                            _cascadeSkipCounter3 += _cascadeSkipCount3;
                            UpdateShadowMapCamera(ref _lods[_currentLODIndex].cameraShadowsRangeProjectionMatrix3, ref worldToCameraMatrix, ref _lods[_currentLODIndex].shadowVolumeCorrection3, ref _projectionToShadowMatrix3, "_World2CustomShadow3", _shadowMapCamera3);
                        }
                        else
                        {
                            _cascadeSkipCounter3--;
                            _shadowMapCamera3.enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pre-cull for cascade 1. It switches to this cascade's texture and clears it, unless that
        /// texture is already the active target. That happens when the cascade shares the atlas
        /// bound for an earlier cascade, and skipping the clear keeps the regions already drawn
        /// there.
        /// </summary>
        private void PreShadowMapRenderCascade1()
        {
            if (_shadowMapTexture1 != RenderTexture.active)
            {
                RenderTexture.active = _shadowMapTexture1;
                GL.Viewport(new Rect(0, 0, _shadowMapTexture1.width, _shadowMapTexture1.height));
                GL.Clear(true, false, Color.black);
            }
        }

        /// <summary>
        /// Same handling as cascade 1, for cascade 2's texture.
        /// </summary>
        private void PreShadowMapRenderCascade2()
        {
            if (_shadowMapTexture2 != RenderTexture.active)
            {
                RenderTexture.active = _shadowMapTexture2;
                GL.Viewport(new Rect(0, 0, _shadowMapTexture2.width, _shadowMapTexture2.height));
                GL.Clear(true, false, Color.black);
            }
        }

        /// <summary>
        /// Same handling as cascade 1, for cascade 3's texture.
        /// </summary>
        private void PreShadowMapRenderCascade3()
        {
            if (_shadowMapTexture3 != RenderTexture.active)
            {
                RenderTexture.active = _shadowMapTexture3;
                GL.Viewport(new Rect(0, 0, _shadowMapTexture3.width, _shadowMapTexture3.height));
                GL.Clear(true, false, Color.black);
            }
        }

        /// <summary>
        /// Prepares the screen shadow pass each frame. It aligns the screen camera with the view
        /// camera, allocates a temporary target at the LOD's downscaled resolution, and publishes
        /// the cascade centers and squared half sizes that SetupViewCameraShadowsParams computed.
        /// </summary>
        private void PreScreenShadowRender()
        {
            // Only the position, rotation and field of view follow the view camera each frame. The
            // other settings come from ApplySettingsToScreenShadowCamera.
            _screenShadowCamera.transform.position = _viewCamera.transform.position;
            _screenShadowCamera.transform.rotation = _viewCamera.transform.rotation;
            _screenShadowCamera.fieldOfView = _viewCamera.fieldOfView;
            // This is normally null, because the view camera's post-render has already released
            // it. The check covers a frame in which the view camera did not render after the
            // previous screen pass.
            if (_screenShadowTexture != null)
            {
                RenderTexture.ReleaseTemporary(_screenShadowTexture);
            }
            // The downscales are bit shifts. A 1920 x 1080 view with shifts 1 and 2 gives a 960 x
            // 270 target.
            var renderTextureWidth = _viewCamera.pixelWidth >> _lods[_currentLODIndex].screenShadowHorizDownScale;
            var renderTextureHeight = _viewCamera.pixelHeight >> _lods[_currentLODIndex].screenShadowVertDownScale;
            // Format 0 is the intermediate format when a blur pass follows and the final format
            // otherwise. The 16 depth bits give the receiver pass a depth buffer.
            _screenShadowTexture = RenderTexture.GetTemporary(renderTextureWidth, renderTextureHeight, 16, _screenShadowTextureFormat0);
            _screenShadowTexture.filterMode = FilterMode.Bilinear;
            _screenShadowCamera.targetTexture = _screenShadowTexture;
            // The replacement shader is set again here every frame, in addition to the call in
            // ApplySettingsToScreenShadowCamera.
            _screenShadowCamera.SetReplacementShader(_lods[_currentLODIndex].screenShadowShader, _lods[_currentLODIndex].screenShadowShaderReplacementTag);
            Shader.SetGlobalVector("_ShadowCascadeCenters", _lods[_currentLODIndex].shadowCascadeCenters);
            Shader.SetGlobalVector("_ShadowCascadeSqHalfSizes", _lods[_currentLODIndex].shadowCascadeSqHalfSizes);
        }

        /// <summary>
        /// Runs up to two blur passes on the screen shadow texture. Each pass writes into a new
        /// temporary texture that may be downscaled again, and the input is released after each
        /// blit. The final texture is then published as _CustomScreenShadow. Afterwards the method
        /// unbinds the render target and re-enables the cascade cameras this LOD uses, so the next
        /// frame's skip logic starts from enabled cameras.
        /// </summary>
        private void PostScreenShadowRender()
        {
            if (_screenShadowTexture != null)
            {
                // A pass index above -2 enables the pass. An index of -1 is therefore accepted,
                // and Graphics.Blit treats -1 as drawing every pass of the material.
                if (-2 < _lods[_currentLODIndex].screenShadowBlurPassIndex0)
                {
                    var previousScreenShadowTexture = _screenShadowTexture;
                    // Example: a 960 x 540 input with both shifts at 1 is blurred into a 480 x 270
                    // texture.
                    var renderTextureWidth = _screenShadowTexture.width >> _lods[_currentLODIndex].screenShadowBlurHorizDownScale0;
                    var renderTextureHeight = _screenShadowTexture.height >> _lods[_currentLODIndex].screenShadowBlurVertDownScale0;
                    // The first pass writes format 1, which is the intermediate format when a
                    // second pass follows and the final format otherwise.
                    _screenShadowTexture = RenderTexture.GetTemporary(renderTextureWidth, renderTextureHeight, 0, _screenShadowTextureFormat1);
                    _screenShadowTexture.filterMode = FilterMode.Bilinear;
                    _screenShadowBlurMaterial.SetVector("_Params", _lods[_currentLODIndex].screenShadowBlurParams0);
                    Graphics.Blit(previousScreenShadowTexture, _screenShadowTexture, _screenShadowBlurMaterial, _lods[_currentLODIndex].screenShadowBlurPassIndex0);
                    // The input is released only after the blit that reads it.
                    RenderTexture.ReleaseTemporary(previousScreenShadowTexture);
                    if (-2 < _lods[_currentLODIndex].screenShadowBlurPassIndex1)
                    {
                        previousScreenShadowTexture = _screenShadowTexture;
                        renderTextureWidth = _screenShadowTexture.width >> _lods[_currentLODIndex].screenShadowBlurHorizDownScale1;
                        renderTextureHeight = _screenShadowTexture.height >> _lods[_currentLODIndex].screenShadowBlurVertDownScale1;
                        // The second pass always writes the final format.
                        _screenShadowTexture = RenderTexture.GetTemporary(renderTextureWidth, renderTextureHeight, 0, _screenShadowTextureFormat);
                        _screenShadowTexture.filterMode = FilterMode.Bilinear;
                        _screenShadowBlurMaterial.SetVector("_Params", _lods[_currentLODIndex].screenShadowBlurParams1);
                        Graphics.Blit(previousScreenShadowTexture, _screenShadowTexture, _screenShadowBlurMaterial, _lods[_currentLODIndex].screenShadowBlurPassIndex1);
                        RenderTexture.ReleaseTemporary(previousScreenShadowTexture);
                    }
                }
                // Published after the blurs, so shaders read the last texture in the chain.
                Shader.SetGlobalTexture("_CustomScreenShadow", _screenShadowTexture);
            }
            // Leaves no render texture bound once the shadow passes are done.
            RenderTexture.active = null;
            // Re-enables every cascade camera beyond camera 0 that the LOD uses, undoing the
            // disables made while skipping.
            if (1 < _lods[_currentLODIndex].cascadeCount)
            {
                _shadowMapCamera1.enabled = true;
                if (2 < _lods[_currentLODIndex].cascadeCount)
                {
                    _shadowMapCamera2.enabled = true;
                    if (3 < _lods[_currentLODIndex].cascadeCount)
                    {
                        _shadowMapCamera3.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// After the view camera has rendered with it, the screen shadow texture is unbound from
        /// shaders and returned to the temporary pool. Each one is held for a single frame.
        /// </summary>
        private void PostMainCameraRender()
        {
            if (_screenShadowTexture != null)
            {
                Shader.SetGlobalTexture("_CustomScreenShadow", null);
                RenderTexture.ReleaseTemporary(_screenShadowTexture);
                _screenShadowTexture = null;
            }
        }

        /// <summary>
        /// Loads a skip parameter set and re-derives counters 2 and 3 from counter 1 plus their
        /// offsets. This keeps those cascades at a fixed phase relative to cascade 1, and counter 1
        /// is left as is. A counter that ends up above its count is wrapped once. Example: counter
        /// 1 at 1 with offset 2 and count 2 gives 3, which wraps to 1.
        /// </summary>
        private void SetCascadeSkipMode(ShadowCollector.CascadeSkipMode skipMode, ref ShadowCollector.CascadeSkipParams skipParams)
        {
            _currentCascadeSkipMode = skipMode;
            _cascadeSkipCount1 = skipParams.skipCount1;
            _cascadeSkipCount2 = skipParams.skipCount2;
            _cascadeSkipCount3 = skipParams.skipCount3;
            _cascadeSkipCounter2 = _cascadeSkipCounter1 + skipParams.skipOffset2;
            if (_cascadeSkipCount2 < _cascadeSkipCounter2)
            {
                _cascadeSkipCounter2 -= _cascadeSkipCount2;
            }
            _cascadeSkipCounter3 = _cascadeSkipCounter1 + skipParams.skipOffset3;
            if (_cascadeSkipCount3 < _cascadeSkipCounter3)
            {
                _cascadeSkipCounter3 -= _cascadeSkipCount3;
            }
        }

        /// <summary>
        /// Object.Destroy is deferred to the end of the frame and works only in play mode. Outside
        /// play mode DestroyImmediate is used instead.
        /// </summary>
        private void SafeDestroy(UnityEngine.Object objectToDestroy)
        {
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(objectToDestroy);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(objectToDestroy);
            }
        }

        /// <summary>
        /// Releases everything this controller created. It unsubscribes the callbacks, destroys the
        /// cameras' game objects, the shadow map textures and the blur material, releases the
        /// temporary screen texture, and unbinds the matching shader globals. Unlike Deactivate, it
        /// destroys objects instead of disabling them and drops the LOD array.
        /// </summary>
        public void Destroy()
        {
            UnsubscribeFromCameraEvents();
            _light = null;
            if (_shadowMapCamera0 != null)
            {
                // Each camera's target texture is detached before its game object is destroyed.
                _shadowMapCamera0.targetTexture = null;
                SafeDestroy(_shadowMapCamera0.gameObject);
            }
            _shadowMapCamera0 = null;
            if (_shadowMapCamera1 != null)
            {
                _shadowMapCamera1.targetTexture = null;
                SafeDestroy(_shadowMapCamera1.gameObject);
            }
            _shadowMapCamera1 = null;
            if (_shadowMapCamera2 != null)
            {
                _shadowMapCamera2.targetTexture = null;
                SafeDestroy(_shadowMapCamera2.gameObject);
            }
            _shadowMapCamera2 = null;
            if (_shadowMapCamera3 != null)
            {
                _shadowMapCamera3.targetTexture = null;
                SafeDestroy(_shadowMapCamera3.gameObject);
            }
            _shadowMapCamera3 = null;
            if (_screenShadowCamera != null)
            {
                _screenShadowCamera.targetTexture = null;
                SafeDestroy(_screenShadowCamera.gameObject);
            }
            _screenShadowCamera = null;
            if (_shadowMapTexture0 != null)
            {
                Shader.SetGlobalTexture("_CustomShadowMap0", null);
                SafeDestroy(_shadowMapTexture0);
            }
            _shadowMapTexture0 = null;
            if (_shadowMapTexture1 != null)
            {
                Shader.SetGlobalTexture("_CustomShadowMap1", null);
                SafeDestroy(_shadowMapTexture1);
            }
            _shadowMapTexture1 = null;
            if (_shadowMapTexture2 != null)
            {
                Shader.SetGlobalTexture("_CustomShadowMap2", null);
                SafeDestroy(_shadowMapTexture2);
            }
            _shadowMapTexture2 = null;
            if (_shadowMapTexture3 != null)
            {
                Shader.SetGlobalTexture("_CustomShadowMap3", null);
                SafeDestroy(_shadowMapTexture3);
            }
            _shadowMapTexture3 = null;
            if (_screenShadowTexture != null)
            {
                Shader.SetGlobalTexture("_CustomScreenShadow", null);
                RenderTexture.ReleaseTemporary(_screenShadowTexture);
            }
            _screenShadowTexture = null;
            if (_screenShadowBlurMaterial != null)
            {
                SafeDestroy(_screenShadowBlurMaterial);
                _screenShadowBlurMaterial = null;
            }
            _lods = null;
        }

        /// <summary>
        /// Derives per-LOD cascade data and turns shadows on at LOD 0. For each LOD, the cascade
        /// count follows from how many of range0 &lt; range1 &lt; range2 &lt; range3 hold. The
        /// texture layout variant follows from which cascades share a regular skip schedule. The
        /// rotation thresholds are either disabled or converted to cosines.
        /// </summary>
        public void Activate()
        {
            // Returns without changing anything when no camera is bound or the device lacks Depth
            // render textures.
            if (_viewCamera == null || !SupportsShadows())
            {
                return;
            }
            // The light's axes are read only here. CommonSetupShadowMapCamera reads the light's
            // rotation again on every setup.
            _right = _light.transform.right;
            _up = _light.transform.up;
            _forward = _light.transform.forward;
            for (var i = 0; i < _lods.Length; i++)
            {
                // The ranges must strictly increase. A LOD whose range1 is not above range0 falls
                // through to the single-cascade branch at the end.
                if (_lods[i].shadowRange0 < _lods[i].shadowRange1)
                {
                    if (_lods[i].shadowRange1 < _lods[i].shadowRange2)
                    {
                        if (_lods[i].shadowRange2 < _lods[i].shadowRange3)
                        {
                            _lods[i].cascadeCount = 4;
                            _lods[i].maxShadowRange = _lods[i].shadowRange3;
                            // Four cascades: the regular schedules pick the layout. Cascade 1
                            // counts as differing from cascade 0 when its skip count is non-zero.
                            // A later cascade differs from the one before it when its count or
                            // offset differs, with offset 0 assumed for cascade 1. Differences at
                            // 1, 2 and 3 give Four; at 1 and 2, Three; at 1 and 3, Three12; at 1
                            // only, Two0; at 2 and 3, Three01; at 2 only, Two01.
                            if (_lods[i].cascadeRegularSkipParams.skipCount1 != 0)
                            {
                                if (_lods[i].cascadeRegularSkipParams.skipCount2 != _lods[i].cascadeRegularSkipParams.skipCount1 || _lods[i].cascadeRegularSkipParams.skipOffset2 != 0)
                                {
                                    if (_lods[i].cascadeRegularSkipParams.skipCount3 != _lods[i].cascadeRegularSkipParams.skipCount2 || _lods[i].cascadeRegularSkipParams.skipOffset3 != _lods[i].cascadeRegularSkipParams.skipOffset2)
                                    {
                                        _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Four;
                                    }
                                    else
                                    {
                                        _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Three;
                                    }
                                }
                                else if (_lods[i].cascadeRegularSkipParams.skipCount3 != _lods[i].cascadeRegularSkipParams.skipCount2 || _lods[i].cascadeRegularSkipParams.skipOffset3 != _lods[i].cascadeRegularSkipParams.skipOffset2)
                                {
                                    _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Three12;
                                }
                                else
                                {
                                    _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Two0;
                                }
                            }
                            else if (_lods[i].cascadeRegularSkipParams.skipCount2 != 0 || _lods[i].cascadeRegularSkipParams.skipOffset2 != 0)
                            {
                                if (_lods[i].cascadeRegularSkipParams.skipCount3 != _lods[i].cascadeRegularSkipParams.skipCount2 || _lods[i].cascadeRegularSkipParams.skipOffset3 != _lods[i].cascadeRegularSkipParams.skipOffset2)
                                {
                                    _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Three01;
                                }
                                else
                                {
                                    _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Two01;
                                }
                            }
                            else if (_lods[i].cascadeRegularSkipParams.skipCount3 != 0)
                            {
                                // Here cascades 1 and 2 have count 0 and offset 0, so only cascade
                                // 3's count is compared. Non-zero gives Two012, and zero gives
                                // One.
                                _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Two012;
                            }
                            else
                            {
                                _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.One;
                            }
                        }
                        else
                        {
                            _lods[i].cascadeCount = 3;
                            _lods[i].maxShadowRange = _lods[i].shadowRange2;
                            // Three cascades: a non-zero skip count for cascade 1 gives Three when
                            // cascade 2's count or offset differs from cascade 1's, and Two0
                            // otherwise. With cascade 1 unskipped, a non-zero count for cascade 2
                            // gives Two01, and anything else gives One.
                            if (_lods[i].cascadeRegularSkipParams.skipCount1 != 0)
                            {
                                if (_lods[i].cascadeRegularSkipParams.skipCount2 != _lods[i].cascadeRegularSkipParams.skipCount1 || _lods[i].cascadeRegularSkipParams.skipOffset2 != 0)
                                {
                                    _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Three;
                                }
                                else
                                {
                                    _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Two0;
                                }
                            }
                            else if (_lods[i].cascadeRegularSkipParams.skipCount2 != 0)
                            {
                                _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Two01;
                            }
                            else
                            {
                                _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.One;
                            }
                        }
                    }
                    else
                    {
                        _lods[i].cascadeCount = 2;
                        _lods[i].maxShadowRange = _lods[i].shadowRange1;
                        // Two cascades: a non-zero skip count for cascade 1 gives Two0, and zero
                        // gives One.
                        if (_lods[i].cascadeRegularSkipParams.skipCount1 != 0)
                        {
                            _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.Two0;
                        }
                        else
                        {
                            _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.One;
                        }
                    }
                    // A non-positive fast threshold disables adaptive skipping. The value -1 fails
                    // the -1 < threshold test in PreShadowMapsRender, so mode switching is skipped
                    // there.
                    if (_lods[i].fastCameraRotationSpeed <= 0.0f)
                    {
                        _lods[i].fastCameraRotationSpeed = -1.0f;
                    }
                    else
                    {
                        // When the regular, fast and ultra fast sets agree on every count and
                        // offset this LOD's cascades use, adaptive skipping is also disabled. The
                        // continue skips the degree conversion below for this LOD.
                        if (_lods[i].cascadeRegularSkipParams.skipCount1 == _lods[i].cascadeFastSkipParams.skipCount1 && _lods[i].cascadeRegularSkipParams.skipCount1 == _lods[i].cascadeUltraFastSkipParams.skipCount1)
                        {
                            if (_lods[i].cascadeCount == 2 || (_lods[i].cascadeRegularSkipParams.skipCount2 == _lods[i].cascadeFastSkipParams.skipCount2 && _lods[i].cascadeRegularSkipParams.skipCount2 == _lods[i].cascadeUltraFastSkipParams.skipCount2 && _lods[i].cascadeRegularSkipParams.skipOffset2 == _lods[i].cascadeFastSkipParams.skipOffset2 && _lods[i].cascadeRegularSkipParams.skipOffset2 == _lods[i].cascadeUltraFastSkipParams.skipOffset2 && (_lods[i].cascadeCount == 3 || (_lods[i].cascadeRegularSkipParams.skipCount3 == _lods[i].cascadeFastSkipParams.skipCount3 && _lods[i].cascadeRegularSkipParams.skipCount3 == _lods[i].cascadeUltraFastSkipParams.skipCount3 && _lods[i].cascadeRegularSkipParams.skipOffset3 == _lods[i].cascadeFastSkipParams.skipOffset3 && _lods[i].cascadeRegularSkipParams.skipOffset3 == _lods[i].cascadeUltraFastSkipParams.skipOffset3))))
                            {
                                _lods[i].fastCameraRotationSpeed = -1.0f;
                                continue;
                            }
                        }
                        // The angles turn into cosines on the first activation only.
                        if (!_isStarted)
                        {
                            // Example: 10 degrees becomes about 0.985 and 30 degrees about 0.866.
                            // Activate runs again for every new view camera, and without the guard
                            // a second run would take the cosine of a cosine.
                            _lods[i].fastCameraRotationSpeed = Mathf.Cos(_lods[i].fastCameraRotationSpeed * Mathf.Deg2Rad);
                            _lods[i].ultraFastCameraRotationSpeed = Mathf.Cos(_lods[i].ultraFastCameraRotationSpeed * Mathf.Deg2Rad);
                        }
                    }
                }
                else
                {
                    // Single cascade: no skipping and no rotation thresholds apply, because
                    // PreShadowMapsRender reads them only when there is more than one cascade.
                    _lods[i].cascadeCount = 1;
                    _lods[i].maxShadowRange = _lods[i].shadowRange0;
                    _lods[i].shadowMapsVariant = ShadowCollector.ShadowMapsVariant.One;
                }
            }
            // Marking the start after the loop lets every LOD convert its thresholds on the first
            // run.
            _isStarted = true;
            // Builds textures, cameras and keywords for the first LOD. SetLOD does nothing when
            // LOD 0 is already active.
            SetLOD(0);
        }

        /// <summary>
        /// Tears down the active LOD by passing SetLOD the out-of-range index. Camera objects are
        /// deactivated and kept, unlike in Destroy. When no LOD is active, SetLOD returns at once.
        /// </summary>
        public void Deactivate()
        {
            if (_isSubscribedToQualityManager)
            {
                _isSubscribedToQualityManager = false;
            }
            SetLOD(_lods.Length);
        }

        private void QualityLevelChanged(int newLevel, int oldLevel)
        {
        }

        /// <summary>
        /// Switches to LOD lodIndex. An index equal to _lods.Length, or a LOD whose range0 is at
        /// most 0.01, ends in the teardown at the bottom. The setup order matters: textures and
        /// rectangles must exist before SetupShadowMapCameras assigns them, and the blur material
        /// step chooses the screen formats that PreScreenShadowRender reads.
        /// </summary>
        private void SetLOD(int lodIndex)
        {
            if (lodIndex == _currentLODIndex)
            {
                return;
            }
            _currentLODIndex = lodIndex;
            if (_currentLODIndex < _lods.Length)
            {
                // A range0 above 0.01 is required for custom shadows. Smaller values fall back to
                // the light's own shadows.
                if (0.01f < _lods[_currentLODIndex].shadowRange0)
                {
                    // The light's built-in shadows are turned off while custom shadows are active.
                    if (_light != null)
                    {
                        if (_light.shadows != LightShadows.None)
                        {
                            _light.shadows = LightShadows.None;
                        }
                    }
                    SetupParameters();
                    SetupScreenShadowCamera();
                    SetupShadowMapTextures();
                    SetupShadowMapCameras();
                    SetupScreenShadowBlurMaterial();
                    // Counter 1 is lowered before the regular schedule is loaded, using the count
                    // still held from the previous schedule. Example on a fresh controller, where
                    // counts are 0, with offsets 1 and 2: counter 1 becomes -3, and
                    // SetCascadeSkipMode then sets counters 2 and 3 to -2 and -1. Every cascade
                    // therefore passes the <= 0 test on the first frame.
                    _cascadeSkipCounter1 -= _cascadeSkipCount1 + _lods[_currentLODIndex].cascadeRegularSkipParams.skipOffset2 + _lods[_currentLODIndex].cascadeRegularSkipParams.skipOffset3;
                    SetCascadeSkipMode(ShadowCollector.CascadeSkipMode.Regular, ref _lods[_currentLODIndex].cascadeRegularSkipParams);
                    SubscribeToCameraEvents();
                    Shader.SetGlobalColor("_ShadowColor0", _lods[_currentLODIndex].shadowColor);
                    // Enabling CUSTOM_SHADOWS_SCREEN is the final setup step, and the teardown
                    // below disables it again.
                    Shader.EnableKeyword("CUSTOM_SHADOWS_SCREEN");
                    return;
                }
                // Fallback for a too-small range: the light gets hard built-in shadows if it had
                // none, and the index is reset so the controller reads as inactive.
                if (_light != null && _light.shadows == LightShadows.None)
                {
                    _light.shadows = LightShadows.Hard;
                }
                _currentLODIndex = _lods.Length;
            }
            // The teardown destroys the shadow map textures but keeps the camera objects for
            // reuse.
            DestroyShadowMaps();
            DisableShadowCameras();
            UnsubscribeFromCameraEvents();
            Shader.DisableKeyword("CUSTOM_SHADOWS_SCREEN");
        }

        /// <summary>
        /// Shadow maps are Depth render textures, so the device has to support that format.
        /// </summary>
        public static bool SupportsShadows()
        {
            return SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth);
        }

        /// <summary>
        /// Sets global shader keywords and values for the active LOD. Every map-layout keyword is
        /// turned off first, then at most one is turned on from the cascade count and variant. At
        /// most one cascade-count keyword is enabled, followed by the bias and the PCF mode
        /// keywords.
        /// </summary>
        private void SetupParameters()
        {
            Shader.DisableKeyword("CUSTOM_SHADOW_MAPS_2_0");
            Shader.DisableKeyword("CUSTOM_SHADOW_MAPS_2_01");
            Shader.DisableKeyword("CUSTOM_SHADOW_MAPS_2_012");
            Shader.DisableKeyword("CUSTOM_SHADOW_MAPS_3");
            Shader.DisableKeyword("CUSTOM_SHADOW_MAPS_3_01");
            Shader.DisableKeyword("CUSTOM_SHADOW_MAPS_3_12");
            Shader.DisableKeyword("CUSTOM_SHADOW_MAPS_4");
            switch (_lods[_currentLODIndex].cascadeCount)
            {
                case 2:
                    Shader.EnableKeyword("CUSTOM_SHADOWS_CASCADES_2");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_3");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_4");
                    // With two cascades only the Two0 layout has a keyword, and One leaves every
                    // layout keyword off. With three or four cascades, One also has no keyword.
                    if (_lods[_currentLODIndex].shadowMapsVariant == ShadowCollector.ShadowMapsVariant.Two0)
                    {
                        Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_2_0");
                    }
                    break;
                case 3:
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_2");
                    Shader.EnableKeyword("CUSTOM_SHADOWS_CASCADES_3");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_4");
                    switch (_lods[_currentLODIndex].shadowMapsVariant)
                    {
                        case ShadowCollector.ShadowMapsVariant.Two0:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_2_0");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Two01:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_2_01");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Three:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_3");
                            break;
                    }
                    break;
                case 4:
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_2");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_3");
                    Shader.EnableKeyword("CUSTOM_SHADOWS_CASCADES_4");
                    switch (_lods[_currentLODIndex].shadowMapsVariant)
                    {
                        case ShadowCollector.ShadowMapsVariant.Two0:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_2_0");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Two01:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_2_01");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Two012:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_2_012");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Three:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_3");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Three01:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_3_01");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Three12:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_3_12");
                            break;
                        case ShadowCollector.ShadowMapsVariant.Four:
                            Shader.EnableKeyword("CUSTOM_SHADOW_MAPS_4");
                            break;
                    }
                    break;
                default:
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_2");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_3");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_CASCADES_4");
                    break;
            }
            // The bias is set for every cascade count, including a single cascade.
            Shader.SetGlobalFloat("_CustomShadowBias", _lods[_currentLODIndex].shadowBias);
            // PCF4 and PCF4Far each enable their own keyword and disable the other, and any other
            // mode disables both.
            switch (_lods[_currentLODIndex].pcfMode)
            {
                case ShadowCollector.PCFMode.PCF4:
                    Shader.EnableKeyword("CUSTOM_SHADOWS_PCF4");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_PCF4_FAR");
                    break;
                case ShadowCollector.PCFMode.PCF4Far:
                    Shader.DisableKeyword("CUSTOM_SHADOWS_PCF4");
                    Shader.EnableKeyword("CUSTOM_SHADOWS_PCF4_FAR");
                    break;
                default:
                    Shader.DisableKeyword("CUSTOM_SHADOWS_PCF4");
                    Shader.DisableKeyword("CUSTOM_SHADOWS_PCF4_FAR");
                    break;
            }
        }

        /// <summary>
        /// Creates or reactivates the screen shadow camera, then applies the view-dependent
        /// settings.
        /// </summary>
        private void SetupScreenShadowCamera()
        {
            InstantiateScreenShadowCamera();
            ApplySettingsToScreenShadowCamera();
        }

        private void InstantiateScreenShadowCamera()
        {
            if (_screenShadowCamera == null)
            {
                var gameObject = new GameObject("ScreenShadowMapCamera");
                _screenShadowCamera = gameObject.AddComponent<Camera>();
                // An eventMask of 0 stops this camera from sending mouse events to objects.
                _screenShadowCamera.eventMask = 0;
            }
            else
            {
                _screenShadowCamera.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns when the screen camera does not exist yet, since SetViewCamera can call this
        /// before any LOD has been set up. CopyFrom runs first so that the overrides after it are
        /// not replaced.
        /// </summary>
        private void ApplySettingsToScreenShadowCamera()
        {
            if (_screenShadowCamera == null)
            {
                return;
            }
            if (_viewCamera != null)
            {
                _screenShadowCamera.CopyFrom(_viewCamera);
            }
            if (_currentLODIndex < _lods.Length)
            {
                // Draws only shadow receiver layers, and nothing past the LOD's farthest cascade
                // range. This applies only while a LOD is active.
                _screenShadowCamera.cullingMask = _lods[_currentLODIndex].shadowRecieversLayerMask;
                _screenShadowCamera.farClipPlane = _lods[_currentLODIndex].maxShadowRange;
                _screenShadowCamera.SetReplacementShader(_lods[_currentLODIndex].screenShadowShader, _lods[_currentLODIndex].screenShadowShaderReplacementTag);
            }
            // The background is cleared to solid white. Depth -1 places this camera after the
            // shadow map cameras at -5 to -2, because Unity renders cameras in ascending depth
            // order.
            _screenShadowCamera.clearFlags = CameraClearFlags.SolidColor;
            _screenShadowCamera.backgroundColor = Color.white;
            _screenShadowCamera.depth = -1.0f;
            _screenShadowCamera.enabled = true;
        }

        /// <summary>
        /// Creates or reuses one camera per cascade, each targeting its cascade's texture and
        /// viewport rectangle from SetupShadowMapTextures. Cameras beyond the cascade count are
        /// deactivated. Depths -5 to -2 make cascade 0 render first, which matters because its
        /// pre-cull fits the other cameras and decides their skips.
        /// </summary>
        private void SetupShadowMapCameras()
        {
            CommonSetupShadowMapCamera("ShadowMapCamera0", ref _shadowMapCamera0);
            _shadowMapCamera0.targetTexture = _shadowMapTexture0;
            _shadowMapCamera0.rect = _shadowMapRect0;
            _shadowMapCamera0.depth = -5.0f;
            switch (_lods[_currentLODIndex].cascadeCount)
            {
                case 2:
                    CommonSetupShadowMapCamera("ShadowMapCamera1", ref _shadowMapCamera1);
                    _shadowMapCamera1.targetTexture = _shadowMapTexture1;
                    _shadowMapCamera1.rect = _shadowMapRect1;
                    _shadowMapCamera1.depth = -4.0f;
                    if (_shadowMapCamera2 != null)
                    {
                        _shadowMapCamera2.gameObject.SetActive(false);
                    }
                    if (_shadowMapCamera3 != null)
                    {
                        _shadowMapCamera3.gameObject.SetActive(false);
                    }
                    break;
                case 3:
                    CommonSetupShadowMapCamera("ShadowMapCamera1", ref _shadowMapCamera1);
                    _shadowMapCamera1.targetTexture = _shadowMapTexture1;
                    _shadowMapCamera1.rect = _shadowMapRect1;
                    _shadowMapCamera1.depth = -4.0f;
                    CommonSetupShadowMapCamera("ShadowMapCamera2", ref _shadowMapCamera2);
                    _shadowMapCamera2.targetTexture = _shadowMapTexture2;
                    _shadowMapCamera2.rect = _shadowMapRect2;
                    _shadowMapCamera2.depth = -3.0f;
                    if (_shadowMapCamera3 != null)
                    {
                        _shadowMapCamera3.gameObject.SetActive(false);
                    }
                    break;
                case 4:
                    CommonSetupShadowMapCamera("ShadowMapCamera1", ref _shadowMapCamera1);
                    _shadowMapCamera1.targetTexture = _shadowMapTexture1;
                    _shadowMapCamera1.rect = _shadowMapRect1;
                    _shadowMapCamera1.depth = -4.0f;
                    CommonSetupShadowMapCamera("ShadowMapCamera2", ref _shadowMapCamera2);
                    _shadowMapCamera2.targetTexture = _shadowMapTexture2;
                    _shadowMapCamera2.rect = _shadowMapRect2;
                    _shadowMapCamera2.depth = -3.0f;
                    CommonSetupShadowMapCamera("ShadowMapCamera3", ref _shadowMapCamera3);
                    _shadowMapCamera3.targetTexture = _shadowMapTexture3;
                    _shadowMapCamera3.rect = _shadowMapRect3;
                    _shadowMapCamera3.depth = -2.0f;
                    break;
                default:
                    if (_shadowMapCamera1 != null)
                    {
                        _shadowMapCamera1.gameObject.SetActive(false);
                    }
                    if (_shadowMapCamera2 != null)
                    {
                        _shadowMapCamera2.gameObject.SetActive(false);
                    }
                    if (_shadowMapCamera3 != null)
                    {
                        _shadowMapCamera3.gameObject.SetActive(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Puts a shadow map camera into a fixed orthographic pose at the origin with the light's
        /// rotation, then captures the base view projection from that pose and refreshes the scene
        /// volume. UpdateShadowMapCamera later moves and resizes the camera each frame, so the pose
        /// reset has to come before the capture.
        /// </summary>
        private void CommonSetupShadowMapCamera(string name, ref Camera shadowMapCamera)
        {
            if (shadowMapCamera == null)
            {
                var gameObject = new GameObject(name);
                shadowMapCamera = gameObject.AddComponent<Camera>();
            }
            else
            {
                shadowMapCamera.gameObject.SetActive(true);
            }
            shadowMapCamera.eventMask = 0;
            // No automatic clear: the pre-cull handlers clear with GL.Clear instead, which lets
            // cascades share one atlas.
            shadowMapCamera.clearFlags = CameraClearFlags.Nothing;
            shadowMapCamera.orthographic = true;
            shadowMapCamera.orthographicSize = 1.0f;
            shadowMapCamera.aspect = 1.0f;
            shadowMapCamera.nearClipPlane = 0.0f;
            shadowMapCamera.farClipPlane = 2.0f;
            shadowMapCamera.transform.position = Vector3.zero;
            shadowMapCamera.transform.rotation = _light.transform.rotation;
            // Every call computes the same base matrix, because each camera is reset to the same
            // pose first.
            _shadowMapBaseViewProjectionMatrix = shadowMapCamera.projectionMatrix * shadowMapCamera.worldToCameraMatrix;
            // The scene volume depends on the base matrix, and through it on the light rotation
            // just read, so it is recomputed here.
            CalculateSceneShadowVolume();
            // Casters use the shadow-map replacement shader, and receivers use the screen shadow
            // shader on the other camera.
            shadowMapCamera.cullingMask = _lods[_currentLODIndex].shadowCastersLayerMask;
            shadowMapCamera.SetReplacementShader(_lods[_currentLODIndex].shadowMapShader, _lods[_currentLODIndex].shadowMapShaderReplacementTag);
            shadowMapCamera.enabled = true;
        }

        /// <summary>
        /// Deactivates every shadow map camera object and the screen camera instead of destroying
        /// them. It also releases the screen shadow texture and clears its shader binding.
        /// </summary>
        private void DisableShadowCameras()
        {
            if (_shadowMapCamera0 != null)
            {
                _shadowMapCamera0.gameObject.SetActive(false);
            }
            if (_shadowMapCamera1 != null)
            {
                _shadowMapCamera1.gameObject.SetActive(false);
            }
            if (_shadowMapCamera2 != null)
            {
                _shadowMapCamera2.gameObject.SetActive(false);
            }
            if (_shadowMapCamera3 != null)
            {
                _shadowMapCamera3.gameObject.SetActive(false);
            }
            if (_screenShadowTexture != null)
            {
                Shader.SetGlobalTexture("_CustomScreenShadow", null);
                RenderTexture.ReleaseTemporary(_screenShadowTexture);
            }
            _screenShadowTexture = null;
            if (_screenShadowCamera != null)
            {
                _screenShadowCamera.targetTexture = null;
                _screenShadowCamera.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The flag prevents adding the handlers twice, which would run each callback twice per
        /// camera.
        /// </summary>
        private void SubscribeToCameraEvents()
        {
            if (!_isSubscribedToCameraEvents)
            {
                _isSubscribedToCameraEvents = true;
                Camera.onPreCull += OnCameraPreCull;
                Camera.onPostRender += OnCameraPostRender;
            }
        }

        /// <summary>
        /// Removes both handlers only if they were added, then clears the flag so
        /// SubscribeToCameraEvents can add them again.
        /// </summary>
        private void UnsubscribeFromCameraEvents()
        {
            if (_isSubscribedToCameraEvents)
            {
                Camera.onPreCull -= OnCameraPreCull;
                Camera.onPostRender -= OnCameraPostRender;
                _isSubscribedToCameraEvents = false;
            }
        }

        /// <summary>
        /// Transforms the eight corners of the scene box by the base matrix and keeps the min and
        /// max on each axis. Each axis starts from the first two corners in sorted order, so the
        /// low bound never exceeds the high bound. A corner can then lower the low bound or raise
        /// the high bound but not both, which is why else-if is enough.
        /// </summary>
        private void CalculateSceneShadowVolume()
        {
            var pt0 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(_sceneBoundsMin);
            var pt1 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(new Vector3(_sceneBoundsMin.x, _sceneBoundsMax.y, _sceneBoundsMin.z));
            var pt2 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(new Vector3(_sceneBoundsMax.x, _sceneBoundsMax.y, _sceneBoundsMin.z));
            var pt3 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(new Vector3(_sceneBoundsMax.x, _sceneBoundsMin.y, _sceneBoundsMin.z));
            var pt4 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(new Vector3(_sceneBoundsMin.x, _sceneBoundsMin.y, _sceneBoundsMax.z));
            var pt5 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(new Vector3(_sceneBoundsMin.x, _sceneBoundsMax.y, _sceneBoundsMax.z));
            var pt6 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(new Vector3(_sceneBoundsMax.x, _sceneBoundsMax.y, _sceneBoundsMax.z));
            var pt7 = _shadowMapBaseViewProjectionMatrix.MultiplyPoint(new Vector3(_sceneBoundsMax.x, _sceneBoundsMin.y, _sceneBoundsMax.z));
            _sceneShadowVolume.left = pt0.x;
            _sceneShadowVolume.right = pt1.x;
            if (_sceneShadowVolume.right < _sceneShadowVolume.left)
            {
                _sceneShadowVolume.left = pt1.x;
                _sceneShadowVolume.right = pt0.x;
            }
            if (pt2.x < _sceneShadowVolume.left)
            {
                _sceneShadowVolume.left = pt2.x;
            }
            else if (_sceneShadowVolume.right < pt2.x)
            {
                _sceneShadowVolume.right = pt2.x;
            }
            if (pt3.x < _sceneShadowVolume.left)
            {
                _sceneShadowVolume.left = pt3.x;
            }
            else if (_sceneShadowVolume.right < pt3.x)
            {
                _sceneShadowVolume.right = pt3.x;
            }
            if (pt4.x < _sceneShadowVolume.left)
            {
                _sceneShadowVolume.left = pt4.x;
            }
            else if (_sceneShadowVolume.right < pt4.x)
            {
                _sceneShadowVolume.right = pt4.x;
            }
            if (pt5.x < _sceneShadowVolume.left)
            {
                _sceneShadowVolume.left = pt5.x;
            }
            else if (_sceneShadowVolume.right < pt5.x)
            {
                _sceneShadowVolume.right = pt5.x;
            }
            if (pt6.x < _sceneShadowVolume.left)
            {
                _sceneShadowVolume.left = pt6.x;
            }
            else if (_sceneShadowVolume.right < pt6.x)
            {
                _sceneShadowVolume.right = pt6.x;
            }
            if (pt7.x < _sceneShadowVolume.left)
            {
                _sceneShadowVolume.left = pt7.x;
            }
            else if (_sceneShadowVolume.right < pt7.x)
            {
                _sceneShadowVolume.right = pt7.x;
            }
            _sceneShadowVolume.bottom = pt0.y;
            _sceneShadowVolume.top = pt1.y;
            if (_sceneShadowVolume.top < _sceneShadowVolume.bottom)
            {
                _sceneShadowVolume.bottom = pt1.y;
                _sceneShadowVolume.top = pt0.y;
            }
            if (pt2.y < _sceneShadowVolume.bottom)
            {
                _sceneShadowVolume.bottom = pt2.y;
            }
            else if (_sceneShadowVolume.top < pt2.y)
            {
                _sceneShadowVolume.top = pt2.y;
            }
            if (pt3.y < _sceneShadowVolume.bottom)
            {
                _sceneShadowVolume.bottom = pt3.y;
            }
            else if (_sceneShadowVolume.top < pt3.y)
            {
                _sceneShadowVolume.top = pt3.y;
            }
            if (pt4.y < _sceneShadowVolume.bottom)
            {
                _sceneShadowVolume.bottom = pt4.y;
            }
            else if (_sceneShadowVolume.top < pt4.y)
            {
                _sceneShadowVolume.top = pt4.y;
            }
            if (pt5.y < _sceneShadowVolume.bottom)
            {
                _sceneShadowVolume.bottom = pt5.y;
            }
            else if (_sceneShadowVolume.top < pt5.y)
            {
                _sceneShadowVolume.top = pt5.y;
            }
            if (pt6.y < _sceneShadowVolume.bottom)
            {
                _sceneShadowVolume.bottom = pt6.y;
            }
            else if (_sceneShadowVolume.top < pt6.y)
            {
                _sceneShadowVolume.top = pt6.y;
            }
            if (pt7.y < _sceneShadowVolume.bottom)
            {
                _sceneShadowVolume.bottom = pt7.y;
            }
            else if (_sceneShadowVolume.top < pt7.y)
            {
                _sceneShadowVolume.top = pt7.y;
            }
            _sceneShadowVolume.near = pt0.z;
            _sceneShadowVolume.far = pt1.z;
            if (_sceneShadowVolume.far < _sceneShadowVolume.near)
            {
                _sceneShadowVolume.near = pt1.z;
                _sceneShadowVolume.far = pt0.z;
            }
            if (pt2.z < _sceneShadowVolume.near)
            {
                _sceneShadowVolume.near = pt2.z;
            }
            else if (_sceneShadowVolume.far < pt2.z)
            {
                _sceneShadowVolume.far = pt2.z;
            }
            if (pt3.z < _sceneShadowVolume.near)
            {
                _sceneShadowVolume.near = pt3.z;
            }
            else if (_sceneShadowVolume.far < pt3.z)
            {
                _sceneShadowVolume.far = pt3.z;
            }
            if (pt4.z < _sceneShadowVolume.near)
            {
                _sceneShadowVolume.near = pt4.z;
            }
            else if (_sceneShadowVolume.far < pt4.z)
            {
                _sceneShadowVolume.far = pt4.z;
            }
            if (pt5.z < _sceneShadowVolume.near)
            {
                _sceneShadowVolume.near = pt5.z;
            }
            else if (_sceneShadowVolume.far < pt5.z)
            {
                _sceneShadowVolume.far = pt5.z;
            }
            if (pt6.z < _sceneShadowVolume.near)
            {
                _sceneShadowVolume.near = pt6.z;
            }
            else if (_sceneShadowVolume.far < pt6.z)
            {
                _sceneShadowVolume.far = pt6.z;
            }
            if (pt7.z < _sceneShadowVolume.near)
            {
                _sceneShadowVolume.near = pt7.z;
            }
            else if (_sceneShadowVolume.far < pt7.z)
            {
                _sceneShadowVolume.far = pt7.z;
            }
        }

        /// <summary>
        /// Allocates the shadow maps for the active LOD's cascade count and layout variant, then
        /// sets each cascade's viewport rectangle and clip-to-texture matrix and binds the global
        /// textures. Each branch first takes its textures through GetShadowMapTexture, which reuses
        /// current ones of matching size, and only then calls DestroyShadowMaps. Example: going
        /// from Four to Three at the same size reuses the first two maps, creates a double-width
        /// one and destroys the old third and fourth.
        /// </summary>
        private void SetupShadowMapTextures()
        {
            // Width and height are per cascade. Atlases multiply the width by the number of
            // cascades placed side by side, or double both sizes for the 2 x 2 layout.
            var textureWidth = _lods[_currentLODIndex].shadowMapCascadeWidth;
            var textureHeight = _lods[_currentLODIndex].shadowMapCascadeHeight;
            switch (_lods[_currentLODIndex].cascadeCount)
            {
                case 2:
                    // With two cascades, Two0 places both cascades side by side in one
                    // double-width texture, and the other variant gives each cascade its own
                    // texture.
                    if (_lods[_currentLODIndex].shadowMapsVariant == ShadowCollector.ShadowMapsVariant.Two0)
                    {
                        var shadowMapTexture01 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                        DestroyShadowMaps();
                        _shadowMapTexture0 = shadowMapTexture01;
                        _shadowMapTexture1 = shadowMapTexture01;
                        // Cascades packed with cascade 0 are read through _CustomShadowMap0, so
                        // the other map globals are cleared.
                        Shader.SetGlobalTexture("_CustomShadowMap1", null);
                        Shader.SetGlobalTexture("_CustomShadowMap2", null);
                        Shader.SetGlobalTexture("_CustomShadowMap3", null);
                        _shadowMapRect0 = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                        // Left half of the atlas: x scale 0.25 and offset 0.25 map clip x from
                        // -1..1 to 0..0.5. A scale and offset of 0.5 map y and depth to 0..1.
                        _projectionToShadowMatrix0[0, 0] = 0.25f;
                        _projectionToShadowMatrix0[1, 1] = 0.5f;
                        _projectionToShadowMatrix0[2, 2] = 0.5f;
                        _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.25f, 0.5f, 0.5f, 1.0f));
                        // The right half uses offset 0.75, which maps clip x to 0.5..1.
                        _shadowMapRect1 = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
                        _projectionToShadowMatrix1[0, 0] = 0.25f;
                        _projectionToShadowMatrix1[1, 1] = 0.5f;
                        _projectionToShadowMatrix1[2, 2] = 0.5f;
                        _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.75f, 0.5f, 0.5f, 1.0f));
                    }
                    else
                    {
                        var shadowMapTexture0 = GetShadowMapTexture(textureWidth, textureHeight);
                        var shadowMapTexture1 = GetShadowMapTexture(textureWidth, textureHeight);
                        DestroyShadowMaps();
                        _shadowMapTexture0 = shadowMapTexture0;
                        _shadowMapTexture1 = shadowMapTexture1;
                        Shader.SetGlobalTexture("_CustomShadowMap1", shadowMapTexture1);
                        Shader.SetGlobalTexture("_CustomShadowMap2", null);
                        Shader.SetGlobalTexture("_CustomShadowMap3", null);
                        _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                        _projectionToShadowMatrix0[0, 0] = 0.5f;
                        _projectionToShadowMatrix0[1, 1] = 0.5f;
                        _projectionToShadowMatrix0[2, 2] = 0.5f;
                        _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                        _shadowMapRect1 = _shadowMapRect0;
                        // Separate textures share the full-texture rectangle and matrix.
                        _projectionToShadowMatrix1 = _projectionToShadowMatrix0;
                    }
                    break;
                case 3:
                    switch (_lods[_currentLODIndex].shadowMapsVariant)
                    {
                        // Three cascades, Two0: cascade 0 gets its own texture, and cascades 1 and
                        // 2 share a double-width atlas bound as map 1.
                        case ShadowCollector.ShadowMapsVariant.Two0:
                            var two0Texture0 = GetShadowMapTexture(textureWidth, textureHeight);
                            var two0Texture12 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = two0Texture0;
                            _shadowMapTexture1 = two0Texture12;
                            _shadowMapTexture2 = two0Texture12;
                            Shader.SetGlobalTexture("_CustomShadowMap1", two0Texture12);
                            // Half-texel PCF offsets for the second bound map, stored as (-dx,
                            // -dy, dx, -dy). For a 2048-wide atlas, dx is about 0.000244.
                            var dx12 = 0.5f / two0Texture12.width;
                            var dy12 = 0.5f / two0Texture12.height;
                            Shader.SetGlobalVector("_CustomPCFOffsets1", new Vector4(-dx12, -dy12, dx12, -dy12));
                            Shader.SetGlobalTexture("_CustomShadowMap2", null);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.5f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 0.25f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.25f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 0.25f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(0.75f, 0.5f, 0.5f, 1.0f));
                            break;
                        // Three cascades, Two01: cascades 0 and 1 share a double-width atlas, and
                        // cascade 2 gets its own texture bound as map 1.
                        case ShadowCollector.ShadowMapsVariant.Two01:
                            var two01Texture01 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                            var two01Texture2 = GetShadowMapTexture(textureWidth, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = two01Texture01;
                            _shadowMapTexture1 = two01Texture01;
                            _shadowMapTexture2 = two01Texture2;
                            Shader.SetGlobalTexture("_CustomShadowMap1", two01Texture2);
                            var dx2 = 0.5f / two01Texture2.width;
                            var dy2 = 0.5f / two01Texture2.height;
                            Shader.SetGlobalVector("_CustomPCFOffsets1", new Vector4(-dx2, -dy2, dx2, -dy2));
                            Shader.SetGlobalTexture("_CustomShadowMap2", null);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.25f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.25f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 0.25f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.75f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 0.5f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            break;
                        // Three cascades, Three: each cascade gets its own texture, bound as maps
                        // 0, 1 and 2.
                        case ShadowCollector.ShadowMapsVariant.Three:
                            var threeTexture0 = GetShadowMapTexture(textureWidth, textureHeight);
                            var threeTexture1 = GetShadowMapTexture(textureWidth, textureHeight);
                            var threeTexture2 = GetShadowMapTexture(textureWidth, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = threeTexture0;
                            _shadowMapTexture1 = threeTexture1;
                            _shadowMapTexture2 = threeTexture2;
                            Shader.SetGlobalTexture("_CustomShadowMap1", threeTexture1);
                            Shader.SetGlobalTexture("_CustomShadowMap2", threeTexture2);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.5f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = _shadowMapRect0;
                            _projectionToShadowMatrix1 = _projectionToShadowMatrix0;
                            _shadowMapRect2 = _shadowMapRect0;
                            _projectionToShadowMatrix2 = _projectionToShadowMatrix0;
                            break;
                        default:
                            // Default three-cascade layout, used for One: all three cascades go
                            // into one triple-width texture.
                            var texture012 = GetShadowMapTexture(textureWidth * 3, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = texture012;
                            _shadowMapTexture1 = texture012;
                            _shadowMapTexture2 = texture012;
                            Shader.SetGlobalTexture("_CustomShadowMap1", null);
                            Shader.SetGlobalTexture("_CustomShadowMap2", null);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            // Thirds: a scale of 1/6 with offsets of 1/6, 1/2 and 5/6 sends clip x
                            // from -1..1 to 0..1/3, 1/3..2/3 and 2/3..1.
                            _projectionToShadowMatrix0[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(1.0f / 6.0f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(1.0f / 3.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(2.0f / 3.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(5.0f / 6.0f, 0.5f, 0.5f, 1.0f));
                            break;
                    }
                    break;
                case 4:
                    switch (_lods[_currentLODIndex].shadowMapsVariant)
                    {
                        // Four cascades, Two0: cascade 0 gets its own texture, and cascades 1 to 3
                        // share a triple-width atlas bound as map 1.
                        case ShadowCollector.ShadowMapsVariant.Two0:
                            var two0Texture0 = GetShadowMapTexture(textureWidth, textureHeight);
                            var two0Texture123 = GetShadowMapTexture(textureWidth * 3, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = two0Texture0;
                            _shadowMapTexture1 = two0Texture123;
                            _shadowMapTexture2 = two0Texture123;
                            _shadowMapTexture3 = two0Texture123;
                            Shader.SetGlobalTexture("_CustomShadowMap1", two0Texture123);
                            var dx123 = 0.5f / two0Texture123.width;
                            var dy123 = 0.5f / two0Texture123.height;
                            Shader.SetGlobalVector("_CustomPCFOffsets1", new Vector4(-dx123, -dy123, dx123, -dy123));
                            Shader.SetGlobalTexture("_CustomShadowMap2", null);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.5f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(0.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(1.0f / 6.0f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(1.0f / 3.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect3 = new Rect(2.0f / 3.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix3[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix3[1, 1] = 0.5f;
                            _projectionToShadowMatrix3[2, 2] = 0.5f;
                            _projectionToShadowMatrix3.SetColumn(3, new Vector4(5.0f / 6.0f, 0.5f, 0.5f, 1.0f));
                            break;
                        // Four cascades, Two01: two double-width atlases, one for cascades 0 and 1
                        // and one for 2 and 3. Cascades 2 and 3 reuse the rectangles and matrices
                        // of 0 and 1.
                        case ShadowCollector.ShadowMapsVariant.Two01:
                            var two01Texture01 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                            var two01Texture23 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = two01Texture01;
                            _shadowMapTexture1 = two01Texture01;
                            _shadowMapTexture2 = two01Texture23;
                            _shadowMapTexture3 = two01Texture23;
                            Shader.SetGlobalTexture("_CustomShadowMap1", two01Texture23);
                            Shader.SetGlobalTexture("_CustomShadowMap2", null);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.25f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.25f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 0.25f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.75f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = _shadowMapRect0;
                            _projectionToShadowMatrix2 = _projectionToShadowMatrix0;
                            _shadowMapRect3 = _shadowMapRect1;
                            _projectionToShadowMatrix3 = _projectionToShadowMatrix1;
                            break;
                        // Four cascades, Two012: cascades 0 to 2 share a triple-width atlas, and
                        // cascade 3 gets its own texture bound as map 1.
                        case ShadowCollector.ShadowMapsVariant.Two012:
                            var two012Texture012 = GetShadowMapTexture(textureWidth * 3, textureHeight);
                            var two012Texture3 = GetShadowMapTexture(textureWidth, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = two012Texture012;
                            _shadowMapTexture1 = two012Texture012;
                            _shadowMapTexture2 = two012Texture012;
                            _shadowMapTexture3 = two012Texture3;
                            Shader.SetGlobalTexture("_CustomShadowMap1", two012Texture3);
                            var dx3 = 0.5f / two012Texture3.width;
                            var dy3 = 0.5f / two012Texture3.height;
                            Shader.SetGlobalVector("_CustomPCFOffsets1", new Vector4(-dx3, -dy3, dx3, -dy3));
                            Shader.SetGlobalTexture("_CustomShadowMap2", null);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(1.0f / 6.0f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(1.0f / 3.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(2.0f / 3.0f, 0.0f, 1.0f / 3.0f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 1.0f / 6.0f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(5.0f / 6.0f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect3 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix3[0, 0] = 0.5f;
                            _projectionToShadowMatrix3[1, 1] = 0.5f;
                            _projectionToShadowMatrix3[2, 2] = 0.5f;
                            _projectionToShadowMatrix3.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            break;
                        // Four cascades, Three: cascades 0 and 1 get their own textures, and
                        // cascades 2 and 3 share a double-width atlas bound as map 2 with its own
                        // PCF offsets.
                        case ShadowCollector.ShadowMapsVariant.Three:
                            var threeTexture0 = GetShadowMapTexture(textureWidth, textureHeight);
                            var threeTexture1 = GetShadowMapTexture(textureWidth, textureHeight);
                            var threeTexture23 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = threeTexture0;
                            _shadowMapTexture1 = threeTexture1;
                            _shadowMapTexture2 = threeTexture23;
                            _shadowMapTexture3 = threeTexture23;
                            Shader.SetGlobalTexture("_CustomShadowMap1", threeTexture1);
                            Shader.SetGlobalTexture("_CustomShadowMap2", threeTexture23);
                            var dx23 = 0.5f / threeTexture23.width;
                            var dy23 = 0.5f / threeTexture23.height;
                            Shader.SetGlobalVector("_CustomPCFOffsets2", new Vector4(-dx23, -dy23, dx23, -dy23));
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.5f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = _shadowMapRect0;
                            _projectionToShadowMatrix1 = _projectionToShadowMatrix0;
                            _shadowMapRect2 = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 0.25f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(0.25f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect3 = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix3[0, 0] = 0.25f;
                            _projectionToShadowMatrix3[1, 1] = 0.5f;
                            _projectionToShadowMatrix3[2, 2] = 0.5f;
                            _projectionToShadowMatrix3.SetColumn(3, new Vector4(0.75f, 0.5f, 0.5f, 1.0f));
                            break;
                        // Four cascades, Three01: cascades 0 and 1 share a double-width atlas, and
                        // cascades 2 and 3 each get their own texture, bound as maps 1 and 2.
                        case ShadowCollector.ShadowMapsVariant.Three01:
                            var three01Texture01 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                            var three01Texture2 = GetShadowMapTexture(textureWidth, textureHeight);
                            var three01Texture3 = GetShadowMapTexture(textureWidth, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = three01Texture01;
                            _shadowMapTexture1 = three01Texture01;
                            _shadowMapTexture2 = three01Texture2;
                            _shadowMapTexture3 = three01Texture3;
                            Shader.SetGlobalTexture("_CustomShadowMap1", three01Texture2);
                            var dx2 = 0.5f / three01Texture2.width;
                            var dy2 = 0.5f / three01Texture2.height;
                            Shader.SetGlobalVector("_CustomPCFOffsets1", new Vector4(-dx2, -dy2, dx2, -dy2));
                            Shader.SetGlobalTexture("_CustomShadowMap2", three01Texture3);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.25f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.25f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 0.25f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.75f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 0.5f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect3 = _shadowMapRect2;
                            _projectionToShadowMatrix3 = _projectionToShadowMatrix2;
                            break;
                        // Four cascades, Three12: cascade 0 alone, cascades 1 and 2 in a
                        // double-width atlas bound as map 1, and cascade 3 alone bound as map 2.
                        case ShadowCollector.ShadowMapsVariant.Three12:
                            var three12Texture0 = GetShadowMapTexture(textureWidth, textureHeight);
                            var three12Texture12 = GetShadowMapTexture(textureWidth * 2, textureHeight);
                            var three12Texture3 = GetShadowMapTexture(textureWidth, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = three12Texture0;
                            _shadowMapTexture1 = three12Texture12;
                            _shadowMapTexture2 = three12Texture12;
                            _shadowMapTexture3 = three12Texture3;
                            Shader.SetGlobalTexture("_CustomShadowMap1", three12Texture12);
                            var dx12 = 0.5f / three12Texture12.width;
                            var dy12 = 0.5f / three12Texture12.height;
                            Shader.SetGlobalVector("_CustomPCFOffsets1", new Vector4(-dx12, -dy12, dx12, -dy12));
                            Shader.SetGlobalTexture("_CustomShadowMap2", three12Texture3);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.5f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(0.0f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix1[0, 0] = 0.25f;
                            _projectionToShadowMatrix1[1, 1] = 0.5f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.25f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(0.5f, 0.0f, 0.5f, 1.0f);
                            _projectionToShadowMatrix2[0, 0] = 0.25f;
                            _projectionToShadowMatrix2[1, 1] = 0.5f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(0.75f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect3 = _shadowMapRect0;
                            _projectionToShadowMatrix3 = _projectionToShadowMatrix0;
                            break;
                        // Four cascades, Four: four separate textures, all using the full-texture
                        // rectangle and matrix.
                        case ShadowCollector.ShadowMapsVariant.Four:
                            var fourTexture0 = GetShadowMapTexture(textureWidth, textureHeight);
                            var fourTexture1 = GetShadowMapTexture(textureWidth, textureHeight);
                            var fourTexture2 = GetShadowMapTexture(textureWidth, textureHeight);
                            var fourTexture3 = GetShadowMapTexture(textureWidth, textureHeight);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = fourTexture0;
                            _shadowMapTexture1 = fourTexture1;
                            _shadowMapTexture2 = fourTexture2;
                            _shadowMapTexture3 = fourTexture3;
                            Shader.SetGlobalTexture("_CustomShadowMap1", fourTexture1);
                            Shader.SetGlobalTexture("_CustomShadowMap2", fourTexture2);
                            Shader.SetGlobalTexture("_CustomShadowMap3", fourTexture3);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                            _projectionToShadowMatrix0[0, 0] = 0.5f;
                            _projectionToShadowMatrix0[1, 1] = 0.5f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                            _shadowMapRect1 = _shadowMapRect0;
                            _projectionToShadowMatrix1 = _projectionToShadowMatrix0;
                            _shadowMapRect2 = _shadowMapRect0;
                            _projectionToShadowMatrix2 = _projectionToShadowMatrix0;
                            _shadowMapRect3 = _shadowMapRect0;
                            _projectionToShadowMatrix3 = _projectionToShadowMatrix0;
                            break;
                        default:
                            // Default four-cascade layout, used for One: a 2 x 2 atlas with double
                            // width and double height.
                            var texture0123 = GetShadowMapTexture(textureWidth * 2, textureHeight * 2);
                            DestroyShadowMaps();
                            _shadowMapTexture0 = texture0123;
                            _shadowMapTexture1 = texture0123;
                            _shadowMapTexture2 = texture0123;
                            _shadowMapTexture3 = texture0123;
                            Shader.SetGlobalTexture("_CustomShadowMap1", null);
                            Shader.SetGlobalTexture("_CustomShadowMap2", null);
                            Shader.SetGlobalTexture("_CustomShadowMap3", null);
                            _shadowMapRect0 = new Rect(0.0f, 0.0f, 0.5f, 0.5f);
                            _projectionToShadowMatrix0[0, 0] = 0.25f;
                            _projectionToShadowMatrix0[1, 1] = 0.25f;
                            _projectionToShadowMatrix0[2, 2] = 0.5f;
                            _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.25f, 0.25f, 0.5f, 1.0f));
                            _shadowMapRect1 = new Rect(0.5f, 0.0f, 0.5f, 0.5f);
                            _projectionToShadowMatrix1[0, 0] = 0.25f;
                            _projectionToShadowMatrix1[1, 1] = 0.25f;
                            _projectionToShadowMatrix1[2, 2] = 0.5f;
                            // Quadrants: a scale of 0.25 on x and y with offsets of 0.25 or 0.75
                            // places cascade 1 at x 0.5..1 and y 0..0.5, matching its rectangle.
                            _projectionToShadowMatrix1.SetColumn(3, new Vector4(0.75f, 0.25f, 0.5f, 1.0f));
                            _shadowMapRect2 = new Rect(0.0f, 0.5f, 0.5f, 0.5f);
                            _projectionToShadowMatrix2[0, 0] = 0.25f;
                            _projectionToShadowMatrix2[1, 1] = 0.25f;
                            _projectionToShadowMatrix2[2, 2] = 0.5f;
                            _projectionToShadowMatrix2.SetColumn(3, new Vector4(0.25f, 0.75f, 0.5f, 1.0f));
                            _shadowMapRect3 = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
                            _projectionToShadowMatrix3[0, 0] = 0.25f;
                            _projectionToShadowMatrix3[1, 1] = 0.25f;
                            _projectionToShadowMatrix3[2, 2] = 0.5f;
                            _projectionToShadowMatrix3.SetColumn(3, new Vector4(0.75f, 0.75f, 0.5f, 1.0f));
                            break;
                    }
                    break;
                default:
                    // A single cascade gets one full-size texture, and the other texture fields
                    // stay null after DestroyShadowMaps.
                    var shadowMapTexture = GetShadowMapTexture(textureWidth, textureHeight);
                    DestroyShadowMaps();
                    _shadowMapTexture0 = shadowMapTexture;
                    Shader.SetGlobalTexture("_CustomShadowMap1", null);
                    Shader.SetGlobalTexture("_CustomShadowMap2", null);
                    Shader.SetGlobalTexture("_CustomShadowMap3", null);
                    _shadowMapRect0 = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                    _projectionToShadowMatrix0[0, 0] = 0.5f;
                    _projectionToShadowMatrix0[1, 1] = 0.5f;
                    _projectionToShadowMatrix0[2, 2] = 0.5f;
                    _projectionToShadowMatrix0.SetColumn(3, new Vector4(0.5f, 0.5f, 0.5f, 1.0f));
                    break;
            }
            // Map 0 and its PCF offsets are bound for every layout. For a 1024 x 1024 map, dx and
            // dy are about 0.000488.
            Shader.SetGlobalTexture("_CustomShadowMap0", _shadowMapTexture0);
            var dx0 = 0.5f / _shadowMapTexture0.width;
            var dy0 = 0.5f / _shadowMapTexture0.height;
            Shader.SetGlobalVector("_CustomPCFOffsets0", new Vector4(-dx0, -dy0, dx0, -dy0));
        }

        /// <summary>
        /// Returns a depth texture of the given size. It reuses the first of the four fields
        /// holding a texture of that size, or creates a new one. A reused texture is removed from
        /// its field and from any later field sharing it, so DestroyShadowMaps keeps it and a
        /// second request cannot receive it. Earlier fields never hold it, since an earlier match
        /// would have returned first.
        /// </summary>
        private RenderTexture GetShadowMapTexture(int width, int height)
        {
            RenderTexture shadowMapTexture;
            if (_shadowMapTexture0 != null && _shadowMapTexture0.width == width && _shadowMapTexture0.height == height)
            {
                shadowMapTexture = _shadowMapTexture0;
                _shadowMapTexture0 = null;
                if (shadowMapTexture == _shadowMapTexture1)
                {
                    _shadowMapTexture1 = null;
                }
                if (shadowMapTexture == _shadowMapTexture2)
                {
                    _shadowMapTexture2 = null;
                }
                if (shadowMapTexture == _shadowMapTexture3)
                {
                    _shadowMapTexture3 = null;
                }
                return shadowMapTexture;
            }
            if (_shadowMapTexture1 != null && _shadowMapTexture1.width == width && _shadowMapTexture1.height == height)
            {
                shadowMapTexture = _shadowMapTexture1;
                _shadowMapTexture1 = null;
                if (shadowMapTexture == _shadowMapTexture2)
                {
                    _shadowMapTexture2 = null;
                }
                if (shadowMapTexture == _shadowMapTexture3)
                {
                    _shadowMapTexture3 = null;
                }
                return shadowMapTexture;
            }
            if (_shadowMapTexture2 != null && _shadowMapTexture2.width == width && _shadowMapTexture2.height == height)
            {
                shadowMapTexture = _shadowMapTexture2;
                _shadowMapTexture2 = null;
                if (shadowMapTexture == _shadowMapTexture3)
                {
                    _shadowMapTexture3 = null;
                }
                return shadowMapTexture;
            }
            if (_shadowMapTexture3 != null && _shadowMapTexture3.width == width && _shadowMapTexture3.height == height)
            {
                shadowMapTexture = _shadowMapTexture3;
                _shadowMapTexture3 = null;
                return shadowMapTexture;
            }
            // New maps use 16-bit depth in the Depth format, are hidden and not saved, and are
            // bilinear filtered and clamped at the edges.
            shadowMapTexture = new RenderTexture(width, height, 16, RenderTextureFormat.Depth);
            shadowMapTexture.hideFlags = HideFlags.HideAndDontSave;
            shadowMapTexture.filterMode = FilterMode.Bilinear;
            shadowMapTexture.wrapMode = TextureWrapMode.Clamp;
            return shadowMapTexture;
        }

        /// <summary>
        /// Destroys whatever the four texture fields hold and sets them to null. The setup code
        /// calls it only after taking the textures it keeps out of these fields.
        /// </summary>
        private void DestroyShadowMaps()
        {
            if (_shadowMapTexture0 != null)
            {
                SafeDestroy(_shadowMapTexture0);
                _shadowMapTexture0 = null;
            }
            if (_shadowMapTexture1 != null)
            {
                SafeDestroy(_shadowMapTexture1);
                _shadowMapTexture1 = null;
            }
            if (_shadowMapTexture2 != null)
            {
                SafeDestroy(_shadowMapTexture2);
                _shadowMapTexture2 = null;
            }
            if (_shadowMapTexture3 != null)
            {
                SafeDestroy(_shadowMapTexture3);
                _shadowMapTexture3 = null;
            }
        }

        /// <summary>
        /// Creates the blur material from the LOD's blur shader, reusing the existing material when
        /// it already uses that shader. When the LOD has no blur shader, the current material is
        /// kept.
        /// </summary>
        private void SetupScreenShadowBlurMaterial()
        {
            var screenShadowBlurShader = _lods[_currentLODIndex].screenShadowBlurShader;
            if (screenShadowBlurShader != null)
            {
                if (_screenShadowBlurMaterial != null)
                {
                    if (_screenShadowBlurMaterial.shader == screenShadowBlurShader)
                    {
                        return;
                    }
                    SafeDestroy(_screenShadowBlurMaterial);
                }
                _screenShadowBlurMaterial = new Material(screenShadowBlurShader);
                _screenShadowBlurMaterial.hideFlags = HideFlags.DontSave;
            }
            // Format example: with passes 0 and 1 both enabled, the screen renders in the
            // intermediate format, the first blur writes intermediate and the second writes final.
            // With only pass 0, the screen renders intermediate and the blur writes final. With no
            // passes, the screen renders directly in final.
            if (-2 < _lods[_currentLODIndex].screenShadowBlurPassIndex0)
            {
                _screenShadowTextureFormat0 = _intermediateScreenShadowTextureFormat;
                _screenShadowTextureFormat1 = -2 < _lods[_currentLODIndex].screenShadowBlurPassIndex1 ? _intermediateScreenShadowTextureFormat : _screenShadowTextureFormat;
            }
            else
            {
                _screenShadowTextureFormat0 = _screenShadowTextureFormat;
            }
        }

        /// <summary>
        /// Fits one orthographic shadow camera to one cascade. The given projection and view
        /// describe only that cascade's depth slice of the view frustum. The method builds the
        /// slice's bounding box in base shadow space, adds the LOD's correction to each side, and
        /// clamps the box to the scene volume. It then places and sizes the camera over the box and
        /// publishes the world-to-shadow-texture matrix under the given global name.
        /// </summary>
        private void UpdateShadowMapCamera(ref Matrix4x4 viewCameraShadowsRangeProjectionMatrix, ref Matrix4x4 worldToViewCameraMatrix, ref ShadowCollector.ShadowVolume shadowVolumeCorrection, ref Matrix4x4 projectionToShadowMatrix, string world2ShadowParamName, Camera shadowMapCamera)
        {
            // The following line is the main transformation which allows the shadow processing in the space of the shadow map.
            var viewToShadowMatrix = _shadowMapBaseViewProjectionMatrix * Matrix4x4.Inverse(viewCameraShadowsRangeProjectionMatrix * worldToViewCameraMatrix);
            // Calculating bounds of the camera shadows range frustum in the space of the shadow map.
            var pt0 = viewToShadowMatrix.MultiplyPoint(new Vector3(-1.0f, -1.0f, -1.0f));
            // The eight corners of the clip cube, with z from -1 to 1, become the slice's near and
            // far corners after the inverse transform.
            var pt1 = viewToShadowMatrix.MultiplyPoint(new Vector3(-1.0f, 1.0f, -1.0f));
            var pt2 = viewToShadowMatrix.MultiplyPoint(new Vector3(1.0f, 1.0f, -1.0f));
            var pt3 = viewToShadowMatrix.MultiplyPoint(new Vector3(1.0f, -1.0f, -1.0f));
            var pt4 = viewToShadowMatrix.MultiplyPoint(new Vector3(-1.0f, -1.0f, 1.0f));
            var pt5 = viewToShadowMatrix.MultiplyPoint(new Vector3(-1.0f, 1.0f, 1.0f));
            var pt6 = viewToShadowMatrix.MultiplyPoint(new Vector3(1.0f, 1.0f, 1.0f));
            var pt7 = viewToShadowMatrix.MultiplyPoint(new Vector3(1.0f, -1.0f, 1.0f));
            // Min and max per axis use the same sorted-pair start and else-if updates as
            // CalculateSceneShadowVolume.
            var shadowVolumeLeft = pt0.x;
            var shadowVolumeRight = pt1.x;
            if (shadowVolumeRight < shadowVolumeLeft)
            {
                shadowVolumeLeft = pt1.x;
                shadowVolumeRight = pt0.x;
            }
            if (pt2.x < shadowVolumeLeft)
            {
                shadowVolumeLeft = pt2.x;
            }
            else if (shadowVolumeRight < pt2.x)
            {
                shadowVolumeRight = pt2.x;
            }
            if (pt3.x < shadowVolumeLeft)
            {
                shadowVolumeLeft = pt3.x;
            }
            else if (shadowVolumeRight < pt3.x)
            {
                shadowVolumeRight = pt3.x;
            }
            if (pt4.x < shadowVolumeLeft)
            {
                shadowVolumeLeft = pt4.x;
            }
            else if (shadowVolumeRight < pt4.x)
            {
                shadowVolumeRight = pt4.x;
            }
            if (pt5.x < shadowVolumeLeft)
            {
                shadowVolumeLeft = pt5.x;
            }
            else if (shadowVolumeRight < pt5.x)
            {
                shadowVolumeRight = pt5.x;
            }
            if (pt6.x < shadowVolumeLeft)
            {
                shadowVolumeLeft = pt6.x;
            }
            else if (shadowVolumeRight < pt6.x)
            {
                shadowVolumeRight = pt6.x;
            }
            if (pt7.x < shadowVolumeLeft)
            {
                shadowVolumeLeft = pt7.x;
            }
            else if (shadowVolumeRight < pt7.x)
            {
                shadowVolumeRight = pt7.x;
            }
            // Adding the correction and limiting the volume by the scene shadow volume.
            shadowVolumeLeft += shadowVolumeCorrection.left;
            // Corrections are added to the bounds, so a negative left or a positive right widens
            // the box. Clamping can only shrink the box to the scene's extent.
            shadowVolumeRight += shadowVolumeCorrection.right;
            if (shadowVolumeLeft < _sceneShadowVolume.left)
            {
                shadowVolumeLeft = _sceneShadowVolume.left;
            }
            if (_sceneShadowVolume.right < shadowVolumeRight)
            {
                shadowVolumeRight = _sceneShadowVolume.right;
            }

            var shadowVolumeBottom = pt0.y;
            var shadowVolumeTop = pt1.y;
            if (shadowVolumeTop < shadowVolumeBottom)
            {
                shadowVolumeBottom = pt1.y;
                shadowVolumeTop = pt0.y;
            }
            if (pt2.y < shadowVolumeBottom)
            {
                shadowVolumeBottom = pt2.y;
            }
            else if (shadowVolumeTop < pt2.y)
            {
                shadowVolumeTop = pt2.y;
            }
            if (pt3.y < shadowVolumeBottom)
            {
                shadowVolumeBottom = pt3.y;
            }
            else if (shadowVolumeTop < pt3.y)
            {
                shadowVolumeTop = pt3.y;
            }
            if (pt4.y < shadowVolumeBottom)
            {
                shadowVolumeBottom = pt4.y;
            }
            else if (shadowVolumeTop < pt4.y)
            {
                shadowVolumeTop = pt4.y;
            }
            if (pt5.y < shadowVolumeBottom)
            {
                shadowVolumeBottom = pt5.y;
            }
            else if (shadowVolumeTop < pt5.y)
            {
                shadowVolumeTop = pt5.y;
            }
            if (pt6.y < shadowVolumeBottom)
            {
                shadowVolumeBottom = pt6.y;
            }
            else if (shadowVolumeTop < pt6.y)
            {
                shadowVolumeTop = pt6.y;
            }
            if (pt7.y < shadowVolumeBottom)
            {
                shadowVolumeBottom = pt7.y;
            }
            else if (shadowVolumeTop < pt7.y)
            {
                shadowVolumeTop = pt7.y;
            }
            // Adding the correction and limiting the volume by the scene shadow volume.
            shadowVolumeBottom += shadowVolumeCorrection.bottom;
            shadowVolumeTop += shadowVolumeCorrection.top;
            if (shadowVolumeBottom < _sceneShadowVolume.bottom)
            {
                shadowVolumeBottom = _sceneShadowVolume.bottom;
            }
            if (_sceneShadowVolume.top < shadowVolumeTop)
            {
                shadowVolumeTop = _sceneShadowVolume.top;
            }

            var shadowVolumeNear = pt0.z;
            var shadowVolumeFar = pt1.z;
            if (shadowVolumeFar < shadowVolumeNear)
            {
                shadowVolumeNear = pt1.z;
                shadowVolumeFar = pt0.z;
            }
            if (pt2.z < shadowVolumeNear)
            {
                shadowVolumeNear = pt2.z;
            }
            else if (shadowVolumeFar < pt2.z)
            {
                shadowVolumeFar = pt2.z;
            }
            if (pt3.z < shadowVolumeNear)
            {
                shadowVolumeNear = pt3.z;
            }
            else if (shadowVolumeFar < pt3.z)
            {
                shadowVolumeFar = pt3.z;
            }
            if (pt4.z < shadowVolumeNear)
            {
                shadowVolumeNear = pt4.z;
            }
            else if (shadowVolumeFar < pt4.z)
            {
                shadowVolumeFar = pt4.z;
            }
            if (pt5.z < shadowVolumeNear)
            {
                shadowVolumeNear = pt5.z;
            }
            else if (shadowVolumeFar < pt5.z)
            {
                shadowVolumeFar = pt5.z;
            }
            if (pt6.z < shadowVolumeNear)
            {
                shadowVolumeNear = pt6.z;
            }
            else if (shadowVolumeFar < pt6.z)
            {
                shadowVolumeFar = pt6.z;
            }
            if (pt7.z < shadowVolumeNear)
            {
                shadowVolumeNear = pt7.z;
            }
            else if (shadowVolumeFar < pt7.z)
            {
                shadowVolumeFar = pt7.z;
            }
            // Adding the correction and limiting the volume by the scene shadow volume.
            shadowVolumeNear += shadowVolumeCorrection.near;
            shadowVolumeFar += shadowVolumeCorrection.far;
            if (shadowVolumeNear < _sceneShadowVolume.near)
            {
                shadowVolumeNear = _sceneShadowVolume.near;
            }
            if (_sceneShadowVolume.far < shadowVolumeFar)
            {
                shadowVolumeFar = _sceneShadowVolume.far;
            }
            // Setting the orientation and sizes of the shadow map camera according to the volume.
            var halfVolumeWidth = (shadowVolumeRight - shadowVolumeLeft) * 0.5f;
            // The camera sits at the box center in x and y. Base-space x and y are distances along
            // the light's right and up axes, so scaling the cached axes by them gives the world
            // position. The camera is placed at the near bound along forward.
            var halfVolumeHeight = (shadowVolumeTop - shadowVolumeBottom) * 0.5f;
            shadowMapCamera.transform.position = _right * (shadowVolumeLeft + halfVolumeWidth) + _up * (shadowVolumeBottom + halfVolumeHeight) + _forward * shadowVolumeNear;
            // The far clip plane equals the depth of the box.
            shadowMapCamera.farClipPlane = Mathf.Abs(shadowVolumeFar - shadowVolumeNear);
            // The orthographic size is half the box height and the aspect is width over height, so
            // the view covers the box exactly. Example: a box 40 wide and 20 high gives size 10
            // and aspect 2.
            shadowMapCamera.orthographicSize = halfVolumeHeight;
            shadowMapCamera.aspect = halfVolumeWidth / halfVolumeHeight;
            // The published matrix takes a world point through the camera's view and projection to
            // clip space, then into the cascade's region of its texture. For cascade 1 in Two01,
            // clip x from -1 to 1 becomes 0.5 to 1.
            Shader.SetGlobalMatrix(world2ShadowParamName, projectionToShadowMatrix * shadowMapCamera.projectionMatrix * shadowMapCamera.worldToCameraMatrix);
        }
    }
}
