/*
 * Declares the UI manager's contract as reactive channels and holds no logic of its own. Fields
 * marked Input are commands that callers execute to request menus, popups, settings, camera
 * binding, window loading, badges and item state changes. Fields marked Output are reactive
 * properties or getters that expose UI state and objects. Nested contracts group the commands for
 * particular screens, and Initialize fills the matching Output getters through GetSub.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using SyvaNix.WelraTro.UI;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Items;
using DG.Tweening;

namespace SyvaNix.WelraTro.Managers {
	/// <summary>
	/// Passes its own type as the generic argument to Contract, so the base class is specialised
	/// for this exact class.
	/// </summary>
	public class CUIManager : Contract<CUIManager> {
		/// <summary>
		/// A UniRx ReactiveProperty keeps a current value and replays it to each new subscriber, so
		/// CurrentMenuType starts at default(Menus) and subscribers receive that value at once.
		/// </summary>
		[Output]	public readonly ReactiveProperty<Menus>                 CurrentMenuType 				= new ReactiveProperty<Menus>();
		[Output]	public readonly ReactiveProperty<UIEffectsSettings>		FxSettings						= new ReactiveProperty<UIEffectsSettings>();
		/// <summary>
		/// A ReactiveCommand keeps no last value, so a subscriber added after Execute does not see
		/// earlier requests such as an earlier ShowMenu call.
		/// </summary>
		[Input]		public readonly ReactiveCommand<Menus>			 		ShowMenu						= new ReactiveCommand<Menus>();
		[Input]		public readonly ReactiveCommand							HideCurrentMenu					= new ReactiveCommand();
		/// <summary>
		/// Unlike HideCurrentMenu, this command carries a bool payload that subscribers receive
		/// with each Execute.
		/// </summary>
		[Input]		public readonly ReactiveCommand<bool>					CloseCurrentMenu				= new ReactiveCommand<bool>();
		[Input]		public readonly ReactiveCommand<PopupType>				ShowPopup						= new ReactiveCommand<PopupType>();
		[Input]		public readonly ReactiveCommand<PopupData>				ShowChoicePopup					= new ReactiveCommand<PopupData>();
		[Input]		public readonly ReactiveCommand<PopupData>				ShowInfoPopup					= new ReactiveCommand<PopupData>();
		[Input]		public readonly ReactiveCommand							ClosePopup						= new ReactiveCommand();
		[Input]		public readonly ReactiveCommand<bool>					ShowSettings					= new ReactiveCommand<bool>();
		[Input]		public readonly ReactiveCommand<Camera>					BindCamera 						= new ReactiveCommand<Camera>();
		/// <summary>
		/// Joystick and OrbitCamControl start as null until something assigns Value, so subscribers
		/// get null first and must handle it.
		/// </summary>
		[Output]   	public readonly ReactiveProperty<Joystick>				Joystick						= new ReactiveProperty<Joystick>();
		[Output]	public readonly ReactiveProperty<OrbitCamControl>		OrbitCamControl					= new ReactiveProperty<OrbitCamControl>();
		[Input]		public readonly ReactiveCommand							LoadInMenuWindows				= new ReactiveCommand();
		[Input]		public readonly ReactiveCommand							LoadInGameWindows				= new ReactiveCommand();
		[Input]		public readonly ReactiveCommand							TryShowRateUs					= new ReactiveCommand();
		[Input]		public readonly ReactiveCommand<bool>					ToggleBackgroundVisibility		= new ReactiveCommand<bool>();
		[Input]		public readonly ReactiveCommand<BadgeTargetType>		TryShowBadge 					= new ReactiveCommand<BadgeTargetType>();
		[Input]		public readonly ReactiveCommand<string>					SetItemInstanceAsViewed   		= new ReactiveCommand<string>();
		[Input]		public readonly ReactiveCommand<string>					SetItemInstanceAsReplaced 		= new ReactiveCommand<string>();
		/// <summary>
		/// Starts as Vector2.zero until a value is assigned, and subscribers see that zero on
		/// subscribing.
		/// </summary>
		[Output]    public readonly ReactiveProperty<UnityEngine.Vector2>   ReferenceResolution             = new ReactiveProperty<UnityEngine.Vector2>();
		/// <summary>
		/// These getters are plain properties, not reactive ones, so setting them raises no
		/// notification, and they read null until Initialize has run.
		/// </summary>
		[Output]	public CUICrestInfo CrestInfo		{ get; private set; }
		[Output]	public CUIRespawn 	Respawn			{ get; private set; }
		[Output]	public CUIStore		Store			{ get; private set; }
		[Output]	public CUIGetReward	GetReward		{ get; private set; }
		[Output]	public CUIDailyReward DailyReward	{ get; private set; }
		[Output]	public CComics Comics				{ get; private set; }
		[Output]   	public readonly ReactiveProperty<UICloseButton>	 	UICloseButton					= new ReactiveProperty<UICloseButton>();
		[Output]   	public readonly ReactiveProperty<UICurrencyPanel>	 	UICurrencyPanel					= new ReactiveProperty<UICurrencyPanel>();
		[Output]   	public readonly ReactiveProperty<Transform>		 	BotInfosHolder					= new ReactiveProperty<Transform>();
		[Output]	public CUIFaq FAQ					{ get; private set; }

		/// <summary>
		/// Fills each sub-contract getter from GetSub. The assignments are independent of each
		/// other, so their order here does not matter.
		/// </summary>
		protected override void Initialize() {
			this.CrestInfo     = GetSub<CUICrestInfo>();
			this.Respawn       = GetSub<CUIRespawn>();
			this.Store         = GetSub<CUIStore>();
			this.DailyReward   = GetSub<CUIDailyReward>();
			this.GetReward     = GetSub<CUIGetReward>();
			this.Comics        = GetSub<CComics>();
			this.FAQ		   = GetSub<CUIFaq>();
		}

		/// <summary>
		/// Each nested contract only declares its commands, and the instance reached through the
		/// outer getter is whatever GetSub returned.
		/// </summary>
		public class CUICrestInfo : Contract<CUICrestInfo> {
			[Input] public readonly ReactiveCommand<UICrestItem> Show = new ReactiveCommand<UICrestItem>();
		}

		public class CUIRespawn : Contract<CUIRespawn> {
			[Input] public readonly ReactiveCommand<PlayerInfoComponent> Show = new ReactiveCommand<PlayerInfoComponent>();
		}

		public class CUIStore : Contract<CUIStore> {
			[Input] public readonly ReactiveCommand ShowSkinsTab = new ReactiveCommand();
			[Input] public readonly ReactiveCommand ShowCurrencyTab = new ReactiveCommand();
			[Input] public readonly ReactiveCommand<string> ShowSkinsAndSelect = new ReactiveCommand<string>();
		}

		/// <summary>
		/// All three commands are separate channels, so executing ShowReward does not by itself
		/// trigger BindingRewardSum or BindingItemReward.
		/// </summary>
		public class CUIGetReward : Contract<CUIGetReward> {
			[Input] public readonly ReactiveCommand<int> 			ShowReward 					= new ReactiveCommand<int>();
			[Input] public readonly ReactiveCommand<int> 			BindingRewardSum 			= new ReactiveCommand<int>();
			[Input] public readonly ReactiveCommand<BaseStoreItem> 	BindingItemReward 			= new ReactiveCommand<BaseStoreItem>();
		}

		public class CUIDailyReward : Contract<CUIDailyReward> {
			[Input] public readonly ReactiveCommand<PF_CheckInResult> ShowDailyReward = new ReactiveCommand<PF_CheckInResult>();
		}

		public class CUIFaq : Contract<CUIFaq> {
			[Input] public readonly ReactiveCommand<bool> Show = new ReactiveCommand<bool>();
		}

		/// <summary>
		/// Show and Hide are separate payload-free commands, so nothing here stops both from being
		/// executed in any order.
		/// </summary>
		public class CComics : Contract<CComics> {
			[Input] public readonly ReactiveCommand Show = new ReactiveCommand();
			[Input] public readonly ReactiveCommand Hide = new ReactiveCommand();
		}

	}
}
