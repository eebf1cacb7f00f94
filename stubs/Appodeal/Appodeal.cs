// Stand-in for the Appodeal ad SDK (AppodealAds.Unity.Api/.Common): ads load at once while Engine.Online and show
// at once, calling the listeners back on later frames; the shows and hides are recorded.
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1, BANNER = 2, BANNER_BOTTOM = 4, BANNER_VIEW = 8, REWARDED_VIDEO = 16;
        const int AnyBanner = BANNER | BANNER_BOTTOM | BANNER_VIEW;

        /// <summary>
        /// Only Verbose is declared here; the real Appodeal LogLevel also has None and Debug.
        /// </summary>
        public enum LogLevel { Verbose }

        static int _initialized;
        static IInterstitialAdListener _interstitial;
        static IBannerAdListener _banner;
        static IRewardedVideoAdListener _rewarded;

        /// <summary>Every successful show, in order: ad type and placement (null without one).</summary>
        public static readonly List<(int adType, string placement)> Shown = new List<(int, string)>();
        public static bool BannerVisible { get; private set; }

        static Appodeal()
        {
            Engine.Resetting += () =>
            {
                _initialized = 0; _interstitial = null; _banner = null; _rewarded = null;
                Shown.Clear(); BannerVisible = false;
            };
        }

        /// <summary>
        /// appKey is ignored here; the real SDK uses it to identify the app to its servers.
        /// </summary>
        public static void initialize(string appKey, int adTypes)
        {
            _initialized |= adTypes;
            LaterFrame.Run(() => Loaded(adTypes));
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) => _interstitial = listener;
        public static void setBannerCallbacks(IBannerAdListener listener) => _banner = listener;
        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) => _rewarded = listener;

        /// <summary>
        /// These settings do nothing here, whereas in the real SDK each one changes logging,
        /// caching, permission checks or banner layout.
        /// </summary>
        public static void setLogLevel(LogLevel logging) { }
        public static void setAutoCache(int adTypes, bool autoCache) { }
        public static void disableLocationPermissionCheck() { }
        public static void disableWriteExternalStoragePermissionCheck() { }
        public static void setSmartBanners(bool value) { }
        public static void setBannerAnimation(bool value) { }
        public static void setTabletBanners(bool value) { }
        public static void setBannerBackground(bool value) { }

        static bool Initialized(int adTypes) => (adTypes & AnyBanner) != 0 ? (_initialized & AnyBanner) != 0 : (_initialized & adTypes) == adTypes;

        public static bool isLoaded(int adTypes) => Engine.Online && Initialized(adTypes);

        public static bool show(int adTypes) => show(adTypes, null);

        public static bool show(int adTypes, string placement)
        {
            if (!isLoaded(adTypes)) return false;
            Shown.Add((adTypes, placement));
            Debug.Log($"[Appodeal stand-in] show {adTypes} {placement}");
            if ((adTypes & AnyBanner) != 0)
            {
                BannerVisible = true;
                LaterFrame.Run(() => _banner?.onBannerShown());
            }
            else if (adTypes == INTERSTITIAL)
            {
                LaterFrame.Run(() => _interstitial?.onInterstitialShown());
                LaterFrame.Run(() => { _interstitial?.onInterstitialClosed(); Loaded(INTERSTITIAL); }, 2);
            }
            else if (adTypes == REWARDED_VIDEO)
            {
                LaterFrame.Run(() => _rewarded?.onRewardedVideoShown());
                LaterFrame.Run(() =>
                {
                    // The reward is always 1 named "reward", whereas the real SDK reports the
                    // amount and currency configured for the app.
                    _rewarded?.onRewardedVideoFinished(1, "reward");
                    _rewarded?.onRewardedVideoClosed(true);
                    Loaded(REWARDED_VIDEO);
                }, 2);
            }
            return true;
        }

        public static void hide(int adTypes)
        {
            if ((adTypes & AnyBanner) != 0) BannerVisible = false;
        }

        /// <summary>Reports the types as loaded (online) or failed to load (offline) to their listeners.</summary>
        static void Loaded(int adTypes)
        {
            var ok = Engine.Online;
            if ((adTypes & INTERSTITIAL) != 0) { if (ok) _interstitial?.onInterstitialLoaded(false); else _interstitial?.onInterstitialFailedToLoad(); }
            if ((adTypes & AnyBanner) != 0) { if (ok) _banner?.onBannerLoaded(false); else _banner?.onBannerFailedToLoad(); }
            if ((adTypes & REWARDED_VIDEO) != 0) { if (ok) _rewarded?.onRewardedVideoLoaded(false); else _rewarded?.onRewardedVideoFailedToLoad(); }
        }
    }
}

namespace AppodealAds.Unity.Common
{
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClicked();
        void onInterstitialClosed();
        void onInterstitialExpired();
    }

    public interface IBannerAdListener
    {
        void onBannerLoaded(bool isPrecache);
        void onBannerFailedToLoad();
        void onBannerShown();
        void onBannerClicked();
        void onBannerExpired();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
        void onRewardedVideoExpired();
    }
}
