/*
 * Holds a player's state as UniRx reactive properties, so other components can read current values
 * and subscribe to changes. PlayerCollisionsComponent reads IsAlive, Level and IsSelf, writes
 * IsFalling and FoodInMouth, and drives constraints through the Rigidbody value.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components {
    public class PlayerInfoComponent : MonoBehaviour {
        /// <summary>
        /// Plain field, not reactive, so changes to it raise no notification.
        /// </summary>
        public int Id;

        public BoolReactiveProperty IsSelf = new BoolReactiveProperty();
        public StringReactiveProperty Name = new StringReactiveProperty();
        public StringReactiveProperty CrestId = new StringReactiveProperty();
        /// <summary>
        /// Compared against food levels when food enters the mouth.
        /// </summary>
        public IntReactiveProperty Level = new IntReactiveProperty(0);
        public IntReactiveProperty Points = new IntReactiveProperty(0);
        public IntReactiveProperty FoodEaten = new IntReactiveProperty();
        public FloatReactiveProperty SizeCoeff = new FloatReactiveProperty(1f);
        /// <summary>
        /// While false, the periodic falling check is skipped.
        /// </summary>
        public BoolReactiveProperty IsAlive = new BoolReactiveProperty(true);
        /// <summary>
        /// Set and cleared by the collisions component's fall and reset steps.
        /// </summary>
        public BoolReactiveProperty IsFalling = new BoolReactiveProperty(false);
        public BoolReactiveProperty IsUnderfloor = new BoolReactiveProperty(false);

        public BoolReactiveProperty IsPoisoned = new BoolReactiveProperty();
        public BoolReactiveProperty IsOnFire = new BoolReactiveProperty();
        public BoolReactiveProperty IsSlowedByFog = new BoolReactiveProperty();
        public BoolReactiveProperty IsSpeedBoosted = new BoolReactiveProperty();

        public FloatReactiveProperty SpeedBoostedTimestamp = new FloatReactiveProperty();
        public FloatReactiveProperty PoisonedTimestamp = new FloatReactiveProperty();
        public FloatReactiveProperty OnFireTimestamp = new FloatReactiveProperty();
        /// <summary>
        /// Starts at 0 rather than 1, unlike SizeCoeff.
        /// </summary>
        public FloatReactiveProperty SpeedMultiplier = new FloatReactiveProperty();

        public ReactiveProperty<SkinTypes> SkinType = new ReactiveProperty<SkinTypes>();
        /// <summary>
        /// A plain list, so additions and removals notify nobody; it is filled and emptied by mouth
        /// enter and exit events.
        /// </summary>
        public List<FoodInfoComponent> FoodInMouth = new List<FoodInfoComponent>();

        public ReactiveProperty<PlayerViewComponent> View = new ReactiveProperty<PlayerViewComponent>();
        public ReactiveProperty<PlayerInfoDisplayComponent> InfoDisplay = new ReactiveProperty<PlayerInfoDisplayComponent>();
        public ReactiveProperty<PlayerAnimationComponent> Animations = new ReactiveProperty<PlayerAnimationComponent>();
        public ReactiveProperty<PlayerCollisionsComponent> Collisions = new ReactiveProperty<PlayerCollisionsComponent>();
        public ReactiveProperty<IMoveComponent> Move = new ReactiveProperty<IMoveComponent>();
        public ReactiveProperty<BotAiComponent> BotAI = new ReactiveProperty<BotAiComponent>();

        /// <summary>
        /// Its Value must be set before falling checks run, since they dereference it directly.
        /// </summary>
        public ReactiveProperty<Rigidbody> Rigidbody = new ReactiveProperty<Rigidbody>();
        public ReactiveProperty<SkinComponent> Skin = new ReactiveProperty<SkinComponent>();
        public ReactiveProperty<SkinStage> CurrentSkinStage = new ReactiveProperty<SkinStage>();

        public BoolReactiveProperty IsVisible = new BoolReactiveProperty();
    }
}
