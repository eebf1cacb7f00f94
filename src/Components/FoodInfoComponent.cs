/*
 * Carries a food item's gameplay flags and score, plus the per-food state the conveyor writes.
 * While enabled it follows IsVisible, turning colliders and rigidbody physics on when visible and
 * off when hidden. Start can register the food with a preset conveyor.
 */
using System;
using Common;
using MoreMountains.NiceVibrations;
using UniRx;
using UnityEngine;
using UnityEngine.AI;

namespace SyvaNix.WelraTro.Components
{
	public class FoodInfoComponent : MonoBehaviour
	{
		public int Level;
		/// <summary>
		/// The conveyor skips moving food whose IsAlive is false.
		/// </summary>
		public BoolReactiveProperty IsAlive = new BoolReactiveProperty(true);
		public bool IsConveyable;
		public bool IsPoisoned;
		public bool IsSpeedBoost;
		public bool IsMoving;
		public bool IsHuman;
		public bool IsNonMagnetic;
		public int Points;
		public HapticTypes VibrationType;
		public Rigidbody Rigidbody;
		public bool DoesMakeSound;
		/// <summary>
		/// Waypoint indices and enter and exit counters, read and written by the conveyor.
		/// </summary>
		public FoodConveyorInfo ConveyorInfo = new FoodConveyorInfo();
		public FoodViewComponent View;
		public BoolReactiveProperty IsVisible = new BoolReactiveProperty();
		/// <summary>
		/// Both spellings return the same flag, which records whether the rigidbody was kinematic
		/// when first enabled.
		/// </summary>
		public bool HasKinameticRB => _hasKinamaticRB;
		public bool HasKinamaticRb => _hasKinamaticRB;
		public Collider[] Colliders;
		public NavMeshObstacle[] NavMeshObstacles;

		private bool _hasKinamaticRB;

		private IDisposable _physicsStateDisposable;
		
		private void OnEnable()
		{
			if (Rigidbody == null)
			{
				Rigidbody = GetComponent<Rigidbody>();
			}
			Colliders.ForEach(c =>
			{
			});
			NavMeshObstacles.ForEach(o =>
			{
			});

			if (Rigidbody != null && _physicsStateDisposable == null)
			{
				// Captured at the first enable only, before DisablePhysics can make the body
				// kinematic, so physics toggling never overrides a body authored as kinematic.
				_hasKinamaticRB = Rigidbody.isKinematic;
			}

			View = GetComponent<FoodViewComponent>();

			// A UniRx reactive property emits its current value on subscribe, so the physics state
			// matches IsVisible as soon as the food is enabled.
			_physicsStateDisposable = IsVisible.Subscribe(val =>
			{
				if (val)
				{
					EnablePhysics();
				}
				else
				{
					DisablePhysics();
				}
			});
		}

		private void OnDisable()
		{
			_physicsStateDisposable?.Dispose();
		}

		void Start()
		{
			// Needs ConveyorInfo.Conveyor already set when ForceRegister is on.
			if (ConveyorInfo.ForceRegister)
			{
				ConveyorInfo.Conveyor.RegisterFoodExternally(this);
			}
		}

		public void EnablePhysics()
		{
			// Colliders are always toggled; the rigidbody only when it was not kinematic at first
			// enable.
			Colliders.ForEach(c => { c.enabled = true; });
			if (_hasKinamaticRB || Rigidbody == null)
			{
				return;
			}
			Rigidbody.useGravity = true;
			Rigidbody.isKinematic = false;
		}
		
		public void DisablePhysics()
		{
			Colliders.ForEach(c => { c.enabled = false; });
			if (_hasKinamaticRB || Rigidbody == null)
			{
				return;
			}
			Rigidbody.useGravity = false;
			Rigidbody.isKinematic = true;
		}
	}
}
