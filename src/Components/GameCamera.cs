/*
 * Follows a target from above, easing its pitch and distance toward the values configured for the
 * local player's level. OnEnable resolves the player manager and config, Init starts a per-frame
 * update toward the target, and shakes go through a separate anchor.
 */
using System;
using SyvaNix.WelraTro.Managers;
using Common;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
	public class GameCamera : MonoBehaviour
	{
		[SerializeField] private Transform _shakeAnchor;
		[SerializeField] private Camera _unityCamera;
		[SerializeField] private Vector3 _defaultPos;
		[SerializeField] private Vector3 _defaultEulerAngles;
		private float _cameraDistance;
		private Transform _target;
		private IDisposable _posiitonUpdate;
		private CConfig _config;
		private CPlayerManager _playerManager;
		private float _actualCameraAngle;
		private float _cosCoeff;
		private float _sinCoeff;
		public Camera Cam => _unityCamera;

		private async void OnEnable()
		{
			// _config is assigned only after this await completes, so Init must not run before
			// then, since it reads the config.
			_playerManager = await App.Common.ResolveAsync<CPlayerManager>();
			_config = App.Common.Resolve<CConfig>();
			_cameraDistance = _config.Core.CameraBaseDistance;
		}

		private void OnDisable()
		{
			_posiitonUpdate?.Dispose();
		}

		public void Init(Transform target)
		{
			gameObject.SetActive(true);
			_target = target;
			_posiitonUpdate?.Dispose();
			// Starts from level 0's angle so the camera eases toward the current level's angle.
			_actualCameraAngle = _config.Core.PlayersConfig.Levels[0].CameraAngle;
			_posiitonUpdate = Observable.EveryUpdate().Subscribe(_ => { PositionUpdate(); });
		}

		public void ResetCam()
		{
			transform.localPosition = _defaultPos;
			transform.localEulerAngles = _defaultEulerAngles;
			_unityCamera.transform.localPosition = Vector3.zero;
			_unityCamera.transform.localRotation = Quaternion.identity;
		}

		public void OnExplode(float forceModifier)
		{
			// A fixed 0.8 second shake whose strength scales with the configured bomb shake force.
			_shakeAnchor.DOShakePosition(0.8f, Vector3.one * _config.Core.Bombs.CameraShakeForce * forceModifier, 10);
		}

		public void DoShake(float time, Vector3 force, int vibrato)
		{
			_shakeAnchor.DOShakePosition(time, force, vibrato);
		}

		private void PositionUpdate()
		{
			// The player's level value indexes Levels directly.
			var playerLevelData = _config.Core.PlayersConfig.Levels[_playerManager.SelfPlayer.Value.Level.Value];
			// A factor of 4 times deltaTime closes about 6.7% of the gap per frame at 60 fps.
			_actualCameraAngle = Mathf.Lerp(_actualCameraAngle, playerLevelData.CameraAngle,
				4f * Time.deltaTime);
			_cosCoeff = Mathf.Cos(_actualCameraAngle * Mathf.Deg2Rad);
			_sinCoeff = Mathf.Sin(_actualCameraAngle * Mathf.Deg2Rad);
			// Resetting to identity first keeps the pitch from accumulating across frames.
			transform.rotation = Quaternion.identity;
			transform.Rotate(Vector3.right, _actualCameraAngle);
			_cameraDistance = Mathf.Lerp(_cameraDistance,
				_config.Core.CameraBaseDistance * playerLevelData.CameraDistanceCoeff,
				1f * Time.deltaTime);
			// Angle and distance keep easing even without a target.
			if (_target == null)
			{
				return;
			}

			// At 30 degrees, distance 10 and offset 2, the camera sits 5 units up and about 10.66
			// units behind the target's ground point.
			var distZ = -_cameraDistance * _cosCoeff - _config.Core.CameraOffset;
			var distY = _cameraDistance * _sinCoeff;
			transform.position = new Vector3(_target.position.x, 0f, _target.position.z) + new Vector3(0f, distY, distZ);
		}
	}
}
