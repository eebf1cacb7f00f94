/*
 * Sets up player and bot objects for a match and keeps the CPlayerManager contract's player data.
 * OnEnable resolves the config, object and map contracts, then wires the contract's commands.
 * These initialise the local player, create bots of one type or from a difficulty scheme, store
 * the last match result, and on match end stop every bot and refill the pools. Bots are made by
 * the object manager, placed by the map manager and then set up by InitPlayer, which resets shared
 * PlayerInfoComponent state and branches between self and bot.
 */
using UnityEngine;
using UniRx;
using System.Collections.Generic;
using Common;
using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro.Managers
{
	public class PlayerManager : MonoBehaviour
	{
        private CPlayerManager _contract;

        private CObjectManager _objectManager;
        private CMapManager _mapManager;
        private CConfig _config;

        /// <summary>
        /// Working copies of config lists; items are removed as they are drawn, so the config lists
        /// stay whole.
        /// </summary>
        private List<Color> _availablesColors;
        private List<string> _availableBotFirstNames;
        private List<string> _availableBotSecondNames;

        private CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private readonly ReactiveProperty<PlayerMatchResult> _lastMatchResults = new ReactiveProperty<PlayerMatchResult>();

        private async void OnEnable()
        {
            _contract = this.Get<CPlayerManager>();
            // Every subscription below waits for these three resolves, so contract commands
            // executed before they finish are not received.
            _config = await App.Common.ResolveAsync<CConfig>();

            _objectManager = await App.Common.ResolveAsync<CObjectManager>();
            _mapManager = await App.Common.ResolveAsync<CMapManager>();

            _contract.InitPlayer.Subscribe(InitPlayerWithoutBot).AddTo(_lifetimeDisposables);
            _contract.CreateBotPlayersByType.Subscribe(CreateBots).AddTo(_lifetimeDisposables);
            _contract.CreateBotsByDifficulties.Subscribe(CreateBotsByDifficulties).AddTo(_lifetimeDisposables);
            // The pools are refilled for each match: a session's matches together would use up
            // the names.
            _contract.OnMatchEnded.Subscribe(x => { StopAllBots(); FillPools(); }).AddTo(_lifetimeDisposables);
            FillPools();

            _contract.LastMatchResults = new ReadOnlyReactiveProperty<PlayerMatchResult>(_lastMatchResults);
            _contract.SetLastMatchResult.Subscribe(res =>
            {
                _lastMatchResults.Value = res;
            }).AddTo(_lifetimeDisposables);

            // Registering last means the contract resolves only once every command is wired; the
            // registration's disposable shares the container that OnDisable clears.
            App.Common.Register(_contract).AddTo(_lifetimeDisposables);
        }

        private void FillPools()
        {
            // Fresh lists replace the old ones, so pools drained in the last match start full
            // again.
            _availablesColors = new List<Color>(_config.View.OutlineColors);
            _availableBotFirstNames = new List<string>(_config.View.BotNames.First);
            _availableBotSecondNames = new List<string>(_config.View.BotNames.Second);
        }

        private void OnDisable()
        {
            _availablesColors.Clear();
            _availableBotFirstNames.Clear();
            _availableBotSecondNames.Clear();

            _lifetimeDisposables.Clear();
        }

        /// <summary>
        /// A method group with an optional parameter doesn't convert to Action&lt;GameObject&gt;,
        /// so this wrapper lets InitPlayer be passed to Subscribe.
        /// </summary>
        private void InitPlayerWithoutBot(GameObject player) { InitPlayer(player); }

        /// <summary>
        /// A null botData sets the object up as the local player; any other value makes it a bot of
        /// that type.
        /// </summary>
        private void InitPlayer(GameObject player, BotTypeData botData = null)
        {
            PlayerInfoComponent info = player.GetComponent<PlayerInfoComponent>();

            // The size of level 0, the level set below, whatever level the object had on entry.
            info.SizeCoeff.Value = _config.Core.PlayersConfig.Levels[0].SizeCoeff;

            info.IsPoisoned.Value = false;
            info.PoisonedTimestamp.Value = float.MinValue;
            // A new id on every call, so a reused object gets a different id.
            info.Id = IdManager.CreateId();
            info.Level.Value = 0;
            info.FoodEaten.Value = 0;
            Rigidbody rb = player.GetComponent<Rigidbody>();
            info.Rigidbody.Value = rb;

            string playerName;
            string crestId;
            string skinId;

            if (botData == null)
            {
                playerName = App.Common.Resolve<CUserDataManager>().PlayerName.Value;
                crestId = App.Common.Resolve<CUserDataManager>().CrestID.Value;
                skinId = App.Common.Resolve<CUserDataManager>().SkinID.Value;
                info.IsSelf.Value = true;
                _contract.SelfPlayer.Value = info;

                PlayerMoveComponent moveComponent = player.GetComponent<PlayerMoveComponent>();
                // Level was just set to 0, so speed is base times the level-0 coefficient: a base
                // of 5 and a coefficient of 1.2 give 6.
                moveComponent.SetMoveSpeed(_config.Core.PlayersConfig.BaseMoveSpeed * _config.Core.PlayersConfig.Levels[info.Level.Value].MoveSpeedCoeff);
                moveComponent.SetSpeedMultiplier(1f);
                moveComponent.SetRotationSpeed(_config.Core.PlayersConfig.BaseRotationSpeed * _config.Core.PlayersConfig.Levels[info.Level.Value].RotationSpeedCoeff);
                // Only the local player gets interpolation; bots use None.
                rb.interpolation = RigidbodyInterpolation.Interpolate;
                rb.drag = _config.Core.PlayersConfig.PlayerDrag;

                info.Move.Value = moveComponent;
            }
            else
            {
                info.IsSelf.Value = false;
                // Each name part is removed from its pool, so two bots never draw the same part
                // until the pools are refilled.
                playerName = _availableBotFirstNames.GetRandomAndRemove() + _availableBotSecondNames.GetRandomAndRemove();
                // Names are cut to 12 characters: an 8-letter and a 7-letter part make 15, and the
                // last 3 are dropped.
                if (playerName.Length > 12)
                    playerName = playerName.Substring(0, 12);
                // Crest and skin are random per bot; the skin id is used only to derive SkinType
                // further down.
                crestId = App.Common.Resolve<CMain>().ItemsData.Value.GetRandomCrestId();
                skinId = App.Common.Resolve<CMain>().ItemsData.Value.GetRandomSkinId();

                BotAiComponent aiComponent = player.GetComponent<BotAiComponent>();
                aiComponent.SetTypeData(botData);
                aiComponent.SetSpeedMultiplier(1f);
                aiComponent.SetMoveSpeed(_config.Core.PlayersConfig.BaseBotMoveSpeed * _config.Core.PlayersConfig.Levels[info.Level.Value].MoveSpeedCoeff);
                aiComponent.SetRotationSpeed(_config.Core.PlayersConfig.BaseRotationSpeed * _config.Core.PlayersConfig.Levels[info.Level.Value].RotationSpeedCoeff);
                rb.interpolation = RigidbodyInterpolation.None;
                rb.drag = _config.Core.PlayersConfig.BotDrag;

                info.Move.Value = aiComponent;
                info.BotAI.Value = aiComponent;

                // Bots are added here and this class never removes them, so StopAllBots reaches
                // each bot set up through InitPlayer.
                _contract.AllBots.Add(aiComponent);
            }

            info.Name.Value = playerName;
            info.CrestId.Value = crestId;

            rb.mass = _config.Core.PlayersConfig.BaseMass;

            PlayerViewComponent viewComponent = player.GetComponent<PlayerViewComponent>();
            info.View.Value = viewComponent;

            PlayerInfoDisplayComponent infoDisplayComponent = player.GetComponent<PlayerInfoDisplayComponent>();
            info.InfoDisplay.Value = infoDisplayComponent;

            PlayerAnimationComponent animationComponent = player.GetComponent<PlayerAnimationComponent>();
            info.Animations.Value = animationComponent;

            PlayerCollisionsComponent collisionsComponent = player.GetComponent<PlayerCollisionsComponent>();
            info.Collisions.Value = collisionsComponent;

            // The skin id chosen in either branch is turned into the skin type here.
            info.SkinType.Value = App.Common.Resolve<CMain>().ItemsData.Value.GetSkinTypeById(skinId);

            info.SpeedMultiplier.Value = 1f;
            info.IsFalling.Value = false;
            info.IsUnderfloor.Value = false;
        }

        // Создать ботов определённого типа (с определёнными настройками)
        private void CreateBots(BotTypeData data)
        {
            data.BotsCount.Every(_ =>
            {
                // Each bot is spawned on the map before InitPlayer resets its info and sets its
                // type.
                GameObject bot = _objectManager.CreateBotPlayer();
                _mapManager.SpawnPlayer.Execute(bot);
                InitPlayer(bot, data);
            });
        }

        // Создать ботов по схеме сложностей, используя определённый тип внутри сложности случайным образом
        private void CreateBotsByDifficulties(BotDifficulty[] scheme)
        {
            // The three type lists are looked up once per call and shared by all bots in the
            // scheme.
            List<BotTypeData> easyBots = BotsHelper.GetTypesByDifficulty(BotDifficulty.Easy);
            List<BotTypeData> medBots = BotsHelper.GetTypesByDifficulty(BotDifficulty.Medium);
            List<BotTypeData> hardBots = BotsHelper.GetTypesByDifficulty(BotDifficulty.Hard);
            scheme.ForEach(dif =>
            {
                // Any difficulty other than Easy or Medium falls through to the hard list; a
                // scheme of Easy, Hard, Easy spawns three bots, two drawn from the easy types.
                List<BotTypeData> data = dif == BotDifficulty.Easy ? easyBots :
                                         dif == BotDifficulty.Medium ? medBots : hardBots;

                GameObject bot = _objectManager.CreateBotPlayer();
                _mapManager.SpawnPlayer.Execute(bot);

                // The type is picked per bot, so two bots of one difficulty can get different
                // types.
                BotTypeData type = data.RandomElement();
                if (_config.Core.Bots.LogDifficultyLevels)
                    Debug.LogError("Spawned bot of " + type.NameAdditionTmp);
                InitPlayer(bot, type);
            });
        }

        /// <summary>
        /// Called on match end before FillPools; it stops the bots but leaves them in AllBots.
        /// </summary>
        private void StopAllBots()
        {
            _contract.AllBots.ForEach(b =>
            {
                b.Stop();
            });
        }

        private Color GetRandomOrDefaultColor()
        {
            // Colours are drawn without replacement; once the pool is empty, every call returns
            // the default outline colour until the next refill.
            if (_availablesColors.Count > 0)
            {
                return _availablesColors.GetRandomAndRemove();
            }
            else
            {
                return _config.View.OutlineDefaultColor;
            }
        }

    }
}
