/*
 * Connects the Appodeal SDK to the game. On enable it resolves user data, registers its
 * CAdsManager contract with App.Common, initializes the SDK and subscribes contract commands to
 * show rewarded, interstitial and banner ads. SDK listener methods enqueue callback kinds, and a
 * per-frame subscription dequeues at most one of them to update the rewarded flags or execute
 * contract commands. Rewarded availability combines the loaded flag, which callbacks and a
 * two-second poll refresh, with network status. All subscriptions share one CompositeDisposable,
 * which OnDisable clears along with the queue.
 */
using System;
using System.Collections.Concurrent;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    /// <summary>
    /// Bridges the ad network to the game through the CAdsManager contract it owns; SDK
    /// callbacks are queued and handled one per frame in Update.
    /// </summary>
    public class AdsManager : MonoBehaviour, IInterstitialAdListener, IBannerAdListener, IRewardedVideoAdListener
    {
	    private string _appKey = "YOUR_APPODEAL_APP_KEY";

	    /// <summary>
	    /// Fetched in OnEnable via this.Get and registered with App.Common before the _disableLogic
	    /// check, so it is registered even when ad logic is off.
	    /// </summary>
	    private CAdsManager _contract;
	    private CUserDataManager _userData;

		private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
		
		/// <summary>
		/// Set to false when a rewarded show starts or is reported shown, and to true only on the
		/// finished callback; the contract sees it read-only as RewardedVideoFinished.
		/// </summary>
		private readonly BoolReactiveProperty _isRewardedVideoFinished = new BoolReactiveProperty();
		/// <summary>
		/// Written by load callbacks, by the two-second poll and by show starts; it is combined
		/// with network status to drive IsRewardedAvailable.
		/// </summary>
		private readonly BoolReactiveProperty _isRewardedLoaded = new BoolReactiveProperty();

		/// <summary>
		/// When set in the Inspector, OnEnable stops after registering the contract, so there is no
		/// SDK init, no subscriptions and no polling.
		/// </summary>
		[SerializeField] private bool _disableLogic;

		private enum CallbackTypes
		{
			RewardedLoaded,
			RewardedFailedToLoad,
			RewardedShown,
			RewardedClosed,
			RewardedFinished,

			BannerLoaded,
			BannerFailedToLoad,
			BannerShown,
			BannerClicked,

			InterstitialLoaded,
			InterstitialFailedToLoad,
			InterstitialShown,
			InterstitialClicked,
			InterstitialClosed
		}

		/// <summary>
		/// SDK listener methods only enqueue here, on the SDK's own thread; MainCallbackHandler dequeues
		/// in the player loop, so contract state changes happen on Unity's thread.
		/// </summary>
		private readonly ConcurrentQueue<CallbackTypes> _callbacks = new ConcurrentQueue<CallbackTypes>();

		/// <summary>
		/// Because this is async void, the body resumes after each await; until user data resolves,
		/// the contract is neither fetched nor registered, and the network subscription is attached
		/// only after the second await.
		/// </summary>
		private async void OnEnable()
		{
			_userData = await App.Common.ResolveAsync<CUserDataManager>();
			_contract = this.Get<CAdsManager>();
			App.Common.Register(_contract);

			if (_disableLogic)
			{
				return;
			}
			
			// Init runs before any subscription, so the SDK is initialized before a command can
			// call show or hide.
			Init();
			
			_contract.TryShowRewarded.Subscribe(_ =>
			{
				TryShowRewarded();
			}).AddTo(_lifetimeDisposables);

			// The daily rewarded command takes the same path as the regular one; callers tell them
			// apart only by which command they executed.
			_contract.TryShowDailyRewarded.Subscribe(_ =>
			{
				TryShowRewarded();
			}).AddTo(_lifetimeDisposables);
            
			_contract.TryShowInterstitial.Subscribe(_ =>
			{
				TryShowInterstitial();
			}).AddTo(_lifetimeDisposables);

			// The banner is shown while both values are true and hidden otherwise; for example,
			// ShowAds true with ComicsViewed false calls DisableBanner.
			_userData.ShowAds.CombineLatest(_userData.ComicsViewed, (showAds, comicsViewed) => showAds && comicsViewed).Subscribe(val =>
			{
				if (val)
				{
					EnableBanner();
				}
				else
				{
					DisableBanner();
				}
			}).AddTo(_lifetimeDisposables);

			_contract.ShowBanner.Subscribe(_ =>
			{
				EnableBanner();
			}).AddTo(_lifetimeDisposables);

			_contract.HideBanner.Subscribe(_ =>
			{
				DisableBanner();
			}).AddTo(_lifetimeDisposables);

			_contract.RewardedVideoFinished = _isRewardedVideoFinished.ToReadOnlyReactiveProperty();

			// This runs once per frame and MainCallbackHandler dequeues at most one item, so three
			// queued callbacks take three frames to apply.
			Observable.EveryUpdate().Subscribe(_ =>
			{
				MainCallbackHandler();
			}).AddTo(_lifetimeDisposables);


			//to make work rewarded video
			Observable.Interval(TimeSpan.FromSeconds(2)).Subscribe(_ =>
			{
				// Polls the SDK every two seconds so _isRewardedLoaded follows the real cache
				// state even without a load callback.
				CrutchCheckRewardedLoaded();
			}).AddTo(_lifetimeDisposables);

			var network = await App.Common.ResolveAsync<CNetworkManager>();
			// Rewarded is available only when it is loaded and the status is Connected; loaded
			// true with any other status gives false.
			network.InternetStatus.CombineLatest(_isRewardedLoaded, 
					(state, isLoaded) => isLoaded && state == NetworkManager.InternetStatus.Connected)
				.Subscribe(val =>
				{
					_contract.IsRewardedAvailable.Value = val;
				}).AddTo(_lifetimeDisposables);
		}

		private void OnDisable()
		{
			// Dropping queued kinds keeps events from before the disable from being applied after
			// a later enable; clearing the composite disposes every subscription, so OnEnable
			// attaches fresh ones.
			_callbacks.Clear();
			_lifetimeDisposables.Clear();
		}

		private void Init()
		{
			// Auto-caching of banners and interstitials follows ShowAds as it reads at this
			// moment; later changes to ShowAds do not alter it.
			Appodeal.setAutoCache(Appodeal.BANNER, _userData.ShowAds.Value);
			Appodeal.setAutoCache(Appodeal.INTERSTITIAL, _userData.ShowAds.Value);
			Appodeal.disableLocationPermissionCheck();
			Appodeal.disableWriteExternalStoragePermissionCheck();
			Appodeal.setSmartBanners(true);
			Appodeal.setBannerAnimation(false);
			Appodeal.setTabletBanners(false);
			Appodeal.setBannerBackground(false);
			Appodeal.initialize(_appKey, Appodeal.INTERSTITIAL | Appodeal.BANNER | Appodeal.REWARDED_VIDEO);
			Appodeal.setLogLevel(Appodeal.LogLevel.Verbose);
			// Listeners are set after initialize, and SDK events reach this object only through
			// them.
			Appodeal.setBannerCallbacks(this);
			Appodeal.setInterstitialCallbacks(this);
			Appodeal.setRewardedVideoCallbacks(this);
		}

		private void TryShowInterstitial()
		{
			// Interstitials are gated by ShowAds, but rewarded shows are not.
			if (!_userData.ShowAds.Value)
			{
				return;
			}

			if (Appodeal.isLoaded(Appodeal.INTERSTITIAL))
			{
				Appodeal.show(Appodeal.INTERSTITIAL);
			}
		}

		private void TryShowRewarded()
		{
			// If nothing is cached, the request is dropped without notice; callers can check
			// IsRewardedAvailable first.
			if (Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
			{
				// Both flags are reset before the show, so IsRewardedAvailable turns false at once
				// and RewardedVideoFinished stays false until the finished callback.
				_isRewardedVideoFinished.Value = false;
				_isRewardedLoaded.Value = false;
				Appodeal.show(Appodeal.REWARDED_VIDEO);
			}
		}

		private void EnableBanner()
		{
			if (!_userData.ShowAds.Value)
			{
				return;
			}
			Appodeal.show(Appodeal.BANNER_BOTTOM, "banner_button_click");
		}

		private void DisableBanner()
		{
			// Hides the banner with no check, unlike EnableBanner, which checks ShowAds.
			Appodeal.hide(Appodeal.BANNER);
		}

		private void CrutchCheckRewardedLoaded()
		{
			_isRewardedLoaded.Value = Appodeal.isLoaded(Appodeal.REWARDED_VIDEO);
		}

		private void MainCallbackHandler()
		{
			if (!_callbacks.TryDequeue(out var callback))
			{
				return;
			}
            
			// Only the five rewarded kinds have a case; banner and interstitial kinds leave the
			// queue with no action.
			switch (callback)
			{
				case CallbackTypes.RewardedLoaded:
					OnRewardedVideoLoaded();
					break;

				case CallbackTypes.RewardedFailedToLoad:
					OnRewardedVideoFailedToLoad();
					break;

				case CallbackTypes.RewardedShown:
					OnRewardedVideoShown();
					break;

				case CallbackTypes.RewardedClosed:
					OnRewardedVideoClosed();
					break;

				case CallbackTypes.RewardedFinished:
					OnRewardedVideoFinished();
					break;
			}
		}

		private void OnRewardedVideoLoaded()
		{
			_isRewardedLoaded.Value = true;
		}

		private void OnRewardedVideoFailedToLoad()
		{
			_isRewardedLoaded.Value = false;
		}

		private void OnRewardedVideoShown()
		{
			_isRewardedVideoFinished.Value = false;
			_isRewardedLoaded.Value = false;
		}

		private void OnRewardedVideoClosed()
		{
			_contract.OnRewardedVideoClosed.Execute();
		}

		private void OnRewardedVideoFinished()
		{
			// The flag is set before the command runs, so subscribers of OnRewardedVideoFinished
			// already read RewardedVideoFinished as true.
			_isRewardedVideoFinished.Value = true;
			_contract.OnRewardedVideoFinished.Execute();
		}


		#region Rewarded Callbacks

		public void onRewardedVideoLoaded(bool preCache)
		{
			// The preCache argument is not queued; only the kind is.
			_callbacks.Enqueue(CallbackTypes.RewardedLoaded);
		}
		
		public void onRewardedVideoFailedToLoad()
		{
			_callbacks.Enqueue(CallbackTypes.RewardedFailedToLoad);
		}
		
		public void onRewardedVideoShown()
		{
			_callbacks.Enqueue(CallbackTypes.RewardedShown);
		}
		
		public void onRewardedVideoFinished(double amount, string name)
		{
			_callbacks.Enqueue(CallbackTypes.RewardedFinished);
		}
		
		/// <summary>
		/// The finished argument is dropped; completion arrives separately through
		/// onRewardedVideoFinished.
		/// </summary>
		public void onRewardedVideoClosed(bool finished)
		{
			_callbacks.Enqueue(CallbackTypes.RewardedClosed);
		}
		
		/// <summary>
		/// Expiry is not queued, so _isRewardedLoaded keeps its value until the next poll or load
		/// callback.
		/// </summary>
		public void onRewardedVideoExpired()
		{
			
		}

		#endregion
		

		#region Banner Callbacks

		public void onBannerLoaded(bool isPrecache)
		{
			_callbacks.Enqueue(CallbackTypes.BannerLoaded);
		}
		
		public void onBannerFailedToLoad()
		{
			_callbacks.Enqueue(CallbackTypes.BannerFailedToLoad);
		}

		public void onBannerShown()
		{
			_callbacks.Enqueue(CallbackTypes.BannerShown);
		}
		
		public void onBannerClicked()
		{
			_callbacks.Enqueue(CallbackTypes.BannerClicked);
		}
		
		public void onBannerExpired()
		{
			
		}
		
		#endregion


		#region Interstitial Callbacks

		public void onInterstitialLoaded(bool isPrecache)
		{
			_callbacks.Enqueue(CallbackTypes.InterstitialLoaded);
		}
		
		public void onInterstitialFailedToLoad()
		{
			_callbacks.Enqueue(CallbackTypes.InterstitialFailedToLoad);
		}

		public void onInterstitialShown()
		{
			_callbacks.Enqueue(CallbackTypes.InterstitialShown);
		}
		
		public void onInterstitialClicked()
		{
			_callbacks.Enqueue(CallbackTypes.InterstitialClicked);
		}
		
		public void onInterstitialExpired()
		{
			
		}
		
		public void onInterstitialClosed()
		{
			_callbacks.Enqueue(CallbackTypes.InterstitialClosed);
		}

		#endregion
    }
}
