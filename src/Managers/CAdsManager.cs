/*
 * Declares the reactive contract through which other code requests interstitial, rewarded, daily
 * rewarded and banner ads, and learns about rewarded ads. The [Input] commands carry requests in,
 * and the [Output] properties and commands report availability and the closing and finishing of
 * rewarded videos. The class holds no logic of its own.
 */
using Common;
using UniRx;

namespace SyvaNix.WelraTro.Managers
{
    public class CAdsManager : Contract<CAdsManager>
    {
        [Input]   public readonly ReactiveCommand                 TryShowInterstitial     = new ReactiveCommand();

        [Input ]  public readonly ReactiveCommand                 TryShowRewarded         = new ReactiveCommand();
        [Input]   public readonly ReactiveCommand<int>            TryShowDailyRewarded    = new ReactiveCommand<int>();

        [Output]  public readonly BoolReactiveProperty            IsRewardedAvailable     = new BoolReactiveProperty();
        [Output]  public readonly ReactiveCommand                 OnRewardedVideoClosed   = new ReactiveCommand();
        [Output]  public readonly ReactiveCommand                 OnRewardedVideoFinished = new ReactiveCommand();
        /// <summary>
        /// Unlike the other members, this field is neither readonly nor initialized, so it holds
        /// null until something assigns it.
        /// </summary>
        [Output]  public          ReadOnlyReactiveProperty<bool>  RewardedVideoFinished;

        [Input]   public readonly ReactiveCommand                 ShowBanner              = new ReactiveCommand();
        [Input]   public readonly ReactiveCommand                 HideBanner              = new ReactiveCommand();
    }
}
