/*
 * Keeps a ShadowController bound to this object's Camera while the component is enabled and
 * renders it each frame. Activation needs both a shadow collector and a Camera. Disabling or
 * destroying the component tears the controller down.
 */
using UnityEngine;

namespace Shadows {
	public class CameraShadows:MonoBehaviour {
		public ShadowCollector defaultShadowCollector;
		
		private ShadowController _shadowController;
		private Camera _camera;

		private bool _isStarted;

		void Start() {
			_isStarted = true;

			Activate();
		}

		void OnEnable() {
			// The first OnEnable runs before Start and is skipped here. Start then activates, so
			// the controller is built only once.
			if (_isStarted == true) {
				Activate();
			}
		}

		void Update() {
			if (_shadowController != null) {
				_shadowController.Render();
			}
		}

		void OnDisable() {
			Deactivate();
		}

		void OnDestroy() {
			Deactivate();
		}

		void Activate() {
			if (defaultShadowCollector != null) {
				_camera = GetComponent<Camera>();
				if (_camera != null) {
					_shadowController = new ShadowController(defaultShadowCollector);
					_shadowController.SetViewCamera(_camera, defaultShadowCollector.GetComponent<Light>());
				}
			}
		}

		void Deactivate() {
			if (_shadowController != null) {
				_shadowController.ClearViewCamera(_camera);

				_shadowController.Destroy();
				_shadowController = null;
			}

			_camera = null;
		}
	}
}
