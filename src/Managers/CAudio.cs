/*
 * Declares the audio contract as parameterless ReactiveCommand fields, grouped into music requests
 * and sound-effect cues, each marked [Input]. Other code calls Execute on one of them to ask for
 * that music change or sound, and whatever subscribes to the command performs it.
 */
using Common;

using UniRx;

namespace SyvaNix.WelraTro.Managers
{
	public class CAudio : Contract<CAudio> 
	{
		#region Music

        /// <summary>
        /// Readonly fields keep the same command instance for the contract's lifetime, so a
        /// subscription made to one is never lost to reassignment.
        /// </summary>
        [Input]
        public readonly ReactiveCommand PlayMenuTheme = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand PlayGameTheme = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand StopMusic = new ReactiveCommand();

        #endregion

        #region Sounds

        /// <summary>
        /// The sound cues carry no value, so a handler learns which event occurred only from the
        /// command it subscribed to; executing one twice gives two separate notifications.
        /// </summary>
        [Input]
        public readonly ReactiveCommand OnRegularButtonPressed = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnWindowClose = new ReactiveCommand();
        
        [Input]
        public readonly ReactiveCommand OnGetGoodie = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnBuy = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnNotEnough = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnWindowSelfOpen = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnTabChange = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnTimerTick = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnEatFood = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnEatPlayer = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnEatBooster = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnEatPoison = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnExplode = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnFire = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnFrize = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnApocalypseStarted = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand OnApocalypseTick = new ReactiveCommand();
        
        #endregion
	}
}
