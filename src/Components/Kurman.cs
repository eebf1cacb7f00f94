/*
 * Moves a NavMesh creature between random map points and makes it flee, and sometimes fall, when a
 * player that can eat it comes near. OnEnable resolves the match and map managers asynchronously,
 * then InitBindings starts a periodic scan that fills _playersCanEatMe and three per-frame
 * streams, of which only the one matching _state does work. Wandering switches to escape when a
 * threat appears. Escape starts a countdown that fires the "Fall" trigger, and once the animator
 * reaches "Fall" the Fall state stops the agent. When the animator returns to "Walk", the creature
 * goes back to wandering or escaping. Every subscription lives in _lifetimeDisposables, which
 * OnDisable clears.
 */
using System;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using App;
using Common;

namespace SyvaNix.WelraTro.Components
{
	public class Kurman : MonoBehaviour
	{
		[SerializeField]
		private float _walkSpeed;
		[SerializeField]
		private float _escapeSpeed;
		[SerializeField]
		private float _viewRadius;
		[SerializeField]
		private float _timeToFall;

		/// <summary>
		/// Squared view radius, compared with squared planar distance so no square root is needed;
		/// a radius of 5 gives 25.
		/// </summary>
		private float _sqRadius;
		private NavMeshAgent _agent;
		private FoodInfoComponent _infoAsFood;
		private Animator _animator;
		private CMatchManager _match;
		private CMapManager _mapManager;

		/// <summary>
		/// Seconds between threat scans, about 16 scans per second.
		/// </summary>
		private const float ENEMIES_STATS_UPDATE_PERIOD = 0.06f;

		/// <summary>
		/// Turns agent speed into the animator's speed parameter; a walk speed of 3 with 0.1 gives
		/// 0.3.
		/// </summary>
		[SerializeField]
		private float _walkAnimationSpeedMultiplier = 0.1f;

		/// <summary>
		/// Rebuilt on every scan. If it holds any player, a threat is in range; the per-frame
		/// updates read it.
		/// </summary>
		private readonly System.Collections.Generic.List<PlayerInfoComponent> _playersCanEatMe = new System.Collections.Generic.List<PlayerInfoComponent>();
		private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

		/// <summary>
		/// Handle to the pending fall trigger, so it can be cancelled if escape ends before the
		/// fall.
		/// </summary>
		private IDisposable _countdownToFall;

		/// <summary>
		/// The enum default is RandomDirection, so until a Set method runs, the wander update is
		/// the active one.
		/// </summary>
		private State _state;

		private async void OnEnable()
		{
			_agent = GetComponent<NavMeshAgent>();
			// OnDisable turns the agent off, so each enable turns it back on.
			_agent.enabled = true;
			_agent.updateRotation = true;
			_animator = GetComponent<Animator>();
			
			// OnEnable is async void, so Unity returns from it at this await; bindings start only
			// after both managers resolve.
			_match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
			
			_mapManager = await App.Common.ResolveAsync<CMapManager>();
			_infoAsFood = GetComponent<FoodInfoComponent>();
			_sqRadius = _viewRadius * _viewRadius;
			InitBindings();
			
		}

		private void InitBindings()
		{
			// When this food dies, disabling the component runs OnDisable, which clears the
			// subscriptions and stops the agent.
			_infoAsFood
				.IsAlive
				.Where(val => !val)
				.Subscribe(_ => enabled = false)
				.AddTo(_lifetimeDisposables);

			Observable
				.Interval(TimeSpan.FromSeconds(ENEMIES_STATS_UPDATE_PERIOD))
				.Subscribe(_ => CheckPlayersInRadius())
				.AddTo(_lifetimeDisposables);

			// Each of the three streams checks _state, so only the current state's update runs
			// each frame.
			Observable.EveryUpdate()
				.Where(_ => _state == State.RandomDirection)
				.Subscribe(_ => UpdateRandomDirection())
				.AddTo(_lifetimeDisposables);

			Observable.EveryUpdate()
				.Where(_ => _state == State.Escape)
				.Subscribe(_ => UpdateEscape())
				.AddTo(_lifetimeDisposables);

			Observable.EveryUpdate()
				.Where(_ => _state == State.Fall)
				.Subscribe(_ => UpdateFall())
				.AddTo(_lifetimeDisposables);
		}

		private void OnDisable()
		{
			_lifetimeDisposables.Clear();
			_agent.isStopped = true;
			_agent.enabled = false;
		}

		/// <summary>
		/// A player is a threat if it is alive, its level is at least this food's level, and it is
		/// within the view radius on the plane. A level-2 player counts against level-2 food; a
		/// level-1 player does not.
		/// </summary>
		private void CheckPlayersInRadius()
		{
			_playersCanEatMe.Clear();
			_match.AllPlayers.ForEach(p =>
			{
				if (!p.IsAlive.Value || p.Level.Value < _infoAsFood.Level)
				{
					return;
				}

				if (Utils.PlaneDistSquared(transform.position, p.transform.position) < _sqRadius)
				{
					_playersCanEatMe.Add(p);
				}
			});
		}

		protected virtual void SetRandomDirection()
		{
			_agent.speed = _walkSpeed;
			_animator.SetFloat("WalkSpeedMultiplier", _walkSpeed * _walkAnimationSpeedMultiplier);
			_state = State.RandomDirection;
			_agent.isStopped = false;
			_agent.SetDestination(_mapManager.GetRandomInMapPoint());
		}

		protected virtual void SetEscape()
		{
			_agent.speed = _escapeSpeed;
			_animator.SetFloat("WalkSpeedMultiplier", _escapeSpeed * _walkAnimationSpeedMultiplier);
			_state = State.Escape;
			_agent.isStopped = false;
			_agent.SetDestination(_mapManager.GetRandomInMapPoint());
			// Interval followed by First fires once after _timeToFall seconds; it only sets the
			// trigger, and UpdateEscape sees the resulting "Fall" animator state.
			_countdownToFall = Observable.Interval(TimeSpan.FromSeconds(_timeToFall)).First().Subscribe(_ =>
			{
				_animator.SetTrigger("Fall");
			}).AddTo(_lifetimeDisposables);
		}

		private void SetFall()
		{
			_state = State.Fall;
			// Fires once after 0.2 seconds, so the agent keeps moving briefly into the fall before
			// stopping.
			Observable.Interval(TimeSpan.FromSeconds(.2f)).First().Subscribe(_ =>
			{
				_agent.isStopped = true;				
			}).AddTo(_lifetimeDisposables);
			
		}

		private void UpdateRandomDirection()
		{
			if (_playersCanEatMe.Count > 0)
			{
				SetEscape();
				return;
			}

			// Within 0.5 units of the target, a fresh random point is picked.
			if (_agent.remainingDistance < .5f)
			{
				SetRandomDirection();
				return;
			}
		}

		private void UpdateEscape()
		{
			// The fall check comes first, so a fall that has begun wins over the threat leaving.
			if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Fall"))
			{
				SetFall();
				return;
			}
			
			if (_playersCanEatMe.Count == 0)
			{
				// Cancels the pending trigger so a creature that calmed down does not fall
				// afterwards.
				_countdownToFall.Dispose();
				SetRandomDirection();
				return;
			}

			if (_agent.remainingDistance < .5f)
			{
				_agent.SetDestination(_mapManager.GetRandomInMapPoint());
			}
		}

		private void UpdateFall()
		{
			// Fall ends only when the animator is back in "Walk"; the threat list then decides the
			// next state.
			if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Walk"))
			{
				if (_playersCanEatMe.Count == 0)
				{
					SetRandomDirection();
				}
				else
				{
					SetEscape();
				}
			}
		}

		private enum State
		{
			RandomDirection,
			Escape,
			Fall
		}
	}
}
