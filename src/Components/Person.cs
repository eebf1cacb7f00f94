/*
 * Drives a NavMesh character that stands in a chosen idle animation until a player that can eat it
 * comes near, then runs to random map points. Once no threats remain, it walks between random
 * points instead. OnEnable resolves the match and map managers asynchronously, wires a periodic
 * threat scan and three per-frame streams gated by _state, then enters Idle. While enabled, Idle
 * is reached only from OnEnable: Run leads to Walk and Walk leads back to Run. Subscriptions are
 * cleared on disable, which also happens when this food dies.
 */
using System;
using System.Collections.Generic;
using App;
using SyvaNix.WelraTro.Managers;
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace SyvaNix.WelraTro.Components
{
	public class Person : MonoBehaviour
	{
		[SerializeField]
		private float _walkSpeed;
		[SerializeField]
		private float _runSpeed;
		/// <summary>
		/// Cast to int and sent as the animator's "IdleIndex".
		/// </summary>
		[SerializeField]
		private IdleTypes _idleType;
		[SerializeField]
		private float _viewRadius;

		private float _sqRadius;
		private NavMeshAgent _agent;
		private FoodInfoComponent _infoAsFood;
		private Animator _animator;
		private CMatchManager _match;
		private CMapManager _mapManager;

		private const float ENEMIES_STATS_UPDATE_PERIOD = 0.06f;

		[SerializeField]
		private float _walkAnimationSpeedMultiplier = 0.1f;
		/// <summary>
		/// Kept separate from the walk multiplier because running drives its own animator
		/// parameter.
		/// </summary>
		[SerializeField]
		private float _runAnimationSpeedMultiplier = 0.1f;

		private readonly List<PlayerInfoComponent> _playersCanEatMe = new List<PlayerInfoComponent>();
		private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

		private State _state;

		private async void OnEnable()
		{
			_agent = GetComponent<NavMeshAgent>();
			// OnDisable turns the agent off, so each enable turns it back on.
			_agent.enabled = true;
			_agent.updateRotation = true;
			_animator = GetComponent<Animator>();

			// The method is async void, so everything below runs after Unity has returned from
			// OnEnable.
			_match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
			
			_mapManager = await App.Common.ResolveAsync<CMapManager>();

			_infoAsFood = GetComponent<FoodInfoComponent>();
			_sqRadius = _viewRadius * _viewRadius;

			InitBindings();
			// Runs after InitBindings so the Idle stream is already listening when the state is
			// set.
			SetIdle();
			
		}

		private void InitBindings()
		{
			_infoAsFood
				.IsAlive
				.Where(val => !val)
				.Subscribe(_ => enabled = false)
				.AddTo(_lifetimeDisposables);

			Observable
				.Interval(TimeSpan.FromSeconds(ENEMIES_STATS_UPDATE_PERIOD))
				.Subscribe(_ => CheckPlayersInRadius())
				.AddTo(_lifetimeDisposables);

			Observable
				.EveryUpdate()
				.Where(_ => _state == State.Idle)
				.Subscribe(_ => UpdateIdleState())
				.AddTo(_lifetimeDisposables);

			Observable
				.EveryUpdate()
				.Where(_ => _state == State.Walk)
				.Subscribe(_ => UpdateWalkState())
				.AddTo(_lifetimeDisposables);

			Observable
				.EveryUpdate()
				.Where(_ => _state == State.Run)
				.Subscribe(_ => UpdateRunState())
				.AddTo(_lifetimeDisposables);
		}

		private void OnDisable()
		{
			_lifetimeDisposables.Clear();
			_agent.isStopped = true;
			_agent.enabled = false;
		}

		/// <summary>
		/// Same rule as elsewhere: alive players at or above this food's level, inside the squared
		/// view radius.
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

		private void SetIdle()
		{
			_state = State.Idle;
			_agent.isStopped = true;
			// For example, Dance1 sends 4.
			_animator.SetInteger("IdleIndex", (int) _idleType);
			_animator.SetTrigger("SetIdle");
		}

		protected virtual void SetWalk()
		{
			_agent.speed = _walkSpeed;
			_animator.SetFloat("WalkSpeedMultiplier", _walkSpeed * _walkAnimationSpeedMultiplier);
			// Clearing IsAfraid switches the animator from the frightened gait to the calm walk.
			_animator.SetBool("IsAfraid", false);
			_state = State.Walk;
			_agent.isStopped = false;
			_agent.SetDestination(_mapManager.GetRandomInMapPoint());
		}

		protected virtual void SetRun()
		{
			_agent.speed = _runSpeed;
			_animator.SetFloat("RunSpeedMultiplier", _runSpeed * _runAnimationSpeedMultiplier);
			_animator.SetBool("IsAfraid", true);
			_state = State.Run;
			_agent.isStopped = false;
			_agent.SetDestination(_mapManager.GetRandomInMapPoint());
		}

		private void UpdateIdleState()
		{
			// Idle has no timeout; only a threat ends it.
			if (_playersCanEatMe.Count > 0)
			{
				SetRun();
			}
		}

		private void UpdateWalkState()
		{
			if (_playersCanEatMe.Count > 0)
			{
				SetRun();
				return;
			}

			if (_agent.remainingDistance < .5f)
			{
				SetWalk();
			}
		}

		private void UpdateRunState()
		{
			// When the threat is gone, running becomes walking, not idle.
			if (_playersCanEatMe.Count == 0)
			{
				SetWalk();
			}
			else if (_agent.remainingDistance < .5f)
			{
				// While still threatened, a new random point is picked on arrival so the flight
				// continues.
				_agent.SetDestination(_mapManager.GetRandomInMapPoint());
			}
		}

		private enum State
		{
			Idle,
			Walk,
			Run
		}

		/// <summary>
		/// Values are explicit because they are passed to the animator as integers.
		/// </summary>
		private enum IdleTypes
		{
			Drink = 0,
			Game = 1,
			Speak1 = 2,
			Speak2 = 3,
			Dance1 = 4,
			Dance2 = 5,
		}
	}
}
