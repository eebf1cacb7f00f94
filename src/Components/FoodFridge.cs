/*
 * A food cart that crashes itself when a player comes near while it is solid and off screen.
 */
using System;
using SyvaNix.WelraTro.Managers;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
	public class FoodFridge : FoodCart
	{
		/// <summary>
		/// Polls every two frames while the state is Solid and skips frames while IsVisible is
		/// true.
		/// </summary>
		private IDisposable _checkBotsDisposable;
		private CMatchManager _match;
		/// <summary>
		/// Counts disables so a pending enable can tell it was interrupted.
		/// </summary>
		private int _disableCount;

		protected override async void OnEnable()
		{
			var disableCount = _disableCount;
			// Waits two frames before setting up, presumably so the containers and base state are
			// ready; a disable within that wait cancels the setup.
			await Observable.IntervalFrame(2).First();
			if (disableCount != _disableCount) return;
			base.OnEnable();

			_match = App.IngameVisibleOnly.Resolve<CMatchManager>();
			_checkBotsDisposable = Observable.IntervalFrame(2).TakeWhile(_ => _state == CrashState.Solid)
				.Where(_ => !IsVisible.Value)
				.Subscribe(_ => { CheckForDestroyByBots(); });
		}
		
		protected override void OnDisable()
		{
			_disableCount++;
			base.OnDisable();
			_checkBotsDisposable?.Dispose();
		}

		private void CheckForDestroyByBots()
		{
			foreach (var bot in _match.AllPlayers)
			{
				// Any player within 2 units on the plane triggers one CheckCrash(null), and the
				// loop stops.
				if (Utils.PlaneDistCloser(bot.transform.position, transform.position, 2f))
				{
					CheckCrash(null);
					return;
				}
			}
		}

		/// <summary>
		/// Left empty so the base class leaves colliders and physics untouched.
		/// </summary>
		protected override void CacheColliders()
		{
		}

		protected override void DisablePhysics()
		{
		}

		protected override void EnablePhysics()
		{
		}
	}
}
