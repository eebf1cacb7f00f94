/*
 * Turns game and UI events into sound. OnEnable resolves the config and user data, keeps the
 * current sound set from the config view data, and maps the sound and music settings onto mixer
 * volumes. It then subscribes every command of the CAudio contract to a play call on one of the
 * audio sources, and registers the contract. It also stops and restarts music around rewarded ads.
 * All subscriptions share one CompositeDisposable, which OnDisable clears.
 */
using Common;
using UniRx;
using UnityEngine;
using UnityEngine.Audio;
using AppodealAds.Unity.Api;

namespace SyvaNix.WelraTro.Managers
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Each sound group has its own source. Only _musicSource is driven by setting a clip and
        /// calling Play, so it plays one track at a time; the others use PlayOneShot.
        /// </summary>
        [SerializeField] private AudioSource _musicSource;
        [SerializeField] private AudioSource _uiSource;
        [SerializeField] private AudioSource _eatingSource;
        [SerializeField] private AudioSource _explosionSource;
        [SerializeField] private AudioSource _tickSource;
        [SerializeField] private AudioSource _effectSource;
        [SerializeField] private AudioSource _apocalypseSource;
        [SerializeField] private AudioSource _apocalypseTickSource;

        /// <summary>
        /// The mixer must expose the float parameters EffectsVol and MusicVol, which the settings
        /// subscriptions set by name.
        /// </summary>
        [SerializeField] private AudioMixer _mixer;

        private CAdsManager _adsManager;
        private CAudio _contract;
        private CConfig _config;
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Replaced by each ViewRx value, and read when an event fires rather than when it is
        /// bound, so a new sound set takes effect without rebinding.
        /// </summary>
        private SoundData _sounds;

        /// <summary>
        /// Being async void, this returns at the first await, and the rest runs as each dependency
        /// resolves.
        /// </summary>
        private async void OnEnable()
        {
            _contract = this.Get<CAudio>();
            _config = await App.Common.ResolveAsync<CConfig>();
            _config.ViewRx
                .Subscribe(viewData => _sounds = viewData.Sounds)
                .AddTo(_lifetimeDisposables);

            var userDataManager = await App.Common.ResolveAsync<CUserDataManager>();
            // Any positive setting gives 0 dB (full level) and zero or below gives -80 dB, which
            // effectively mutes the group; a setting of 1 plays effects, 0 silences them.
            userDataManager.SoundSetting.Subscribe(val => _mixer.SetFloat("EffectsVol", val > 0 ? 0 : -80))
                .AddTo(_lifetimeDisposables);
            userDataManager.MusicSetting.Subscribe(val => _mixer.SetFloat("MusicVol", val > 0 ? 0 : -80))
                .AddTo(_lifetimeDisposables);

            InitBindings();

            // Registration follows InitBindings, so code that resolves CAudio from App.Common
            // finds its commands already bound.
            App.Common.Register(_contract);

            _adsManager = await App.Common.ResolveAsync<CAdsManager>();
            // Music stops when a rewarded ad is attempted while one is loaded (else none shows and
            // none closes) and restarts from the start of the current clip when the video closes.
            _adsManager.TryShowRewarded.Where(_ => Appodeal.isLoaded(Appodeal.REWARDED_VIDEO)).Subscribe(_ => _musicSource.Stop()).AddTo(_lifetimeDisposables);
            _adsManager.OnRewardedVideoClosed.Subscribe(_ => _musicSource.Play()).AddTo(_lifetimeDisposables);
        }

        private void InitBindings()
        {
            _contract.PlayMenuTheme.Subscribe(_ =>
            {
                // Setting a new clip and calling Play replaces whatever track was playing and
                // starts it from the beginning.
                _musicSource.clip = _sounds.MenuTheme;
                _musicSource.Play();
            }).AddTo(_lifetimeDisposables);

            _contract.PlayGameTheme.Subscribe(_ =>
            {
                _musicSource.clip = _sounds.GameTheme;
                _musicSource.Play();
            }).AddTo(_lifetimeDisposables);

            _contract.StopMusic.Subscribe(_ => _musicSource.Stop()).AddTo(_lifetimeDisposables);

            // PlayOneShot layers each clip over any still playing on the source, so quick repeated
            // clicks don't cut each other off.
            _contract.OnRegularButtonPressed.Subscribe(_ => _uiSource.PlayOneShot(_sounds.RegularButton))
                .AddTo(_lifetimeDisposables);

            _contract.OnWindowClose.Subscribe(_ => _uiSource.PlayOneShot(_sounds.WindowClose))
                .AddTo(_lifetimeDisposables);

            _contract.OnGetGoodie.Subscribe(_ => _uiSource.PlayOneShot(_sounds.GetGoodie)).AddTo(_lifetimeDisposables);

            _contract.OnBuy.Subscribe(_ => _uiSource.PlayOneShot(_sounds.Buy)).AddTo(_lifetimeDisposables);

            _contract.OnNotEnough.Subscribe(_ => _uiSource.PlayOneShot(_sounds.NotEnough)).AddTo(_lifetimeDisposables);

            _contract.OnWindowSelfOpen.Subscribe(_ => _uiSource.PlayOneShot(_sounds.WindowSelfOpen))
                .AddTo(_lifetimeDisposables);

            _contract.OnTabChange.Subscribe(_ => _uiSource.PlayOneShot(_sounds.TabChange)).AddTo(_lifetimeDisposables);

            _contract.OnTimerTick.Subscribe(_ => _tickSource.PlayOneShot(_sounds.TimerTick)).AddTo(_lifetimeDisposables);

            // RandomElement is called on each event, so successive bites can sound different.
            _contract.OnEatFood.Subscribe(_ => _eatingSource.PlayOneShot(_sounds.EatFood.RandomElement()))
                .AddTo(_lifetimeDisposables);

            _contract.OnEatPlayer.Subscribe(_ => _eatingSource.PlayOneShot(_sounds.EatPlayer))
                .AddTo(_lifetimeDisposables);

            _contract.OnEatBooster.Subscribe(_ => _effectSource.PlayOneShot(_sounds.EatBooster))
                .AddTo(_lifetimeDisposables);

            _contract.OnEatPoison.Subscribe(_ => _effectSource.PlayOneShot(_sounds.EatPoison))
                .AddTo(_lifetimeDisposables);

            _contract.OnExplode.Subscribe(_ => _explosionSource.PlayOneShot(_sounds.Explosion))
                .AddTo(_lifetimeDisposables);

            _contract.OnFire.Subscribe(_ => _effectSource.PlayOneShot(_sounds.OnFire)).AddTo(_lifetimeDisposables);

            _contract.OnFrize.Subscribe(_ => _effectSource.PlayOneShot(_sounds.OnFrize)).AddTo(_lifetimeDisposables);

            _contract.OnApocalypseStarted.Subscribe(_ => _apocalypseSource.PlayOneShot(_sounds.ApocalypseStarted))
                .AddTo(_lifetimeDisposables);

            _contract.OnApocalypseTick.Subscribe(_ => _apocalypseTickSource.PlayOneShot(_sounds.ApocalypseTick))
                .AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            // Clear disposes every subscription but leaves the composite usable, so a later
            // OnEnable can add fresh ones.
            _lifetimeDisposables.Clear();
        }
    }
}
