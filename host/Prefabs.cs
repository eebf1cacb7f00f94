// The gameplay prefabs the code instantiates: player and bot bodies, one skin per SkinTypes member, the effect prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaNix.WelraTro;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using static Host.Placeholders;

namespace Host
{
    public static class Prefabs
    {
        /// <summary>
        /// Skin-local radius of the body, so that it is PlayerUnitsRadius × SizeCoeff in the world, the radius the eating
        /// rules use: a player's root is scaled by BaseSize and its skin by BaseSize × SizeCoeff (PlayerViewComponent), both
        /// read from the shipped default config.
        /// </summary>
        static float Body
        {
            get
            {
                if (_body > 0) return _body;
                var core = Resources.Load<ConfigContainer>("Configs/Default")?.Core;
                float size = core?.PlayersConfig.BaseSize ?? 0, radius = core?.PlayerUnitsRadius ?? 0;
                if (size <= 0) size = 1;
                return _body = (radius > 0 ? radius : .5f) / (size * size);
            }
        }
        static float _body;

        /// <summary>Unity's "Ignore Raycast": the skin's floor probes (SkinShapePoint) must not hit their own player.</summary>
        const int IgnoreRaycast = 2;

        public static GameObject Player() => Character("Player", false);
        public static GameObject Bot() => Character("Bot", true);

        /// <summary>Stored inactive: ObjectManager's copies stay inactive until MapManager.SpawnPlayer places them.</summary>
        static GameObject Character(string name, bool bot) => Asset(() => Prefab(name, go =>
        {
            var t = go.transform;
            go.AddComponent<PlayerInfoComponent>();
            var body = go.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            if (bot)
            {
                // BotAiComponent turns the agent on once the match has started and its start delay has passed.
                go.AddComponent<NavMeshAgent>().enabled = false;
                go.AddComponent<BotAiComponent>();
            }
            else go.AddComponent<PlayerMoveComponent>();

            var fx = Placeholders.Object("EffectsAnchor", t).transform;
            var trail = Make<TrailRenderer>("BoostedTrailRenderer", fx);
            trail.enabled = false;
            go.AddComponent<PlayerViewComponent>()
              .Set("_effectsAnchor", fx).Set("_boostedTrailRenderer", trail)
              .Set("_poisonedTrailEffect", Fx("PoisonedTrail", fx)).Set("_boostedTrailEffect", Fx("BoostedTrail", fx))
              .Set("_boostedBodyEffect", Fx("BoostedBody", fx)).Set("_lvlupEffect", Fx("LevelUp", fx))
              .Set("_onFireEffect", Fx("OnFire", fx)).Set("_bubblesEffect", Fx("Bubbles", fx));
            InfoDisplay(go);
            go.AddComponent<PlayerAnimationComponent>();
            go.AddComponent<PlayerCollisionsComponent>();
            go.AddComponent<CustomGravityComponent>().enabled = false;
            Layer(go, IgnoreRaycast);
        }, false));

        /// <summary>The overhead canvas: name, crest and level on a panel, the progress bar, and the points popups' holder.</summary>
        static void InfoDisplay(GameObject player)
        {
            var canvas = Ui<Canvas>("InfoCanvas", player.transform);
            var panel = Ui<Image>("InfoPanel", canvas.transform);
            var frame = Ui<Image>("ProgressFrame", canvas.transform);
            var crest = Ui<Image>("Crest", panel.transform);
            ((RectTransform)crest.transform).sizeDelta = new Vector2(40, 40);
            ((RectTransform)crest.transform).anchoredPosition = new Vector2(5, 0);
            var level = Ui<Text>("Level", panel.transform);
            ((RectTransform)level.transform).sizeDelta = new Vector2(30, 40);
            var name = Ui<Text>("Name", panel.transform);
            name.enabled = false;
            var popup = Prefab("PopupText", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<Text>();
                p.AddComponent<UIPopupText>().Set("_showTime", 1f).Set("_offsetY", 60f)
                 .Set("_addPointsColor", Color.green).Set("_deletePointsColor", Color.red);
            });
            player.AddComponent<PlayerInfoDisplayComponent>()
                  .Set("_playerInfoCanvas", canvas).Set("_playerNameText", name).Set("_levelText", level)
                  .Set("_nameTextYIndent", 0.5f).Set("_infoIndentFactor", 0.2f)
                  .Set("_progressBackImage", Ui<Image>("ProgressBack", frame.transform))
                  .Set("_progressFillImage", Ui<Image>("ProgressFill", frame.transform))
                  .Set("_crestImage", crest).Set("_popupTextPrefab", popup)
                  .Set("_infoPanelRectTrans", (RectTransform)panel.transform)
                  .Set("_progressFrameRectTrans", (RectTransform)frame.transform)
                  .Set("_popupTextsHolder", Ui<RectTransform>("PopupTexts", canvas.transform).transform);
        }

        /// <summary>One skin per SkinTypes member.</summary>
        public static List<ObjectManager.SkinPrefab> Skins() =>
            Enum.GetValues(typeof(SkinTypes)).Cast<SkinTypes>()
                .Select(type => new ObjectManager.SkinPrefab { Type = type, Prefab = Skin(type) }).ToList();

        /// <summary>
        /// Child 0 holds the body collider PlayerCollisionsComponent reads, resting on the floor; then the shape points
        /// (a centre and six on the body's rim) and five stages, for level 0 and the switch levels 2, 4, 6, 8. Each stage has
        /// its meshes and animators, a mouth trigger reaching a little past the body (so food touching the body is in the
        /// mouth) and a wider eat-zone trigger.
        /// </summary>
        static SkinComponent Skin(SkinTypes type)
        {
            SkinComponent skin = null;
            Asset(() => Prefab("Skin" + type, go =>
            {
                var t = go.transform;
                var body = Make<SphereCollider>("Body", t);
                body.radius = Body;
                body.center = new Vector3(0, Body, 0);
                var anchor = Placeholders.Object("EatingEffectsAnchor", t).transform;
                anchor.localPosition = new Vector3(0, Body, Body);
                Make<SkinShapePoint>("Center", t).IsCenter = true;
                for (var i = 0; i < 6; i++)
                    Make<SkinShapePoint>("Rim" + i, t).transform.localPosition = Quaternion.Euler(0, i * 60, 0) * Vector3.forward * Body;
                var stages = Enumerable.Range(0, 5).Select(i => Stage(t, i)).ToList();
                skin = go.AddComponent<SkinComponent>().Set("_skinStages", stages);
                skin.EatingEffectsAnchor = anchor;
                Layer(go, IgnoreRaycast);
            }));
            return skin;
        }

        static SkinStage Stage(Transform skin, int index)
        {
            var stage = Make<SkinStage>("Stage" + index, skin);
            var t = stage.transform;
            var mouth = Make<SphereCollider>("Mouth", t);
            mouth.isTrigger = true;
            mouth.radius = Body * 1.5f;
            mouth.center = new Vector3(0, Body, Body * 0.4f);
            var zone = Make<SphereCollider>("PotentialEatZone", t);
            zone.isTrigger = true;
            zone.radius = Body * 3f;
            zone.center = new Vector3(0, Body, 0);
            // The body mesh is the stage's first renderer, the one VisibilityCheckSystem reads.
            var mesh = Make<SkinnedMeshRenderer>("Mesh", t);
            var eyes = Make<SkinnedMeshRenderer>("Eyes", t);
            var smile = Make<SkinnedMeshRenderer>("EyesSmile", t);
            smile.enabled = false;
            return stage.Set("_skinMesh", mesh).Set("_eyesMesh", eyes).Set("_eyesSmileMesh", smile)
                        .Set("MouthCollider", mouth).Set("PotentialEatZoneCollider", zone)
                        .Set("MainAnimator", stage.gameObject.AddComponent<Animator>())
                        .Set("EyesAnimator", eyes.gameObject.AddComponent<Animator>())
                        .Set("EyesSmileAnimator", smile.gameObject.AddComponent<Animator>());
        }

        public static PlayerEatenFx PlayerEatenFx()
        {
            PlayerEatenFx fx = null;
            Asset(() => Prefab("PlayerEatenFx", go => (fx = go.AddComponent<PlayerEatenFx>()).Effect = Fx("Burst", go.transform)));
            return fx;
        }

        /// <summary>Gives the EffectsManager its five effect prefabs (their pool sizes are the boot scene's).</summary>
        public static void Effects(EffectsManager m)
        {
            ParticleSystem Particles(string name)
            {
                ParticleSystem p = null;
                Asset(() => Prefab(name, go => p = go.AddComponent<ParticleSystem>()));
                return p;
            }
            m.Set("_eatFoodEffect", Particles("EatFoodFx")).Set("_eatPlayerEffect", PlayerEatenFx())
             .Set("_poisonSmokeEffect", Particles("PoisonSmokeFx")).Set("_petardExplosionEffect", Particles("PetardExplosionFx"))
             .Set("_eatHumanEffect", Particles("EatHumanFx"));
        }

        /// <summary>Builds with lifecycle messages held back, so a prefab's parts never wake while it is put together.</summary>
        static GameObject Asset(Func<GameObject> build)
        {
            GameObject go = null;
            Engine.Build(() => go = build());
            return go;
        }

        static ParticleSystem Fx(string name, Transform parent) => Make<ParticleSystem>(name, parent);

        /// <summary>A UI element: a RectTransform, then the component.</summary>
        static T Ui<T>(string name, Transform parent) where T : Component
        {
            var go = Placeholders.Object(name, parent);
            go.AddComponent<RectTransform>();
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        static void Layer(GameObject root, int layer)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
        }
    }
}
