/*
 * Connects the CUIManager contract to the scene's UI root. OnEnable finds or creates the root,
 * publishes its widgets and settings through the contract, and subscribes a handler to each
 * command. It registers the contract last. Menus live on a stack: showing one pushes it, closing
 * pops it, and going back re-shows the new top. The current menu type is updated only after each
 * show animation finishes. One shared popup is tracked with a flag, and Update maps the Escape key
 * onto popup closing, exiting or going back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Common;
using System.Collections.Generic;
using UniRx;
namespace SyvaNix.WelraTro.Managers
{
	public class UIManager : MonoBehaviour
	{
		[SerializeField]
		UIEffectsSettings _fxSettings;
		[SerializeField] GameObject _uiRootPrefab;
		[SerializeField] UI.UIBase _lastShownUI;
		/// <summary>
		/// Holds every subscription made in OnEnable, so OnDisable can drop them all at once.
		/// </summary>
		readonly CompositeDisposable _disposables = new CompositeDisposable();
		UI.UIRoot _uiRoot;
		CUIManager _contract;
		/// <summary>
		/// The top entry is the menu that Escape, HideCurrentMenu and CloseCurrentMenu act on. Show
		/// handlers push before awaiting the animation, so a menu is already on the stack while it
		/// is still appearing.
		/// </summary>
		readonly Stack<UI.UIBase> _currentStackUI = new Stack<UI.UIBase>();
		/// <summary>
		/// Set true only after a popup's show animation completes and false only after its close
		/// completes. Only ShowPopup and ClosePopup check it.
		/// </summary>
		bool _popupIsShown;

		void OnEnable()
		{
			// Must run first, because the assignments below read widgets from _uiRoot.
			InitUIRoot();
			_contract = this.Get<CUIManager>();
			_contract.Joystick.Value = _uiRoot.Joystick;
			_contract.OrbitCamControl.Value = _uiRoot.OrbitCamControl;
			_contract.UICloseButton.Value = _uiRoot.UICloseButton;
			_contract.UICurrencyPanel.Value = _uiRoot.UICurrencyPanel;
			_contract.BotInfosHolder.Value = _uiRoot.BotInfosHolder;
			// A settings asset assigned in the inspector wins; otherwise the asset is loaded from
			// Resources by name.
			_contract.FxSettings.Value = _fxSettings != null ? _fxSettings : Resources.Load<UIEffectsSettings>("UIEffectsSettings");

			_contract.ShowMenu.Subscribe(ShowMenu).AddTo(_disposables);
			_contract.HideCurrentMenu.Subscribe(_ => HideCurrentMenu()).AddTo(_disposables);
			_contract.CloseCurrentMenu.Subscribe(CloseCurrentMenu).AddTo(_disposables);
			_contract.ShowPopup.Subscribe(ShowPopup).AddTo(_disposables);
			_contract.ShowChoicePopup.Subscribe(ShowChoicePopup).AddTo(_disposables);
			_contract.ShowInfoPopup.Subscribe(ShowInfoPopup).AddTo(_disposables);
			_contract.ClosePopup.Subscribe(_ => ClosePopup()).AddTo(_disposables);
			_contract.ShowSettings.Subscribe(ShowSettings).AddTo(_disposables);
			_contract.CrestInfo.Show.Subscribe(ShowCrestInfo).AddTo(_disposables);
			_contract.Respawn.Show.Subscribe(ShowRespawn).AddTo(_disposables);
			_contract.BindCamera.Subscribe(BindCam).AddTo(_disposables);
			_contract.Store.ShowSkinsTab.Subscribe(_ => ShowCurrencyTab(false)).AddTo(_disposables);
			_contract.Store.ShowCurrencyTab.Subscribe(_ => ShowCurrencyTab(true)).AddTo(_disposables);
			_contract.Store.ShowSkinsAndSelect.Subscribe(ShowSkinsAndSelect).AddTo(_disposables);
			_contract.DailyReward.ShowDailyReward.Subscribe(ShowDailyReward).AddTo(_disposables);
			_contract.GetReward.ShowReward.Subscribe(ShowGetReward).AddTo(_disposables);
			_contract.GetReward.BindingRewardSum.Subscribe(BindingRewardSum).AddTo(_disposables);
			_contract.GetReward.BindingItemReward.Subscribe(BindingRewardItem).AddTo(_disposables);
			_contract.FAQ.Show.Subscribe(ShowFAQ).AddTo(_disposables);
			_contract.TryShowRateUs.Subscribe(_ => TryShowRateUs()).AddTo(_disposables);
			_contract.ToggleBackgroundVisibility.Subscribe(ToggleBackVisibility).AddTo(_disposables);
			_contract.TryShowBadge.Subscribe(TryShowBadge).AddTo(_disposables);
			_contract.SetItemInstanceAsViewed.Subscribe(SetItemInstanceAsViewed).AddTo(_disposables);
			_contract.SetItemInstanceAsReplaced.Subscribe(SetItemInstanceAsReplaced).AddTo(_disposables);
			_contract.Comics.Show.Subscribe(_ => { _uiRoot.ShowComics(); }).AddTo(_disposables);
			_contract.Comics.Hide.Subscribe(_ => { _uiRoot.HideComics(); }).AddTo(_disposables);

			_contract.LoadInGameWindows.Subscribe(_ => LoadWindowsByBlock(UI.UIRoot.WindowBlocksEnum.Game)).AddTo(_disposables);
			_contract.LoadInMenuWindows.Subscribe(_ => LoadWindowsByBlock(UI.UIRoot.WindowBlocksEnum.Menu)).AddTo(_disposables);

			// Registration comes after every contract value and subscription is set, so the
			// contract is complete when it becomes available.
			_contract.ReferenceResolution.Value = _uiRoot.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution;
			App.Common.Register(_contract);
		}

		void OnDisable()
		{
			// Drops every contract subscription, so this manager ignores commands while disabled;
			// Clear keeps the container usable for the subscriptions OnEnable adds again.
			_disposables.Clear();
		}

		void InitUIRoot()
		{
			// Reuses any UIRoot already in the scene and instantiates the prefab under this object
			// only when none exists.
			_uiRoot = FindObjectOfType<UI.UIRoot>();
			if (_uiRoot != null) return;
			_uiRoot = Instantiate(_uiRootPrefab, Vector3.zero, Quaternion.identity, transform).GetComponent<UI.UIRoot>();
		}

		void BindCam(Camera cam)
		{
			_uiRoot.GetComponent<Canvas>().worldCamera = cam;
		}

		UI.UIBase GetMenuByType(Menus menuType)
		{
			// Returns the first menu whose MenuType matches. If there is none, it logs an error
			// and returns null.
			var res = _uiRoot.AvialiableMenus.Find(x => x.MenuType == menuType);
			if (res != null) return res;
			Debug.LogError($"Menu {menuType} not found! Check ref in inspector on UIRoot gameObject.");
			return null;
		}

		UI.UIBase PopMenu()
		{
			// On an empty stack it logs a warning and returns null, and its callers return early
			// on null.
			if (_currentStackUI.Count == 0) { Debug.LogWarning("Can't close current menu because stack is empty."); return null; }
			return _currentStackUI.Pop();
		}

		UI.UIBase PeekMenu()
		{
			if (_currentStackUI.Count == 0) { Debug.LogWarning("Can't hide current menu because stack is empty."); return null; }
			return _currentStackUI.Peek();
		}

		async void ShowMenu(Menus type)
		{
			var menu = GetMenuByType(type);
			// The menu is pushed before Show is awaited, while CurrentMenuType and _lastShownUI
			// change only once Show has finished.
			_currentStackUI.Push(menu);
			await menu.Show();
			_contract.CurrentMenuType.Value = type;
			_lastShownUI = menu;
		}

		async void HideCurrentMenu()
		{
			var menu = PeekMenu();
			if (menu == null) return;
			// Hiding leaves the menu on the stack, unlike CloseCurrentMenu, which pops it.
			await menu.Hide();
		}

		async void CloseCurrentMenu(bool back = false)
		{
			var menu = PopMenu();
			if (menu == null) return;
			await menu.Close();
			// With back set, the menu below is re-shown. For example, with the stack [MainMenu,
			// Settings], Close(true) pops Settings, closes it, then calls MainMenu.ShowOnReturn
			// and sets CurrentMenuType to MainMenu.
			if (back) ShowOnReturn();
		}

		async void ShowOnReturn()
		{
			// Requires a non-empty stack, because Stack.Peek throws InvalidOperationException when
			// it is empty.
			var menu = _currentStackUI.Peek();
			await menu.ShowOnReturn();
			_contract.CurrentMenuType.Value = menu.MenuType;
		}

		async void ShowPopup(PopupType type)
		{
			// A second call while the flag is set is ignored and does not re-init the popup.
			if (_popupIsShown) return;
			_uiRoot.Popup.InitPopup(type);
			await _uiRoot.Popup.Show();
			_popupIsShown = true;
		}

		async void ClosePopup()
		{
			if (!_popupIsShown) return;
			await _uiRoot.Popup.Close();
			_popupIsShown = false;
		}

		async void ShowChoicePopup(UI.PopupData pData)
		{
			// There is no flag check here, so this re-inits the shared popup with the choice data
			// even if a popup is already shown.
			_uiRoot.Popup.InitPopup(PopupType.Choice, pData);
			await _uiRoot.Popup.Show();
			_popupIsShown = true;
		}

		async void ShowInfoPopup(UI.PopupData pData)
		{
			_uiRoot.Popup.InitPopup(PopupType.Information, pData);
			await _uiRoot.Popup.Show();
			_popupIsShown = true;
		}

		async void ShowCrestInfo(UI.UICrestItem crest)
		{
			var menu = GetMenuByType(Menus.CrestInfo);
			_currentStackUI.Push(menu);
			await menu.Show();
			_contract.CurrentMenuType.Value = Menus.CrestInfo;
			((UI.UICrestInfo)menu).SetupCrest(crest);
		}

		void ShowRespawn(Components.PlayerInfoComponent killer)
		{
			// Does not touch the stack; it only forwards the killer to the GameMain menu.
			var menu = (UIGameMain)GetMenuByType(Menus.GameMain);
			menu.ShowRespawn(killer);
		}

		async void ShowSettings(bool inGame)
		{
			var menu = GetMenuByType(Menus.Settings);
			_currentStackUI.Push(menu);
			await menu.Show();
			_contract.CurrentMenuType.Value = Menus.Settings;
			((UI.UISettingsMenu)menu).SetSettingsBlocks(inGame);
		}

		async void ShowCurrencyTab(bool currency)
		{
			var menu = GetMenuByType(Menus.Store);
			// When the store is already current, switching tabs does not push a second Store
			// entry, so one back press leaves the store.
			if (_contract.CurrentMenuType.Value != Menus.Store)
				_currentStackUI.Push(menu);
			// The tab toggle is set before Show, so the store opens on the requested tab.
			if (currency)
				((UI.UIStoreMenu)menu).CurrencyToggle.isOn = true;
			else
				((UI.UIStoreMenu)menu).SkinsToggle.isOn = true;
			await menu.Show();
			_contract.CurrentMenuType.Value = Menus.Store;
		}

		async void ShowSkinsAndSelect(string showItemId)
		{
			var menu = GetMenuByType(Menus.Store);
			if (_contract.CurrentMenuType.Value != Menus.Store)
				_currentStackUI.Push(menu);
			var storeMenu = (UI.UIStoreMenu)menu;
			// The skins tab is switched on before Show, as in ShowCurrencyTab.
			storeMenu.SkinsToggle.isOn = true;
			await menu.Show();
			// Selecting after Show, once the skins tab is open: its routine waits for the tab's cards.
			storeMenu.UiSkinsTab.SelectItem(showItemId);
			_contract.CurrentMenuType.Value = Menus.Store;
		}

		async void ShowDailyReward(Cloud.PF_CheckInResult reward)
		{
			var menu = GetMenuByType(Menus.DailyReward);
			_currentStackUI.Push(menu);
			await menu.Show();
			_contract.CurrentMenuType.Value = Menus.DailyReward;
			((UI.UIDailyReward)menu).SetupDailyRewards(reward);
		}

		async void ShowGetReward(int reward)
		{
			var menu = (UI.UIGetReward)GetMenuByType(Menus.GetReward);
			_currentStackUI.Push(menu);
			// The amount is bound before the menu appears, here with the extra true argument;
			// BindingRewardSum makes the same call without it.
			menu.BindingReward(reward, true);
			await menu.Show();
			_contract.CurrentMenuType.Value = Menus.GetReward;
		}

		void BindingRewardSum(int reward)
		{
			var menu = (UI.UIGetReward)GetMenuByType(Menus.GetReward);
			menu.BindingReward(reward);
		}

		void BindingRewardItem(Items.BaseStoreItem item)
		{
			var menu = (UI.UIGetReward)GetMenuByType(Menus.GetReward);
			menu.BindingReward(item);
		}

		async void ShowFAQ(bool firstLaunch)
		{
			var menu = GetMenuByType(Menus.FAQ);
			_currentStackUI.Push(menu);
			await menu.Show();
			_contract.CurrentMenuType.Value = Menus.FAQ;
			((UI.UIFaq)menu).BindingMenu(firstLaunch);
		}

		async void TryShowRateUs()
		{
			var menu = GetMenuByType(Menus.RateUs);
			// If the menu reports it should not show, nothing changes: there is no hide, no push
			// and no type update.
			var needToShow = await ((UI.UIRateUs)menu).NeedToShowRateUs();
			if (!needToShow) return;
			// Runs HideCurrentMenu through its subscription, so the hidden menu stays on the stack
			// beneath RateUs.
			_contract.HideCurrentMenu.Execute();
			_currentStackUI.Push(menu);
			await menu.Show();
			_contract.CurrentMenuType.Value = Menus.RateUs;
		}

		void LoadWindowsByBlock(UI.UIRoot.WindowBlocksEnum block)
		{
			_uiRoot.LoadWindows(block);
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Any popup state from Shown upward counts as open, so back closes the popup
				// before it can affect menus.
				if (_uiRoot.Popup.State >= UI.VisbilityStates.Shown)
				{
					_contract.ClosePopup.Execute();
					//скрываем бургер, если закрытие попапа было послдений в стеке и показываем его обратно в случае отмены закрытия попапа
					var menu = PeekMenu();
					// Closing the popup may leave the main menu on top, in which case its burger
					// is shown again.
					if (menu != null && menu.MenuType == Menus.MainMenu)
						(menu as UI.UIMainMenu)?.ShowBurger();
				}
				else
				{
					var menu = PeekMenu();
					if (menu == null) return;
					// GameMain, Loading, GetReward and MatchEnded ignore the back key.
					if (menu.MenuType != Menus.GameMain && menu.MenuType != Menus.Loading &&
						menu.MenuType != Menus.GetReward && menu.MenuType != Menus.MatchEnded)
					{
						// On the main menu, back asks to quit rather than popping the root menu;
						// elsewhere it closes the top menu and returns to the one below.
						if (menu.MenuType == Menus.MainMenu)
						{
							(menu as UI.UIMainMenu)?.HideBurger();
							ShowExitGamePopup();
						}
						else
							_contract.CloseCurrentMenu.Execute(true);
					}
				}
			}
		}

		void ShowExitGamePopup()
		{
			// Yes quits the application. No restores the main menu's burger, which was hidden
			// before this popup, and then closes the popup. The message text comes from the
			// localization table.
			var data = new UI.PopupData()
			{
				yesButtonAction = Application.Quit,
				noButtonAction = () =>
				{
					var menu = PeekMenu();
					if (menu != null && menu.MenuType == Menus.MainMenu)
						(menu as UI.UIMainMenu)?.ShowBurger();
					_contract.ClosePopup.Execute();
				},
				choiceMessage = I2.Loc.LocalizationManager.GetTranslation("Лист1/STR_LEAVE")
			};
			_contract.ShowChoicePopup.Execute(data);
		}

		void ToggleBackVisibility(bool val)
		{
			// The enabled state is written only when it would actually change.
			if (val && !_uiRoot.MainBackground.enabled)
				_uiRoot.MainBackground.enabled = true;
			else if (!val && _uiRoot.MainBackground.enabled)
				_uiRoot.MainBackground.enabled = false;
		}

		void TryShowBadge(UI.BadgeTargetType bType)
		{
			// Badge refreshes and the viewed and replaced marks below are forwarded to the UI root
			// unchanged.
			_uiRoot.ReloadBadge(bType);
		}

		void SetItemInstanceAsViewed(string id)
		{
			_uiRoot.SetItemInstanceAsViewed(id);
		}

		void SetItemInstanceAsReplaced(string id)
		{
			_uiRoot.SetItemInstanceAsReplaced(id);
		}
	}
}
