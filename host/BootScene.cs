// The boot scene and the Menu scene, built as the Unity project's scenes and prefabs would hold them: MainManager
// with every manager under it, the in-game roots, and the UI root prefab with one object per menu.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.DebugHelpers;
using SyvaNix.WelraTro.Localization;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using UnityEngine.UI;
using static Host.Placeholders;

namespace Host
{
    /// <summary>
    /// Builds the boot scene's object tree in code: Build hangs every manager under one MainManager
    /// root, builds the whole UI root prefab through UIRootPrefab, and wires private fields by name
    /// with Set; Fill runs last on each finished tree, after all of its children exist.
    /// </summary>
    public static class BootScene
    {
        /// <summary>
        /// Each type here gets one object under the UI root through Menu, and the list keeps this
        /// order as _availableMenus; UIPopup is left out and built on its own, so it gets no tab
        /// toggles and is not an available menu.
        /// </summary>
        static readonly Type[] Menus =
        {
            typeof(UILoading), typeof(UIMainMenu), typeof(UIGameMain), typeof(UIGameModeMenu), typeof(UIMapMenu),
            typeof(UIPlayerEditorMenu), typeof(UILeaderboardMenu), typeof(UIQualitySettingsMenu), typeof(UISettingsMenu),
            typeof(UIStoreMenu), typeof(UIDailyReward), typeof(UIGetReward), typeof(UIMatchEnded), typeof(UICrestInfo),
            typeof(UIFaq), typeof(UIRateUs),
        };

        /// <summary>
        /// Each system type gets a child object of its own, named after the type, under the
        /// IngameSystems root.
        /// </summary>
        static readonly Type[] Systems =
        {
            typeof(FoodEatingSystem), typeof(PlayerEatingSystem), typeof(LevelUpSystem), typeof(PlayerCollisionsSystem),
            typeof(PlayerViewSystem), typeof(RespawnSystem), typeof(PlayerFreefallSystem), typeof(BombSystem),
            typeof(FireBurningSystem), typeof(FogSlowdownSystem), typeof(PoisonSystem), typeof(SpeedBoostSystem),
            typeof(FallingFloorSystem), typeof(ApocalypseSystem), typeof(BotSystem), typeof(ConveyorSystem),
            typeof(PlayerVibrationsSystem), typeof(TranparencySystem), typeof(SyvaNix.WelraTro.VisibilityCheckSystem),
        };

        /// <summary>Loads a data asset shipped under Resources and gives its art blank placeholders.</summary>
        public static T Data<T>(string path) where T : ScriptableObject
        {
            // Resources.Load gives null for a missing asset, and the ?? turns that into an
            // exception that names the expected file, so a missing data file stops the build
            // instead of leaving a null field.
            var asset = Resources.Load<T>(path) ?? throw new InvalidOperationException("missing Resources/" + path + ".json");
            FillFields(asset, null, 0);
            return asset;
        }

        /// <summary>A config profile; its list of bite sounds gets one blank clip.</summary>
        static ConfigContainer Config(string name)
        {
            var config = Data<ConfigContainer>("Configs/" + name);
            // The clip is added after loading, on the loaded asset itself, so every config made
            // here has at least one bite sound to pick from.
            config.View.Sounds.EatFood.Add(new AudioClip());
            return config;
        }

        public static void Build()
        {
            // Only the Menu scene is registered here; Maps.Register registers a builder for every
            // other Scenes member.
            Engine.RegisterScene(Scenes.Menu.ToString(), BuildMenuScene);
            Maps.Register();

            var root = Make<MainManager>("MainManager");
            var t = root.transform;
            // Both roots are made with false as the third argument and handed to MainManager at
            // the end of the next statement, which reaches the managers and systems through these
            // fields.
            var managers = Object("IngameManagers", t, false);
            Make<MatchManager>("MatchManager", managers.transform);
            Make<InputManager>("InputManager", managers.transform);
            var systems = Object("IngameSystems", t, false);
            foreach (var type in Systems) Object(type.Name, systems.transform).AddComponent(type);
            // Passing true makes the search include inactive children, so it finds the see-through
            // system wherever it sits under the systems root.
            var seeThrough = systems.GetComponentInChildren<TranparencySystem>(true);
            seeThrough.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            // ~0 sets every bit, so the mask covers all 32 layers.
            seeThrough.Set("_layermask", (LayerMask)~0);
            root.Set("_itemsData", Data<ItemsData>("ItemsData")).Set("_missionsData", Data<MissionsData>("MissionsData"))
                .Set("_ingameManagersRoot", managers).Set("_ingameSystemsRoot", systems);

            Make<NetworkManager>("NetworkManager", t);
            // The login asks in one call for profile, virtual currency, inventory, user data,
            // title data and statistics, and the profile shows name, statistics and tags.
            Make<PlayFabManager>("PlayFabManager", t).Set("_loginRequestParams", new GetPlayerCombinedInfoRequestParams
            {
                GetPlayerProfile = true, GetUserVirtualCurrency = true, GetUserInventory = true, GetUserData = true,
                GetTitleData = true, GetPlayerStatistics = true,
                ProfileConstraints = new PlayerProfileViewConstraints { ShowDisplayName = true, ShowStatistics = true, ShowTags = true },
            });
            var store = Make<StoreController>("StoreController", t);
            store.gameObject.AddComponent<AdjustController>().InAppTokenAndroid = "inapp";
            // The leaderboard asks for at most 10 rows, and its profiles show name and tags only,
            // without statistics.
            Make<LeaderboardController>("LeaderboardController", t).Set("_maxResultsCount", 10)
                .Set("_profileViewConstraintsForLeaderboard", new PlayerProfileViewConstraints { ShowDisplayName = true, ShowTags = true });
            Make<MissionController>("MissionController", t);
            Make<StatisticController>("StatisticController", t);
            Make<FacebookController>("FacebookController", t);
            Make<AccountController>("AccountController", t);
            Make<InventoryController>("InventoryController", t);
            // The default and classic slots both load the Default profile, while single mode loads
            // Single.
            Make<ConfigManager>("ConfigManager", t).Set("_defaultConfig", Config("Default"))
                .Set("_classicMode", Config("Default")).Set("_singleMode", Config("Single"));
            Make<UserDataManager>("UserDataManager", t);
            // The UI root prefab is built right here, so every menu object below exists before the
            // managers run.
            Make<UIManager>("UIManager", t).Set("_uiRootPrefab", UIRootPrefab());
            var cameras = Make<CameraManager>("CameraManager", t);
            var gameCamera = Make<GameCamera>("GameCamera", cameras.transform, false);
            // The game camera's Camera lives on its own object and is handed to it through
            // _unityCamera.
            gameCamera.Set("_unityCamera", gameCamera.gameObject.AddComponent<Camera>());
            var uiCamera = Make<Camera>("UICamera", cameras.transform);
            uiCamera.cullingMask = 1 << 5; // the UI layer: it sees none of the map
            // The menu camera, like the game camera, is made with false as its third argument.
            cameras.Set("_gameCamera", gameCamera).Set("_menuCamera", Make<MenuCamera>("MenuCamera", cameras.transform, false))
                .Set("_uiCamera", uiCamera);
            var audio = Make<AudioManager>("AudioManager", t);
            // Each of the eight fields gets its own AudioSource on the AudioManager object, so
            // sounds on one channel never cut off another.
            foreach (var source in new[] { "_musicSource", "_uiSource", "_eatingSource", "_explosionSource", "_tickSource", "_effectSource", "_apocalypseSource", "_apocalypseTickSource" })
                audio.Set(source, audio.gameObject.AddComponent<AudioSource>());
            Make<AdsManager>("AdsManager", t);
            Make<NotificationManager>("NotificationManager", t);
            Make<QualitySettingsManager>("QualitySettingsManager", t);
            Make<MapManager>("MapManager", t);
            Make<PlayerManager>("PlayerManager", t);
            Make<ObjectManager>("ObjectManager", t).Set("_playerPrefab", Prefabs.Player()).Set("_botPrefab", Prefabs.Bot()).Set("_skins", Prefabs.Skins());
            var effects = Make<EffectsManager>("EffectsManager", t);
            Prefabs.Effects(effects);
            // All five effect pools get 4 slots each.
            foreach (var size in new[] { "_eatFoodEffectBufferSize", "_eatPlayerEffectBufferSize", "_poisonSmokeEffectBufferSize", "_petardExplosionEffectBufferSize", "_eatHumanEffectBufferSize" })
                effects.Set(size, 4);
            Make<LocalizationManager>("LocalizationManager", t);
            Make<CrashCatcher>("CrashCatcher", t);
            // Fill runs once the whole tree exists, so it reaches every manager and system object
            // made above.
            Fill(root.gameObject);
        }

        static void BuildMenuScene()
        {
            // The Menu scene holds only a light; every menu lives under the UI root prefab
            // instead.
            Make<Light>("Directional Light");
        }

        /// <summary>The UI root prefab: canvas, shared parts, the popup, the comics prefab and one object per menu.</summary>
        static GameObject UIRootPrefab() => Prefab("UIRoot", go =>
        {
            // The RectTransform comes first so that the Canvas and the scaler below sit on a UI
            // transform.
            go.AddComponent<RectTransform>();
            var root = go.AddComponent<UIRoot>();
            go.AddComponent<Canvas>();
            // Canvas scaling is worked out against a 1080 by 1920 portrait reference.
            go.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
            var t = go.transform;

            var close = Make<UICloseButton>("UICloseButton", t);
            close.CloseButton = Make<Button>("closeButton", close.transform, false);
            // A persistent listener, the kind a prefab saves, calls Close on the close button's
            // owner when it is clicked.
            close.CloseButton.onClick.AddPersistentListener(close, nameof(UICloseButton.Close));
            // ToList runs the lazy Select once; without it, every later OfType or Where over menus
            // would build a fresh set of menu objects.
            var menus = Menus.Select(type => Menu(type, t)).ToList();
            var popup = (UIPopup)Menu(typeof(UIPopup), t);
            foreach (var module in new[] { "_informationModule", "_choiceModule", "_warningModule", "_errorModule", "_loadingModule" })
                popup.Set(module, Object(module.TrimStart('_'), popup.transform, false));

            // Single throws unless exactly one menu of the type exists, and Menus lists each type
            // once.
            var main = menus.OfType<UIMainMenu>().Single();
            main.Set("_burgerForMenuPrefab", Prefab("burgerForMenu", b => b.AddComponent<UIBurger>()));
            var gameMain = menus.OfType<UIGameMain>().Single();
            gameMain.Set("_debuffPrefab", Prefab("debuff", d =>
            {
                var glow = Make<Image>("glowEffect", d.transform); // UIGlowFromAlpha pulses its object's Image
                // The debuff's energy colours are yellow and white, and its glow component and
                // that component's Image share one child object.
                d.AddComponent<UIDebuff>().Set("_energyColors", new[] { Color.yellow, Color.white })
                 .Set("_glowEffect", glow.gameObject.AddComponent<UIGlowFromAlpha>()).Set("_glowEffectImage", glow);
            }));
            var respawn = Make<UIRespawn>("uiRespawn", gameMain.transform);
            respawn.Set("_defaultSkinPrefab", Prefab("respawnSkin", b => b.AddComponent<UIBurger>()));
            var emotion = Make<Button>("emotion", respawn.transform).gameObject.AddComponent<UIEmotionElement>();
            emotion.Set("_emotionPrefab", Prefab("emotionImage", e => e.AddComponent<Image>()));
            // The respawn screen gets a single emotion button, the only element of its list.
            respawn.Set("_emotionElements", new List<UIEmotionElement> { emotion });
            gameMain.Set("_uiRespawn", respawn);
            menus.OfType<UILeaderboardMenu>().Single().Set("_leaderboardElementPrefab", Prefab("leaderboardElement", e => e.AddComponent<UILeaderboardElement>()));
            foreach (var menu in menus)
                Toggles(menu.gameObject, "_dailyToggle", "_weeklyToggle", "_monthlyToggle", "_currencyTabToggle", "_skinsTabToggle");
            Store(menus.OfType<UIStoreMenu>().Single());
            var settings = menus.OfType<UISettingsMenu>().Single();
            var android = Make<UISettingsAndroid>("uiSettingsAndroid", settings.transform);
            // The three quality presets share one group on the Android settings object; MenuParts
            // later turns all three off.
            Toggles(android.gameObject, "_lowQualityToggle", "_mediumQualityToggle", "_highQualityToggle");
            settings.Set("_uiSettingsAndroid", android);
            // MenuParts runs after the toggles and the Android settings exist, since it reads both
            // through Get.
            MenuParts(menus, popup);
            root.Set("_botInfosHolder", Object("botInfosHolder", gameMain.transform).transform); // the bot markers show and hide with the HUD

            var badges = Make<BadgeController>("BadgeController", t);
            badges.Set("_badges", new List<UIBadge>
            {
                Badge(main, "_skinEditorButton", BadgeTargetType.Skin), Badge(main, "_playerAreaButton", BadgeTargetType.Crest),
                Badge(main, "_mapMenuButton", BadgeTargetType.Map), Badge(main, "_gameModeButton", BadgeTargetType.GameMode),
            });
            // _availableMenus takes the 16 menus from Menus, cast to UIBase, and leaves out the
            // popup.
            root.Set("_uiCloseButton", close).Set("_popup", popup).Set("_badgeController", badges)
                .Set("_availableMenus", menus.Cast<UIBase>().ToList())
                .Set("_comicsCanvasPrefab", Prefab("ComicsCanvas", c =>
                {
                    var comics = c.AddComponent<Comics>();
                    // The eight pages are plain UIBase objects named comics1 to comics8; Menu
                    // gives each one a CanvasGroup.
                    var pages = Enumerable.Range(1, 8).Select(i => (UIBase)Menu(typeof(UIBase), c.transform, "comics" + i)).ToList();
                    comics.Set("_comicsElems", pages);
                }))
                .Set("_inGameWindows", new List<GameObject> { gameMain.gameObject })
                .Set("_inMenuWindows", menus.Where(m => m is UIMainMenu || m is UIStoreMenu || m is UIMapMenu || m is UIGameModeMenu
                    || m is UIPlayerEditorMenu || m is UILeaderboardMenu || m is UICrestInfo || m is UIDailyReward || m is UIRateUs)
                    .Select(m => m.gameObject).ToList());
            Make<Joystick>("Joystick", t);
            // Fill runs on the finished prefab before any window is turned off.
            Fill(go);
            // The lists are read back from the root, so every window listed above starts inactive;
            // every other menu keeps the state it was made with.
            foreach (var window in root.Get<List<GameObject>>("_inMenuWindows").Concat(root.Get<List<GameObject>>("_inGameWindows")))
                window.SetActive(false);
        });

        /// <summary>The menu screens' parts a scene groups or wires in the inspector: the menus with the shared close button,
        /// panels holding their own buttons, the crest grid and its pager, the crest card's info button, the daily reward's
        /// five day cells and box sprites, the popup's texts and buttons in their modules.</summary>
        static void MenuParts(List<MonoBehaviour> menus, UIPopup popup)
        {
            // Every sprite is a separate new instance, so a list of n holds n distinct objects.
            static Sprite[] Sprites(int n) => Enumerable.Range(0, n).Select(_ => new Sprite()).ToArray();
            // Panel makes a child named after the field without its underscore and stores it in
            // that field. Each part becomes a child of the panel, but its component goes into a
            // field of the menu, not of the panel.
            GameObject Panel(MonoBehaviour menu, string field, params (string name, string field, Type type)[] parts)
            {
                var panel = Object(field.TrimStart('_'), menu.transform);
                menu.Set(field, panel);
                foreach (var (name, f, type) in parts)
                {
                    var part = Object(name, panel.transform);
                    // Buttons, toggles and sliders are all Selectables, so each one gets an Image
                    // before its own component.
                    if (typeof(Selectable).IsAssignableFrom(type)) part.AddComponent<Image>();
                    menu.Set(f, part.AddComponent(type));
                }
                return panel;
            }

            // Eleven menu types turn on the shared close button; the main menu, the HUD, loading,
            // get-reward and match-end do not.
            foreach (var menu in menus.Where(m => m is UIPlayerEditorMenu || m is UICrestInfo || m is UIMapMenu || m is UIGameModeMenu
                || m is UISettingsMenu || m is UIQualitySettingsMenu || m is UIFaq || m is UIRateUs || m is UIDailyReward
                || m is UILeaderboardMenu || m is UIStoreMenu))
                menu.Set("_withCloseButton", true);
            var editor = menus.OfType<UIPlayerEditorMenu>().Single();
            var scroll = Make<ScrollRect>("scrollRect", editor.transform);
            var grid = Object("grid", scroll.transform).AddComponent<GridLayoutGroup>();
            // The grid is the scroll's content, so the snap and the editor both reach the same
            // GridLayoutGroup.
            scroll.content = (RectTransform)grid.transform;
            var snap = Make<UIGridHorizontalScrollSnap>("gridSnap", editor.transform).Set("_gridLG", grid).Set("_scrollRect", scroll);
            var dots = Object("dots", snap.transform).AddComponent<ToggleGroup>();
            // Three dots share one group, and only dot0 (i == 0) starts on.
            snap.Set("_dotToggles", Enumerable.Range(0, 3).Select(i => { var t = Make<Toggle>("dot" + i, dots.transform); t.isOn = i == 0; t.group = dots; return t; }).ToArray());
            editor.Set("_scrollRect", scroll).Set("_gridLayoutGroup", grid).Set("_gridSnap", snap).Set("_uiCrestPrefab", Prefab<UICrestItem>("crestItem", c =>
            {
                // Each crest card's info button calls OnCrestInfoButtonClick on the card through a
                // persistent listener.
                Make<Button>("infoButton", c.transform).onClick.AddPersistentListener(c, nameof(UICrestItem.OnCrestInfoButtonClick));
                Panel(c, "_priceElemsHolder", ("priceText", "_priceText", typeof(Text)));
            }));

            var hud = menus.OfType<UIGameMain>().Single(); // points and timer on the top panel, the start countdown on the prepare panel
            Panel(hud, "_topPanel", ("pointsText", "_pointsText", typeof(Text)), ("timeText", "_timeText", typeof(Text)));
            Panel(hud, "_preparePanel", ("startCountdownText", "_startCountdownText", typeof(Text)));

            var daily = menus.OfType<UIDailyReward>().Single();
            var rewardPanel = Panel(daily, "_rewardPanel", ("collectButton", "_collectButton", typeof(Button)), ("collectButtonText", "_collectButtonText", typeof(Text)));
            // The info panel is hidden right after it is made, so the reward panel is the one
            // showing at first.
            Panel(daily, "_infoPanel", ("infoOKButton", "_infoOKButton", typeof(Button))).SetActive(false);
            // The elements are day1 to day5, and only day5 (i == 5) has _isDay5 set. The fifth-day
            // list gets five distinct sprites.
            daily.Set("_dailyRewards", Enumerable.Range(1, 5).Select(i => Make<UIDailyRewardElement>("day" + i, rewardPanel.transform).Set("_isDay5", i == 5)).ToList())
                .Set("_fifthDayBoxes", Sprites(5).ToList());
            var settings = menus.OfType<UISettingsMenu>().Single();
            Panel(settings, "_defaultSettingsPanel", ("musicToggle", "_musicToggle", typeof(Toggle)), ("soundToggle", "_soundToggle", typeof(Toggle)),
                ("vibrationToggle", "_vibrationToggle", typeof(Toggle)), ("faqButton", "_faqButton", typeof(Button)),
                ("privacyPolicyButton", "_privacyPolicyButton", typeof(Button)), ("restorePurchasesButton", "_restorePurchasesButton", typeof(Button)));
            Panel(settings, "_pauseBlock", ("exitGameButton", "_exitGameButton", typeof(Button)));
            var android = settings.Get<UISettingsAndroid>("_uiSettingsAndroid");
            foreach (var preset in new[] { "_lowQualityToggle", "_mediumQualityToggle", "_highQualityToggle" }) // the saved preset turns one on
                android.Get<Toggle>(preset).Set("m_IsOn", false);

            // The two modules come from the fields set when the popup was made in UIRootPrefab.
            var choice = popup.Get<GameObject>("_choiceModule").transform;
            var information = popup.Get<GameObject>("_informationModule").transform;
            // The yes and no buttons and the choice text go under the choice module, and the
            // information text and OK button go under the information module.
            popup.Set("_yesButton", Make<Button>("yesButton", choice)).Set("_noButton", Make<Button>("noButton", choice))
                .Set("_choiceMessageText", Make<Text>("choiceMessageText", choice))
                .Set("_infomationText", Make<Text>("infomationText", information)).Set("_okButton", Make<Button>("okButton", information));

            var ended = menus.OfType<UIMatchEnded>().Single(); // the ranked rows and the single mode's slider sit in their mode's panel
            // With no parts, Panel only makes and assigns the classic panel, which then holds the
            // ranked rows' content.
            var classic = Panel(ended, "_classicGMPanel");
            ended.Set("_content", (RectTransform)Object("content", classic.transform).transform);
            Panel(ended, "_singleGMPanel", ("singleResultText", "_singleResultText", typeof(Text)), ("singleResultSlider", "_singleResultSlider", typeof(Slider)));
            // The leaderboard opens on the daily toggle; the top list and the board around the player have contents of their own.
            var board = menus.OfType<UILeaderboardMenu>().Single();
            // The daily toggle keeps the state it was made with, while the weekly and monthly
            // toggles are forced off through the serialized field.
            foreach (var toggle in new[] { "_weeklyToggle", "_monthlyToggle" }) board.Get<Toggle>(toggle).Set("m_IsOn", false);
            var viewport = (RectTransform)Object("viewport", board.transform).transform;
            // The main content is a child of the viewport, while the around-player content hangs
            // straight off the board. The fade group sits on the viewport.
            board.Set("_viewport", viewport).Set("_content", Object("content", viewport).transform).Set("_aroundPlayerContent", Object("aroundPlayerContent", board.transform).transform)
                .Set("_contentCanvasGroup", viewport.gameObject.AddComponent<CanvasGroup>());

            var getReward = menus.OfType<UIGetReward>().Single();
            // The get-reward screen gets five distinct box sprites, and its collect button is made
            // with false as its third argument.
            getReward.Set("_dailyBoxes", Sprites(5).ToList()).Set("_collectButton", Make<Button>("collectButton", getReward.transform, false));
            var triple = Make<Button>("getTripleRewardButton", getReward.transform); // greyed out alone while no ad is loaded
            getReward.Set("_getTripleRewardButton", triple).Set("_getTripleRewardCanvasGroup", triple.gameObject.AddComponent<CanvasGroup>());
        }

        /// <summary>A menu object: its UIBase type, the CanvasGroup it requires and its menu type.</summary>
        static MonoBehaviour Menu(Type type, Transform parent, string name = null)
        {
            // The object is named after the type unless a name is given, as for the comics pages.
            var go = Object(name ?? type.Name, parent);
            var group = go.AddComponent<CanvasGroup>();
            // AddComponent with a Type returns Component, so it is cast to MonoBehaviour for Set.
            var menu = (MonoBehaviour)go.AddComponent(type);
            menu.Set("_canvasGroup", group);
            // The first try removes every "UI" and "Menu" and parses the rest case-sensitively, so
            // UIMapMenu gives "Map". The fallback removes only "UI" and ignores case, so
            // UIMainMenu tries "Main" first and then "MainMenu". If neither parses, _menuType
            // keeps its default.
            if (Enum.TryParse<SyvaNix.WelraTro.Managers.Menus>(type.Name.Replace("UI", "").Replace("Menu", ""), out var menuType)
                || Enum.TryParse(type.Name.Replace("UI", ""), true, out menuType))
                menu.Set("_menuType", menuType);
            return menu;
        }

        /// <summary>The store opens the tab its caller asks for: both tabs start closed and both toggles off. Each tab scrolls
        /// a content of its own; the currency tab's holds the starter and free-coins holders, each pack card its effect's. A skin
        /// card's price and mission texts sit under the parts the card turns on and off; the offline text holds the no-internet
        /// term.</summary>
        static void Store(UIStoreMenu store)
        {
            // Content gives the tab a scroll rect with a content child, stores the scroll rect in
            // the tab's _scrollRect field and returns that content.
            RectTransform Content(MonoBehaviour tab)
            {
                var scroll = Make<ScrollRect>("scrollRect", tab.transform);
                scroll.content = (RectTransform)Object("content", scroll.transform).transform;
                tab.Set("_scrollRect", scroll);
                return scroll.content;
            }
            var currency = Make<UICurrencyTab>("currencyTab", store.transform, false);
            var packs = Content(currency);
            currency.Set("_starterHolder", Object("starterHolder", packs).transform).Set("_freeCoinsHolder", Object("freeCoinsHolder", packs).transform);
            // The three pack prefabs are each named after their field without the underscore, and
            // each has its own fxHolder child.
            foreach (var prefab in new[] { "_currencyPackItemPrefab", "_freeCoinsPackItemPrefab", "_starterPackItemPrefab" })
                currency.Set(prefab, Prefab<UICurrencyPackItem>(prefab.TrimStart('_'), p => p.Set("_fxHolder", Object("fxHolder", p.transform).transform)));
            var skins = Make<UISkinsTab>("skinsTab", store.transform, false);
            skins.Set("_uiSkinItemPrefab", Prefab<UISkinItem>("uiSkinItemPrefab", s =>
            {
                // The mission text hangs under the status object and the price text under the
                // price object, so hiding either object hides its text too.
                var status = Object("statusInfoGo", s.transform);
                var price = Object("priceInfoGo", s.transform);
                s.Set("_statusInfoGo", status).Set("_missionProgressText", Make<Text>("missionProgressText", status.transform))
                 .Set("_priceInfoGo", price).Set("_priceText", Make<Text>("priceText", price.transform));
            }));
            var offline = Make<Text>("internetStatusText", store.transform);
            // GetTranslation runs once, while the prefab is built, so the text is in whatever
            // language is current at that moment.
            offline.text = I2.Loc.LocalizationManager.GetTranslation("Лист1/STR_NO_INTERNET_CONNECTION");
            store.Set("_internetStatusText", offline);
            // The store's two toggles were made and grouped by the Toggles loop, which runs before
            // Store.
            foreach (var toggle in new[] { store.CurrencyToggle, store.SkinsToggle }) toggle.Set("m_IsOn", false);
            // The skins tab's content is made by the same Content call that fills its _scrollRect.
            store.Set("_currencyTab", currency).Set("_skinsTab", skins.Set("_content", Content(skins)));
        }

        /// <summary>Toggles that switch tabs sit in one group, so turning one on turns the others off.</summary>
        static void Toggles(GameObject owner, params string[] fields)
        {
            // The search covers only the owner's own MonoBehaviours, and stops at the first one
            // that declares any listed field as a non-public instance field. GetField with these
            // flags does not find private fields declared on a base class.
            var component = owner.GetComponents<MonoBehaviour>().FirstOrDefault(c => fields.Any(f => c.GetType().GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null));
            // If no component declares any of the fields, nothing is added, not even a
            // ToggleGroup.
            if (component == null) return;
            // Each call makes a new group, so the toggles of one call are exclusive only among
            // themselves.
            var group = owner.AddComponent<ToggleGroup>();
            // Only fields the found component declares get a toggle; for example, the Android
            // settings get exactly the three quality toggles.
            foreach (var f in fields.Where(f => component.GetType().GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null))
            {
                var toggle = Make<Toggle>(f.TrimStart('_'), owner.transform);
                toggle.group = group;
                component.Set(f, toggle);
            }
        }

        static UIBadge Badge(MonoBehaviour menu, string buttonField, BadgeTargetType type)
        {
            var field = menu.GetType().GetField(buttonField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var button = field?.GetValue(menu) as Button;
            // A missing or unset button is made under the menu. When the field exists it is
            // written back, so the menu and the badge share that button.
            if (button == null) { button = Make<Button>(buttonField.TrimStart('_'), menu.transform); field?.SetValue(menu, button); }
            // The badge is a child of the button, made with false as its third argument, and its
            // target type is set right after.
            var badge = Make<UIBadge>("badge", button.transform, false);
            badge.BadgeTargetType = type;
            return badge;
        }
    }
}
