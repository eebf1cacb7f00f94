/*
 * Forwards player movement and attack events to the main animator and, when present, the eyes
 * animator. OnSkinStageChanged must run before the other public methods, because it supplies the
 * animators they use. While the player stands still, a one-shot timer plays an "Idle Rare" clip
 * after a random delay and keeps re-arming until movement resumes.
 */
using System;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
	public class PlayerAnimationComponent : MonoBehaviour
	{
		private Animator _animator;
		private float _walkSpeedMultiplier;
		private float _timeToStartPlayingRareIdle;

		private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

		private IDisposable _rareIdleAwaiter;
		private Animator _eyesAnimator;

		private void OnDisable()
		{
			_lifetimeDisposables.Clear();
			_rareIdleAwaiter?.Dispose();
		}

		public void OnSkinStageChanged(SkinStage stage)
		{
			_animator = stage.MainAnimator;
			// The eyes animator is optional; the null-conditional calls skip it when it is absent.
			_eyesAnimator = stage.EyesAnimator == null ? null : stage.EyesAnimator;
		}

		public void OnStartWalk()
		{
			// Starting to walk cancels any pending rare idle.
			_rareIdleAwaiter?.Dispose();
			_animator.SetBool("IsMoving", true);
			_eyesAnimator?.SetBool("IsMoving", true);
		}

		public void OnStartStay()
		{
			_animator.SetBool("IsMoving", false);
			_eyesAnimator?.SetBool("IsMoving", false);
			InitRareIdleAwaiter();
		}

		public void OnSetSpeedMultiplier(float val)
		{
			_walkSpeedMultiplier = val;
			_animator.SetFloat("WalkSpeedMultiplier", val);
			_eyesAnimator?.SetFloat("WalkSpeedMultiplier", val);
		}
		
		private void PlayRareIdle()
		{
			_animator.Play("Idle Rare");
			_eyesAnimator?.Play("Idle Rare");
			// The timer is re-armed only while the player is still standing.
			if (!_animator.GetBool("IsMoving"))
			{
				InitRareIdleAwaiter();
			}
		}
		
		private void InitRareIdleAwaiter()
		{
			// The integer overload excludes the upper bound, so the delay is 3 to 19 whole
			// seconds.
			_timeToStartPlayingRareIdle = UnityEngine.Random.Range(3, 20);
			_rareIdleAwaiter?.Dispose();
			_rareIdleAwaiter = Observable.Interval(TimeSpan.FromSeconds(_timeToStartPlayingRareIdle))
				.First()
				.Subscribe(_ => PlayRareIdle());
		}
		
		public void PlayAttackAnimation()
		{
			// Prevents restarting the eat clip while it is already playing.
			if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Eat"))
			{
				return;
			}			
			_animator.Play("Eat");
			_eyesAnimator?.Play("Eat");
		}
	}
}
