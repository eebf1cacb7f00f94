/*
 * Walks a NavMesh worker back and forth along a WorkerWay's waypoints. Every fourth frame it
 * checks whether the current waypoint has been reached and advances the index. At either end, it
 * triggers "HasStopped" and waits for the animator's "IsPlayingIdle" flag to turn true and then
 * false before moving again. When this food dies, the component disables itself and drops its
 * subscriptions.
 */
using System;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;
using App;
using Common;

namespace SyvaNix.WelraTro.Components
{
	public class Worker : MonoBehaviour
	{
		[SerializeField]
		private float _moveSpeed;
		[SerializeField]
		private float _walkAnimationSpeedDivider = 2.4f;
		[SerializeField]
		private WorkerWay _way;

		private NavMeshAgent _agent;
		private FoodInfoComponent _asFoodInfo;
		private Animator _animator;

		private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
		
		[SerializeField, ShowOnly]
		private bool _reversedDirection;
		[SerializeField, ShowOnly]
		private int _waypointIndex;

		private IDisposable _waitingForIdleAnimationEnd;
		private IDisposable _waitingForIdleAnimationStart;
		private IDisposable _agentUpdate;

		private void OnEnable()
		{
			_agent = GetComponent<NavMeshAgent>();
			// OnDisable turns the agent off, so each enable turns it back on.
			_agent.enabled = true;
			_asFoodInfo = GetComponent<FoodInfoComponent>();
			_animator = GetComponent<Animator>();
			_asFoodInfo
				.IsAlive
				.Where(val => !val)
				.Subscribe(_ => enabled = false)
				.AddTo(_lifetimeDisposables);
			
			// For example, a speed of 4.8 with the 2.4 divider gives an animation multiplier of 2.
			_animator.SetFloat("WalkSpeedMultiplier", _moveSpeed / _walkAnimationSpeedDivider); //relation between skeleton speed and animation speed
			_reversedDirection = false;
			_agent.speed = _moveSpeed;

			StartMoving();
		}

		private void OnDisable()
		{
			_lifetimeDisposables.Clear();
			_waitingForIdleAnimationEnd?.Dispose();
			_agent.enabled = false;
		}

		private void StartMoving()
		{
			_agent.isStopped = false;
			_agent.SetDestination(_way.Points[_waypointIndex].position);
			// Arrival is polled every fourth frame rather than every frame.
			_agentUpdate = Observable
				.IntervalFrame(4)
				.Subscribe(_ => UpdateAgent())
				.AddTo(_lifetimeDisposables);
		}

		private void UpdateAgent()
		{
			// End points count as reached within 3 units, inner points within 0.4; with five
			// points, indices 0 and 4 use 3.
			var arrivalDistance = _waypointIndex == 0 || _waypointIndex == _way.Points.Count -1 ? 3 : .4f;
			
			if (_agent.remainingDistance < arrivalDistance)
			{
				// The index has already moved to the next target, so after the idle StartMoving
				// heads there.
				var turnBack = UpdateWaypointIndex();
				if (turnBack)
				{
					// Stops polling during the idle so the same arrival is not handled twice.
					_agentUpdate.Dispose();
					_animator.SetTrigger("HasStopped");
					_waitingForIdleAnimationStart = Observable
						.EveryUpdate()
						.Subscribe(_ =>
						{
							// A two-step wait: first for the idle animation to begin, then a
							// nested wait for it to end.
							if (_animator.GetBool("IsPlayingIdle"))
							{
								_waitingForIdleAnimationStart.Dispose();
								_agent.isStopped = true;
								_waitingForIdleAnimationEnd = Observable
									.EveryUpdate()
									.Subscribe(__ =>
									{
										if (!_animator.GetBool("IsPlayingIdle"))
										{
											_waitingForIdleAnimationEnd.Dispose();
											StartMoving();
										}
									})
									.AddTo(_lifetimeDisposables);
							}
						})
						.AddTo(_lifetimeDisposables);
				}
				else
				{
					_agent.SetDestination(_way.Points[_waypointIndex].position);
				}
			}
		}

		/// <summary>
		/// Ping-pong stepping that returns true at a turnaround. With three points, the index runs
		/// 0, 1, 2, then at 2 it becomes 1 and turns; reversed it goes to 0, then at 0 it becomes 1
		/// and turns forward again.
		/// </summary>
		private bool UpdateWaypointIndex()
		{
			if (_reversedDirection)
			{
				if (_waypointIndex > 0)
				{
					_waypointIndex--;
					return false;
				}

				_reversedDirection = false;
				_waypointIndex = 1;
				return true;
			}
			
			if (_waypointIndex < _way.Points.Count - 1)
			{
				_waypointIndex++;
				return false;
			}

			_waypointIndex--;
			_reversedDirection = true;
			return true;
		}
	}
}
