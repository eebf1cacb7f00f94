/*
 * Moves registered food along a chain of child waypoints. OnEnable collects the waypoints, and a
 * food entering the trigger is placed on the segment it lies closest to. Update then pushes each
 * food toward its current waypoint and advances it on arrival. After the last waypoint the path
 * loops back to _cyclePointIndex, either by a jump or by moving there. Enter and exit counters on
 * each food make a body with several colliders register once and unregister only when all of its
 * colliders have left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaNix.WelraTro.Managers;
using Common;
using UnityEngine;
namespace SyvaNix.WelraTro.Components
{
	public class FoodConveyor:MonoBehaviour
	{
		private List<FoodConveyorWaypoint> _waypoints;
		/// <summary>
		/// Waypoint where the loop resumes after the last waypoint.
		/// </summary>
		[SerializeField] private int _cyclePointIndex;
		/// <summary>
		/// When set, food reaching the last waypoint jumps to the cycle point instead of travelling
		/// to it.
		/// </summary>
		[SerializeField] private bool _teleport;
		[SerializeField] private bool _debug;
		public float Speed;
		private List<FoodInfoComponent> _foods;
		private void OnEnable()
		{
			_foods = new List<FoodInfoComponent>();
			_waypoints = GetComponentsInChildren<FoodConveyorWaypoint>().ToList();
			_waypoints.ForEach(wp =>
			{
				// Index is the sibling index, while Update and OnTriggerEnter compare it with list
				// positions.
				wp.Init(wp.transform.GetSiblingIndex());
			});
		}

		public void RegisterFoodExternally(FoodInfoComponent food)
		{
			// Adds the food as is, keeping whatever waypoint indices its ConveyorInfo already
			// holds.
			_foods.Add(food);
		}
		
		public void OnTriggerEnter(Collider other)
		{
			if (other.attachedRigidbody == null)
			{
				return;
			}

			var food = other.attachedRigidbody.GetComponent<FoodInfoComponent>();
			if (food == null || !food.IsConveyable)
			{
				return;
			}

			food.ConveyorInfo.Conveyor = this;

			// Each collider of the same rigidbody counts one entry; only the first one picks a
			// segment and adds the food.
			food.ConveyorInfo.EntersCount++;
			if (food.ConveyorInfo.EntersCount != 1)
			{
				return;
			}
			
			float closestWpDistance = float.MaxValue;
			int closestWpIndex = -1;
			_waypoints.For((wp, i) =>
			{
				var dist = (food.transform.position - wp.transform.position).sqrMagnitude;
				if (closestWpDistance > dist)
				{
					closestWpDistance = dist;
					closestWpIndex = i;
				}
			});

			// Nearest is the last waypoint and teleport is on, so the food finishes the final
			// segment and then jumps in Update.
			if (closestWpIndex >= _waypoints.Count-1 && _teleport)
			{
				food.ConveyorInfo.WaypointIndex = closestWpIndex;
				food.ConveyorInfo.PrevWaypointIndex = closestWpIndex-1;
			}
			else if (closestWpIndex == _cyclePointIndex) // corner point
			{
				food.ConveyorInfo.WaypointIndex = 1;
				var lastWpPosXz = _waypoints.GetLast().transform.position.GetXZ();
				var pivotWpPosXz = _waypoints[closestWpIndex].transform.position.GetXZ();
				var foodPosXz = food.transform.position.GetXZ();
				var projection = Utils.GetProjection(foodPosXz, lastWpPosXz, pivotWpPosXz);
				var incomingSqrDist = (food.transform.position.GetXZ() - projection).sqrMagnitude;

				var firstWpPosXz = _waypoints[closestWpIndex+1].transform.position.GetXZ();
				var projection2 = Utils.GetProjection(foodPosXz, pivotWpPosXz, firstWpPosXz);
				var outgoingSqrDist = (food.transform.position.GetXZ() - projection2).sqrMagnitude;

				if (incomingSqrDist < outgoingSqrDist)
				{
					food.ConveyorInfo.WaypointIndex = _cyclePointIndex;
					food.ConveyorInfo.PrevWaypointIndex = _waypoints.GetLast().Index;
				}
				else
				{
					food.ConveyorInfo.WaypointIndex = _cyclePointIndex+1;
					food.ConveyorInfo.PrevWaypointIndex = _cyclePointIndex;
				}
			}
			else if (closestWpIndex == 0)
			{
				food.ConveyorInfo.WaypointIndex = 1;
				food.ConveyorInfo.PrevWaypointIndex = 0;
			}
			else
			{
				// Without teleport, the waypoint after the last one is the cycle point, so that
				// segment closes the loop.
				var nextWpIndex = closestWpIndex >= _waypoints.Count - 1 ? _cyclePointIndex : closestWpIndex + 1;
				var prevWpPosXz = _waypoints[closestWpIndex-1].transform.position.GetXZ();
				var pivotWpPosXz = _waypoints[closestWpIndex].transform.position.GetXZ();
				var foodPosXz = food.transform.position.GetXZ();
				var projection = Utils.GetProjection(foodPosXz, prevWpPosXz, pivotWpPosXz);
				var incomingSqrDist = (food.transform.position.GetXZ() - projection).sqrMagnitude;

				var nextWpPosXz = _waypoints[nextWpIndex].transform.position.GetXZ();
				var projection2 = Utils.GetProjection(foodPosXz, pivotWpPosXz, nextWpPosXz);
				var outgoingSqrDist = (food.transform.position.GetXZ() - projection2).sqrMagnitude;

				if (incomingSqrDist < outgoingSqrDist)
				{
					food.ConveyorInfo.WaypointIndex = closestWpIndex;
					food.ConveyorInfo.PrevWaypointIndex = closestWpIndex - 1;
				}
				else
				{
					food.ConveyorInfo.WaypointIndex = nextWpIndex;
					food.ConveyorInfo.PrevWaypointIndex = closestWpIndex;
				}	
			}

			_foods.Add(food);
		}

		private void OnTriggerExit(Collider other)
		{
			// Like enter, this looks on the collider's attached rigidbody.
			var food = other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<FoodInfoComponent>() : null;
			if (food == null)
			{
				return;
			}

			food.ConveyorInfo.ExitsCount++;
			// The food is dropped only when every entered collider has exited; both counters reset
			// so a later entry starts fresh.
			if (food.ConveyorInfo.ExitsCount == food.ConveyorInfo.EntersCount)
			{
				_foods.Remove(food);
				food.ConveyorInfo.EntersCount = food.ConveyorInfo.ExitsCount = 0;
			}
		}

		void Update()
		{
			_foods.ForEach(f =>
			{
				// Dead or inactive food is skipped but stays in the list.
				if (!f.IsAlive.Value || !f.gameObject.activeInHierarchy)
				{
					return;
				}
				var actualWp = _waypoints[f.ConveyorInfo.WaypointIndex];
				var prevWp = _waypoints[f.ConveyorInfo.PrevWaypointIndex];
				// MoveTowards never overshoots the target, so the food settles on the waypoint if
				// arrival is not detected.
				f.transform.position =
					Vector3.MoveTowards(f.transform.position, actualWp.transform.position, Speed * Time.deltaTime);

				var posVector = f.transform.position - prevWp.transform.position;
				var actWpVector = actualWp.transform.position - prevWp.transform.position;
				var dot = Vector2.Dot(posVector.GetXZ(), actWpVector.GetXZ());
				// Arrival compares the XZ |segment|² minus the XZ projection of progress with the
				// waypoint's coefficient; e.g. a segment of XZ length 3 gives 9, so the food arrives
				// once its dot reaches 9 - ReachDistanceCoeff.
				if (actWpVector.GetXZ().sqrMagnitude - dot <= actualWp.ReachDistanceCoeff)
				{
					// arrived
					if (actualWp.Index >= _waypoints.Count - 1)
					{
						// Past the final waypoint: with teleport the food is placed on the cycle
						// point and aims at the next one; otherwise it travels from the last
						// waypoint to the cycle point.
						var newIndex = _cyclePointIndex;
						if (_teleport)
						{
							f.transform.position = _waypoints[newIndex].transform.position;
							f.ConveyorInfo.WaypointIndex = newIndex + 1;
							f.ConveyorInfo.PrevWaypointIndex = newIndex;
						}
						else
						{
							f.ConveyorInfo.WaypointIndex = newIndex;
							f.ConveyorInfo.PrevWaypointIndex = actualWp.Index;
						}
					}
					else
					{
						// Ordinary arrival moves on to the following waypoint.
						f.ConveyorInfo.WaypointIndex++;
						f.ConveyorInfo.PrevWaypointIndex = actualWp.Index;
					}
				}
			});
		}
	}
}
