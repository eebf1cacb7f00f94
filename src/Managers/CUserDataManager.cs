/*
 * Declares the user-data contract as a set of observable values and commands, and holds no logic
 * of its own. Fields marked Output expose currency, audio, vibration and quality settings, profile
 * values, scores, onboarding and rating flags, ad state and the chosen map, mode and difficulty.
 * Fields marked Input are commands that other code executes to ask for saves, rewards and match
 * results. Whatever handles those commands is not declared here.
 */
using UnityEngine;
using UniRx;
using SyvaNix.WelraTro.Cloud;
using Common;
using SyvaNix.WelraTro.Items;

namespace SyvaNix.WelraTro.Managers
{
	public class CUserDataManager : Contract<CUserDataManager>
	{
		/// <summary>
		/// This field has no initializer, so it stays null until other code assigns it; subscribers
		/// must not touch it before then.
		/// </summary>
		[Output]
		public ReadOnlyReactiveProperty<int> SoftCurrency;
		[Output]
		public readonly IntReactiveProperty SoundSetting = new IntReactiveProperty();
		[Output]
		public readonly IntReactiveProperty MusicSetting = new IntReactiveProperty();
		[Output]
		public readonly IntReactiveProperty VibrationSetting = new IntReactiveProperty();
		[Output]
		public readonly IntReactiveProperty QualitySetting = new IntReactiveProperty();
		[Output]
		public readonly StringReactiveProperty CrestID = new StringReactiveProperty();
		[Output]
		public readonly StringReactiveProperty PlayerName = new StringReactiveProperty();
		[Output]
		public readonly StringReactiveProperty SkinID = new StringReactiveProperty();
		[Output]
		public readonly IntReactiveProperty Highscore = new IntReactiveProperty();
		[Output]
		public readonly IntReactiveProperty HighscoreSingle = new IntReactiveProperty();
		[Output]
		public readonly IntReactiveProperty IndexColorOfFifthDayBox = new IntReactiveProperty();
		[Output]
		public readonly BoolReactiveProperty FirstMatchPlayed = new BoolReactiveProperty();
		[Output]
		public readonly BoolReactiveProperty InformedAboutDailyReward = new BoolReactiveProperty();
		[Output]
		public readonly BoolReactiveProperty InformedAboutGameplay = new BoolReactiveProperty();
		[Output]
		public readonly BoolReactiveProperty ComicsViewed = new BoolReactiveProperty();
		[Output]
		public readonly StringReactiveProperty Timestamp = new StringReactiveProperty();
		/// <summary>
		/// Ads start enabled (true). Every other bool output starts false, each int starts at 0,
		/// and each enum property starts at its zero value.
		/// </summary>
		[Output]
		public readonly BoolReactiveProperty ShowAds = new BoolReactiveProperty(true);
		[Output]
		public readonly BoolReactiveProperty PlayerGaveRating = new BoolReactiveProperty();
		[Output]
		public readonly IntReactiveProperty NextRequestAboutRateUs = new IntReactiveProperty();
		[Output]
		public readonly BoolReactiveProperty ShowButtonsInMainMenu = new BoolReactiveProperty();
        [Output]
        public readonly IntReactiveProperty DifficultyLevel = new IntReactiveProperty();
        [Output]
        public readonly ReactiveProperty<Scenes> SelectedMap = new ReactiveProperty<Scenes>();
        [Output]
        public readonly ReactiveProperty<GameModes> SelectedMode = new ReactiveProperty<GameModes>();

        /// <summary>
        /// Commands without a type argument carry only UniRx's Unit. SelectMode and SelectMap pass
        /// the chosen value to their subscribers.
        /// </summary>
        [Input]
		public readonly ReactiveCommand SaveUserData = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand SaveSettings = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand GetBattleReward = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand GetAdIncreasedBattleReward = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand GetDailyReward = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand GetAdIncreasedDailyReward = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand AddVictory = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand AddDefeat = new ReactiveCommand();
		[Input]
		public readonly ReactiveCommand<GameModes> SelectMode = new ReactiveCommand<GameModes>();
        [Input]
        public readonly ReactiveCommand<Scenes> SelectMap = new ReactiveCommand<Scenes>();
    }
}
