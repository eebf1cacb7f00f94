/*
 * Drives the visuals of one player: it holds the skin model, picks the skin stage from the level
 * and scales the skin. It also toggles particle effects and animates shader properties for burning
 * and freezing. The expected order is InitAsSelf or InitAsOther, then SetSkin, then SetLevel,
 * which fills the renderer list that SetAlive, SetDead and the fire and fog methods work on. Fire
 * and fog write the same shader properties, so each of them first ends every line tween through
 * KillLineEffectsTweens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyvaNix.WelraTro.Managers;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SyvaNix.WelraTro.Components
{
    public class PlayerViewComponent : MonoBehaviour
    {
        [SerializeField] private Transform _effectsAnchor;
        [SerializeField] private ParticleSystem _poisonedTrailEffect;
        [SerializeField] private ParticleSystem _boostedTrailEffect;
        [SerializeField] private ParticleSystem _boostedBodyEffect;
        [SerializeField] private ParticleSystem _lvlupEffect;
        [SerializeField] private ParticleSystem _onFireEffect;
        [SerializeField] private ParticleSystem _bubblesEffect;
        [SerializeField] private TrailRenderer _boostedTrailRenderer;
        [SerializeField] private Texture _burntBurgerTexture;
        [SerializeField] private Texture _frozenBurgerTexture;

        /// <summary>
        /// Holds the renderers of the current skin stage. Only SetLevel fills it, and only when the
        /// stage changes, so SetLevel must run before any method that walks it.
        /// </summary>
        private List<Renderer> _renderers;
        private SkinData _skinData;
        private SkinComponent _skin;
        private IMoveComponent _move;

        private CConfig _config;

        private Material _deadMaterial;
        private Material _aliveMaterial;
        private Tweener _scaleTweener;

        /// <summary>
        /// Local scales the fire and bubble effects had at enable time. SetViewSize multiplies
        /// these bases, so repeated resizes never compound.
        /// </summary>
        private Vector3 _fireEffectBaseScale;
        private Vector3 _bubblesEffectBaseScale;

        /// <summary>
        /// Self players show death by a material swap; other players have their renderers hidden
        /// instead.
        /// </summary>
        private bool _isSelf = false;
        /// <summary>
        /// Starts at 0 and keeps the last level given to SetLevel. It is used for level-up
        /// detection, stage comparison and the poison trail size.
        /// </summary>
        private int _level;
        private bool _isAlive;
        private readonly CompositeDisposable _skinBindings = new CompositeDisposable();
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        public List<Renderer> Renderers => _renderers;

        private Tweener _fireInTween;
        private Tweener _fireOutTween;
        private Tweener _freezeInTween1;
        private Tweener _freezeInTween2;
        private Tweener _freezeOutTween1;
        private Tweener _freezeOutTween2;


        private void OnEnable()
        {
            // The base scales are read here, after the size reset and before any SetViewSize call,
            // so they hold the effects' unscaled sizes.
            _config = App.Common.Resolve<CConfig>();
            transform.localScale = _config.Core.PlayersConfig.BaseSize * Vector3.one;
            _boostedBodyEffect.Stop(true);
            _lvlupEffect.Stop(true);
            _onFireEffect.Stop(true);
            _fireEffectBaseScale = _onFireEffect.transform.localScale;
            _bubblesEffectBaseScale = _bubblesEffect.transform.localScale;
            _bubblesEffect.Stop(true);
        }

        private void OnDisable()
        {
            _skinBindings.Clear();
            _lifetimeDisposables.Clear();
            // Destroys the skin component handed in through SetSkin.
            Destroy(_skin);
        }

        public SkinData SkinData => _skinData;
        
        public void InitAsSelf()
        {
            _isSelf = true;
        }

        public void InitAsOther()
        {
            _isSelf = false;
        }

        public void SetSkin(SkinData skinData, SkinComponent skin)
        {
            _skinData = skinData;
            _skin = skin;
            // Passing false keeps the skin's local pose, so it sits relative to the player rather
            // than keeping its world position.
            _skin.transform.SetParent(transform, false);
            // The anchor keeps its world pose but now hangs under the skin, so anchored effects
            // follow the skin's scale tween.
            _effectsAnchor.SetParent(_skin.transform);
        }

        public void SetLevel(int newLevel, float newSize, out bool isSkinStageChanged)
        {
            // The level-up burst plays only on a rise; an equal or lower level plays nothing.
            if (newLevel > _level)
            {
                _lvlupEffect.Play(true);
            }

            var oldLevel = _level;
            _level = newLevel;

            var skinSwitchIndex = 0;

            // The size is applied before the stage check, so a level that stays on the same stage
            // still resizes.
            SetViewSize(newSize);
            
            // Level 0 skips the comparison, so it always reports a change and resets the skin to
            // stage 0.
            if (newLevel != 0)
            {
                // Level 0 always maps to stage 0. Any other level maps to the number of switch
                // levels at or below it: with Switches [3, 7], levels 3 to 6 give stage 1.
                skinSwitchIndex = _skinData.Switches.Count(s => s <= newLevel);
                // A level on the previous level's stage keeps the current stage and renderers. The
                // size has already been applied above.
                if (skinSwitchIndex == _skinData.Switches.Count(s => s <= oldLevel))
                {
                    isSkinStageChanged = false;
                    return;
                }
            }

            isSkinStageChanged = true;
            _skin.SetStage(skinSwitchIndex);
            var stage = _skin.GetCurrentStage();
            // Replaces the renderer list with the new stage's renderers; materials set earlier on
            // the old stage are not carried over.
            _renderers = stage.GetComponentsInChildren<Renderer>().ToList();

        }
        
        public void SetAlive()
        {
            _isAlive = true;
            if (_isSelf)
            {
                // Created once on first use and shared by every renderer of this view, so later
                // calls reuse the same copy.
                if (_aliveMaterial == null)
                {
                    _aliveMaterial = Object.Instantiate(_config.View.PlayerRegularMaterial);
                }
                _renderers.ForEach(r => r.material = _aliveMaterial);
            }
            else
            {
                // Other players are shown again by re-enabling renderers, with their materials
                // left untouched.
                _renderers.ForEach(r => r.enabled = true);
            }
        }

        public void SetDead()
        {
            _isAlive = false;
            if (_isSelf)
            {
                if (_deadMaterial == null)
                {
                    _deadMaterial = Object.Instantiate(_config.View.PlayerDeadMaterial);
                }
                _renderers.ForEach(r => r.material = _deadMaterial);
            }
            else
            {
                _renderers.ForEach(r => r.enabled = false);
            }
        }
        
        private void SetViewSize(float size, bool tweening = true)
        {
            // The size is relative to the base: with size 1.5 and BaseSize 2 the trail width,
            // effect scales and skin scale all use 3.
            size *= _config.Core.PlayersConfig.BaseSize;
            
            _boostedTrailRenderer.widthMultiplier = size;
            _onFireEffect.transform.localScale = _fireEffectBaseScale * size;
            _bubblesEffect.transform.localScale = _bubblesEffectBaseScale * size;

            // A running scale tween is stopped first so that two tweens never drive the skin scale
            // at once.
            if (_scaleTweener != null && _scaleTweener.active)
            {
                _scaleTweener.Kill();
            }
            
            if (tweening)
            {
                // The tween eases from the current scale, so an interrupted growth continues from
                // wherever it stopped.
                _scaleTweener = _skin.transform.DOScale(Vector3.one * size, _config.View.PlayerGrowthTweenTime)
                                    .SetEase(_config.View.PlayerGrowthEasingCurve);
            }
            else
            {
                _skin.transform.localScale = Vector3.one * size;
            }
        }

        public void SetPoisoned(bool value)
        {
            if (value)
            {
                _poisonedTrailEffect.Play();
                // With level 3 both the scale factor and the particle lifetime are (3+1)/2 = 2;
                // level 0 gives 0.5.
                _poisonedTrailEffect.transform.localScale = Vector3.one * (_level + 1) / 2f;
                _poisonedTrailEffect.startLifetime = (_level + 1) / 2f;
            }
            else
            {
                _poisonedTrailEffect.Stop();
            }
        }

        public void OnSpeedBoosted(bool val)
        {
            if (val)
            {
                _boostedBodyEffect.Play();
                _boostedTrailEffect.Play();
                _boostedTrailRenderer.enabled = true;
            }
            else
            {
                _boostedBodyEffect.Stop();
                _boostedTrailEffect.Stop();
                _boostedTrailRenderer.enabled = false;
            }
        }

        public void GotInBubbles(bool val)
        {
            if (val)
            {
                _bubblesEffect.Play(true);
            }
            else
            {
                _bubblesEffect.Stop(true);
            }
        }

        /// <summary>
        /// Ending the line tweens first makes an earlier fire or fog animation jump to its end
        /// value before this one starts.
        /// </summary>
        public async void SetOnFire(bool value)
        {
            KillLineEffectsTweens();
            
            if (value)
            {
                _onFireEffect.gameObject.SetActive(true);
                _onFireEffect.Play(true);
                // A dead player gets only the fire particles, with no shader change.
                if (!_isAlive)
                    return;
                // Waits two frames before reading or writing the materials.
                await Observable.IntervalFrame(2).First();
                // The start value comes from the first renderer and is then pushed to all of them.
                // It falls linearly to 0.2 over 2.5 seconds.
                var inlineVal = _renderers.First().material.GetFloat("_InLine");
                _renderers.ForEach(r =>
                {
                    r.material.SetTexture("_DifLine", _burntBurgerTexture);
                    r.material.SetFloat("_InLineFlag", 1);
                    r.material.SetFloat("_FolowLineFlag", 1);
                });
                _fireInTween = DOTween.To(() => inlineVal, newValue =>
                {
                    inlineVal = newValue;
                    _renderers.ForEach(r => r.material.SetFloat("_InLine", inlineVal));
                }, 0.2f, 2.5f).SetEase(Ease.Linear);
            }
            else
            {
                // A dead player has its particles stopped at once, without the fade.
                if (!_isAlive)
                {
                    _onFireEffect.Stop(true);
                    return;
                }
                var inlineVal = _renderers.First().material.GetFloat("_InLine");
                // Fades _InLine to 1.8 over 1 s. The particles stop, their object turns off and the
                // line flags clear only when the fade completes.
                _fireOutTween = DOTween.To(() => inlineVal, newValue =>
                {
                    inlineVal = newValue;
                    _renderers.ForEach(r => r.material.SetFloat("_InLine", inlineVal));
                }, 1.8f, 1f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    _onFireEffect.Stop(true);
                    _onFireEffect.gameObject.SetActive(false);
                    _renderers.ForEach(r => r.material.SetFloat("_InLineFlag", 0));
                    _renderers.ForEach(r => r.material.SetFloat("_FolowLineFlag", 0));
                });
            }
        }

        public async void OnAffectedByFog(bool val)
        {
            KillLineEffectsTweens();
            // A dead player gets no fog effect, though the line tweens were still ended above.
            if (_isAlive == false)
                return;
            if (val)
            {
                // Freezing runs in two phases. First _FixLight goes to 0.85 over 0.35 s with the
                // frozen texture set; then the line flags turn on and _InLine goes to 0.3 over 2
                // s.
                var fixLight = _renderers.First().material.GetFloat("_FixLight");
                await Observable.IntervalFrame(2).First();
                _renderers.ForEach(r => r.material.SetTexture("_DifLine", _frozenBurgerTexture));
                _freezeInTween1 = DOTween.To(() => fixLight, newValue =>
                {
                    fixLight = newValue;
                    _renderers.ForEach(r => r.material.SetFloat("_FixLight", fixLight));
                }, 0.85f, 0.35f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    // _InLine is read only when the first phase ends, so it picks up any value set
                    // meanwhile.
                    var inlineVal = _renderers.First().material.GetFloat("_InLine");
                    _renderers.ForEach(r => r.material.SetFloat("_InLineFlag", 1));
                    _renderers.ForEach(r => r.material.SetFloat("_FolowLineFlag", 1));
                    _freezeInTween2 = DOTween.To(() => inlineVal, newValue =>
                    {
                        inlineVal = newValue;
                        _renderers.ForEach(r => r.material.SetFloat("_InLine", inlineVal));
                    }, 0.3f, 2f).SetEase(Ease.Linear);
                });
            }
            else
            {
                // Both start values are read now. The second phase uses this earlier _FixLight
                // reading even though it starts a second later.
                var inlineVal = _renderers.First().material.GetFloat("_InLine");
                var fixLight = _renderers.First().material.GetFloat("_FixLight");

                // Thawing reverses the freeze: _InLine rises to 1.1 over 1 s, then the flags clear
                // and _FixLight returns to 1 over 0.35 s.
                _freezeOutTween1 = DOTween.To(() => inlineVal, newValue =>
                {
                    inlineVal = newValue;
                    _renderers.ForEach(r => r.material.SetFloat("_InLine", inlineVal));
                }, 1.1f, 1f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    _renderers.ForEach(r => r.material.SetFloat("_InLineFlag", 0));
                    _renderers.ForEach(r => r.material.SetFloat("_FolowLineFlag", 0));
                    _freezeOutTween2 = DOTween.To(() => fixLight, newValue =>
                    {
                        fixLight = newValue;
                        _renderers.ForEach(r => r.material.SetFloat("_FixLight", fixLight));
                    }, 1f, 0.35f).SetEase(Ease.Linear);
                });
            }
        }

        /// <summary>
        /// Kill(true) completes each tween before killing it, so shader properties land on the
        /// interrupted tween's target and not midway.
        /// </summary>
        private void KillLineEffectsTweens()
        {
            _fireInTween?.Kill(true);
            _fireOutTween?.Kill(true);
            _freezeInTween1.Kill(true);
            _freezeInTween2.Kill(true);
            _freezeOutTween1.Kill(true);
            _freezeOutTween2.Kill(true);
        }
    }
}
