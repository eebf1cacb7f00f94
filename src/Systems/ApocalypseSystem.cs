/*
 * Drops pooled debris around the local player once the match's remaining ticks fall below a
 * configured threshold. OnEnable resolves the managers, waits for the self player, arms a one-shot
 * trigger on RemainingTicks, fills the piece pool and then looks up the game UI. When the trigger
 * fires, StartApocalypse shows the banner, shakes the camera, starts the CrashCeiling spawn loop,
 * attracts bots and starts periodic shakes and pool checks. Each piece moves from the free list to
 * the above-floor list when spawned, to the below-floor list once its collider is off, and back to
 * free after dropping under the floor.
 */
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Systems
{
    public class ApocalypseSystem : MonoBehaviour
    {
        /// <summary>
        /// Holds every subscription this component makes; OnDisable clears it, which disposes them
        /// while keeping the composite usable if the component is enabled again.
        /// </summary>
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private CConfig _config;
        private ApocalypseSettings _settings;

        private CMatchManager _match;
        private CPlayerManager _playerManager;
        private CMapManager _mapManager;
        private GameCamera _camera;
        private PlayerInfoComponent _player;

        /// <summary>
        /// Sets only the starting pool size, because SpawnPiece instantiates extra pieces when the
        /// free list is empty.
        /// </summary>
        [SerializeField] private int _piecesPreCache;

        private System.Collections.Generic.List<AppocalypseFallingPiece> _freePieces;
        private System.Collections.Generic.List<AppocalypseFallingPiece> _aboveFloorPieces;
        private System.Collections.Generic.List<AppocalypseFallingPiece> _belowFloorPieces;
        /// <summary>
        /// Scratch list shared by both floor checks, so pieces are collected first and moved
        /// afterwards instead of changing a list while ForEach walks it; each check clears it
        /// before returning.
        /// </summary>
        private System.Collections.Generic.List<AppocalypseFallingPiece> _removeTemp;

        private Transform _piecesAnchor;

        private UIGameMain _ui;

        private async void OnEnable()
        {
            _config = App.Common.Resolve<CConfig>();
            _match = await App.IngameVisibleOnly.ResolveAsync<CMatchManager>();
            _playerManager = App.Common.Resolve<CPlayerManager>();

            // Everything below needs the self player, so the method waits for the first non-null
            // SelfPlayer value before reading it.
            await _playerManager.SelfPlayer
                .Where(val => val != null)
                .First();

            _player = _playerManager.SelfPlayer.Value;

            var mapManager = App.Common.Resolve<CMapManager>();
            _settings = mapManager.Data.Value.SetupData.ApocalypseSettings;

            App.Common.Resolve<CCameraManager>().GameCamera.Subscribe(val => _camera = val)
                .AddTo(_lifetimeDisposables);

            // First ends this subscription after the first tick below the configured Time, so
            // StartApocalypse runs at most once per enable.
            _match.RemainingTicks.Where(tick => tick < _settings.Time).First()
                .Subscribe(_ => StartApocalypse())
                .AddTo(_lifetimeDisposables);

            var anchorGo = new GameObject();
            anchorGo.name = "Apocalypse";
            _piecesAnchor = anchorGo.transform;
            _aboveFloorPieces = new System.Collections.Generic.List<AppocalypseFallingPiece>();
            _belowFloorPieces = new System.Collections.Generic.List<AppocalypseFallingPiece>();
            _freePieces = new System.Collections.Generic.List<AppocalypseFallingPiece>();
            _removeTemp = new System.Collections.Generic.List<AppocalypseFallingPiece>();
            _mapManager = App.Common.Resolve<CMapManager>();

            _piecesPreCache.Every((_) => InstNewPiece());

            // _ui stays null until two frames after the rest of setup, and ShowWriting reads it
            // when the apocalypse starts.
            await Observable.IntervalFrame(2).First();
            _ui = FindObjectOfType<UIGameMain>();
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
            // StopCoroutine by name only stops coroutines that were started by name, which is why
            // StartApocalypse starts CrashCeiling with nameof.
            StopCoroutine(nameof(CrashCeiling));

            _freePieces.Clear();
            _aboveFloorPieces.Clear();
            _belowFloorPieces.Clear();
        }

        private void InstNewPiece()
        {
            // Spawned far above the map, inactive and under the shared anchor; SpawnPiece moves it
            // into place when it is taken from the pool.
            var pieceGo = Instantiate(_mapManager.Data.Value.SetupData.ViewData.ApocalypseFallObjects.RandomElement(), new Vector3(0, 1000, 0), Quaternion.identity, _piecesAnchor);
            pieceGo.SetActive(false);
            var fallingPiece = pieceGo.AddComponent<AppocalypseFallingPiece>();

            _freePieces.Add(fallingPiece);
        }

        private void StartApocalypse()
        {
            ShowWriting();
            SendCameraShake();
            StartCoroutine(nameof(CrashCeiling));
            ActivateBots();

            App.Common.Resolve<CAudio>().OnApocalypseStarted.Execute();

            // The interval runs for the whole lifetime, but it only acts while the match state is
            // at least Game.
            Observable.Interval(System.TimeSpan.FromSeconds(_settings.ShakeInterval))
                .Where(_ => _match.State.Value >= MatchState.Game)
                .Subscribe(_ =>
                {
                    SendCameraShake();
                    _settings.ShakeAdditionalSpawnCount.Every((__) => SpawnPiece(_settings.AdditionalSpawnRadius));
                    App.Common.Resolve<CAudio>().OnApocalypseTick.Execute();
                })
                .AddTo(_lifetimeDisposables);

            // Both 4-frame polls share _removeTemp, which works because they run one after the
            // other and each empties it before returning.
            Observable.IntervalFrame(4).Subscribe(_ => CheckAboveFloorPieces())
                .AddTo(_lifetimeDisposables);
            Observable.IntervalFrame(4).Subscribe(_ => CheckBelowFloorPieces())
                .AddTo(_lifetimeDisposables);
        }

        private void SendCameraShake()
        {
            _camera.DoShake(_settings.ShakeDuration, _settings.ShakeForce.ToVector3(), _settings.ShakeVibrato);
        }

        private void ShowWriting()
        {
            _ui.ShowApocalypse();
        }

        private System.Collections.IEnumerator CrashCeiling()
        {
            // The coroutine ends on its own once the match state falls below Game.
            while (_match.State.Value >= MatchState.Game)
            {
                SpawnPiece(_settings.FallRadius);
                // A new wait is drawn on every pass from the FallInterval x..y range, so spawns
                // come at irregular times.
                yield return new WaitForSeconds(Random.Range(_settings.FallInterval.x, _settings.FallInterval.y));
            }
        }

        private void SpawnPiece(float radius)
        {
            // The offset lies inside a circle that grows with the player's size; for SizeCoeff 2,
            // PlayerUnitsRadius 1.5 and radius 4, the circle's radius is 2*1.5+4 = 7 units.
            var offsetRandom = Random.insideUnitCircle * (_player.SizeCoeff.Value * _config.Core.PlayerUnitsRadius + radius);
            // Height is the player's y plus the camera's y plus 5, and velocity / 1.25 leads a
            // moving player, e.g. a velocity of (8,0,0) shifts the piece 6.4 units on x.
            var spawnPosition = _player.transform.position 
                                + new Vector3(offsetRandom.x, _camera.transform.position.y + 5, offsetRandom.y)
                                + _player.Rigidbody.Value.velocity / 1.25f;

            // Because the pool grows on demand, a spawn never fails for lack of a free piece.
            if (_freePieces.Count < 1)
            {
                InstNewPiece();
            }

            var fallingPiece = _freePieces[0];
            _freePieces.RemoveAt(0);
            _aboveFloorPieces.Add(fallingPiece);

            fallingPiece.gameObject.SetActive(true);
            fallingPiece.transform.position = spawnPosition;
            fallingPiece.transform.rotation = Quaternion.Euler(Random.insideUnitSphere * 180);
            fallingPiece.Collider.enabled = true;

            // CheckAboveFloorPieces compares against this stamp to decide when the piece's
            // lifetime is over.
            fallingPiece.ActivationTimestamp = Time.timeSinceLevelLoad;
            // VelocityChange ignores mass, so the added downward speed is between 10 and 50 units
            // per second.
            fallingPiece.Rigidbody.AddForce(Vector3.down * 10f * Random.Range(1f, 5f), ForceMode.VelocityChange);
        }

        private void CheckAboveFloorPieces()
        {
            _aboveFloorPieces.ForEach(p =>
            {
                // Past FallenPiecesLifetime the collider is switched off below, so the piece falls
                // through the floor.
                if (Time.timeSinceLevelLoad - p.ActivationTimestamp > _settings.FallenPiecesLifetime)
                {
                    _removeTemp.Add(p);
                }
            });

            _removeTemp.ForEach(p =>
            {
                _aboveFloorPieces.Remove(p);
                _belowFloorPieces.Add(p);
                p.Collider.enabled = false;
            });

            _removeTemp.Clear();
        }

        private void CheckBelowFloorPieces()
        {
            _belowFloorPieces.ForEach(p =>
            {
                // Below y = -30 the piece counts as gone and goes back to the free list, inactive.
                if (p.transform.position.y < -30)
                {
                    _removeTemp.Add(p);
                }
            });

            _removeTemp.ForEach(p =>
            {
                _belowFloorPieces.Remove(p);
                _freePieces.Add(p);
                p.gameObject.SetActive(false);
            });

            _removeTemp.Clear();
        }

        private void ActivateBots()
        {
            var botIndices = new System.Collections.Generic.List<int>();

            _playerManager.AllBots.Count.Every(i =>
            {
                botIndices.Add(i);
            });

            // Picks min(AttractedBotsCount, bot count) indices, removing each one once drawn so no
            // bot is picked twice; with 5 bots and a setting of 3, three different bots are
            // attracted.
            Mathf.Min(_config.Core.Bots.AttractedBotsCount, _playerManager.AllBots.Count).Every((_) =>
            {
                int targetBotIndex = botIndices.RandomElement();
                botIndices.Remove(targetBotIndex);
                
                _playerManager.AllBots[targetBotIndex].SetAttractedByPlayer(true);
            });
        }
    }
}
