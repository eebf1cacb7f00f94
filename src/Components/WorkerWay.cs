/*
 * Holds the ordered waypoint transforms that a worker walks back and forth along.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
	public class WorkerWay : MonoBehaviour
	{
		[SerializeField]
		private List<Transform> _waypoints;

		public List<Transform> Points => _waypoints;
		
		private void OnEnable()
		{
		}

		private void OnDisable()
		{
		}
	}
}
