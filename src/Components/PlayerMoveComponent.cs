/*
 * Turns and drives a player's Rigidbody from joystick input once the match reaches its game phase.
 * OnEnable resolves input, match and config services asynchronously, then stores each joystick
 * direction as a target yaw. Every frame it steers toward that yaw and pushes forward at speed
 * times multiplier, and a dash button adds a forward force. OnDisable clears the shared
 * CompositeDisposable holding every subscription.
 */
using System;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class PlayerMoveComponent : MonoBehaviour, IMoveComponent
    {
        private CInputManager _input;
        private CMatchManager _match;
        private Rigidbody     _rigidbody;

        private float _desiredRotation = 0;
        private bool  _moveStarted;

        /// <summary>
        /// These stay zero until the setters run, so the body neither moves nor turns before then.
        /// </summary>
        private float _moveSpeed;
        private float _moveSpeedMultiplier;
        private float _rotationSpeed;

        private CConfig _config;

        private IDisposable _updateMove;
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private bool _isBlocked;
        public BoolReactiveProperty IsMoving { get; private set; }
        private async void OnEnable()
        {
            _input = await App.IngameVisibleOnly.ResolveAsync<CInputManager>();

            await App.Common.ResolveAsync<CMain>();
            _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            _config = App.Common.Resolve<CConfig>();
            _rigidbody = GetComponent<Rigidbody>();
            _input.Joystick.LastDirection.Subscribe(OnInputUpdate).AddTo(_lifetimeDisposables);

            // Relies on enum order: every state at or after Game drives movement.
            _updateMove = Observable.EveryUpdate().Where(_ => _match.State.Value >= MatchState.Game).Subscribe(_ =>
            {
                UpdateMoveJoystick();
            });
            IsMoving = new BoolReactiveProperty();
            _updateMove.AddTo(_lifetimeDisposables);

            _input.OnDashButtonPressed.Subscribe(_ => MakeDash()).AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            // Clear disposes the subscriptions but keeps the container usable, so a later OnEnable
            // can add new ones.
            _lifetimeDisposables.Clear();
        }

        private Vector2 _lastDir;

        private void OnInputUpdate(Vector2 dir)
        {
            _lastDir = dir;
            // SignedAngle counts counter-clockwise as positive, so a right stick (1,0) gives -90
            // and a yaw of 90, facing world +x.
            var target = Vector2.SignedAngle(Vector2.up, dir);
            if (Mathf.Approximately(_desiredRotation, -target))
                return;
            _moveStarted = true;
            _desiredRotation = -target;
        }

        private void UpdateMoveJoystick()
        {
            if (_isBlocked)
                return;
            // A centred stick stops horizontal motion but keeps vertical velocity, so gravity
            // still acts.
            if (Mathf.Approximately(_lastDir.x, 0) && Mathf.Approximately(_lastDir.y, 0))
            {
                IsMoving.Value = false;
                _rigidbody.velocity = new Vector3(0, _rigidbody.velocity.y, 0);
                return;
            }
            IsMoving.Value = true;

            if (!Mathf.Approximately(_desiredRotation, _rigidbody.rotation.eulerAngles.y))
            {
                // LerpAngle takes the shorter way round and covers a deltaTime-scaled fraction of
                // the remaining gap each frame.
                var rotationStep = Mathf.LerpAngle(_rigidbody.rotation.eulerAngles.y, _desiredRotation, _rotationSpeed * Time.deltaTime);
                _rigidbody.MoveRotation(Quaternion.Euler(0, rotationStep, 0));
            }
            // Only the y component survives; the forward velocity replaces x and z.
            var yVelocity = _rigidbody.velocity;
            _rigidbody.velocity = (transform.rotation)
                * Vector3.forward * _moveSpeed * _moveSpeedMultiplier;
            _rigidbody.velocity = new Vector3(_rigidbody.velocity.x, yVelocity.y,
                _rigidbody.velocity.z);
        }

        private void MakeDash()
        {
            // Acceleration mode ignores the body's mass.
            _rigidbody.AddForce(transform.rotation * Vector3.forward * _config.Core.PlayersConfig.DashForce, ForceMode.Acceleration);
        }

        public void SetMoveSpeed(float val)
        {
            _moveSpeed = val;
        }
        public void SetSpeedMultiplier(float val)
        {
            _moveSpeedMultiplier = val;
        }

        public void SetRotationSpeed(float val)
        {
            _rotationSpeed = val;
        }

        /// <summary>
        /// While blocked, each frame's update returns early, leaving velocity and IsMoving
        /// unchanged.
        /// </summary>
        public void BlockInput(bool val)
        {
            _isBlocked = val;
        }

        private void Update()
        {
        }
    }
}
