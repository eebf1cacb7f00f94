/*
 * Respawn overlay showing a countdown, who made the kill, and a looping laughter animation.
 * BindingLogic starts three parallel streams: a one-second interval that decrements a reactive
 * timer shared with the emotion elements, the laughter coroutine, and a one-shot timer that stops
 * the other two and hides the overlay when respawnTime elapses. SetKiller either hides killer info
 * for the local player or fills it in and shows a pooled preview of the killer's skin.
 * ForceCloseRespawn and OnDisable tear these down. A settings flag decides whether the skin
 * preview is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using DG.Tweening;
using Lean.Pool;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    public class UIRespawn : MonoBehaviour
    {
        [SerializeField] private Image _backImage;
        [SerializeField] private Text _timeLeft;
        [SerializeField] private Text _killerNameText;
        [SerializeField] private Image _killerCrestImage;
        [SerializeField] private Image _killerEmotionImage;
        [SerializeField] private GameObject _killerInfoBlock;
        [SerializeField] private GameObject _hahaBubble;
        [SerializeField] private GameObject _emotionButtonsBlock;
        [SerializeField] private List<UIEmotionElement> _emotionElements;
        [SerializeField] private GameObject _defaultSkinPrefab;
        [SerializeField] private Vector3 _skinPosition;
        [SerializeField] private Image _ha1Image;
        [SerializeField] private Image _ha2Image;
        
        [SerializeField] private float _hahaInterval = 0.3f;
        [SerializeField] private float _delayForRepeatHaha = 0.2f;
        
        private IDisposable _haha;
        private IDisposable _respAwaiter;
        /// <summary>
        /// Shared with every UIEmotionElement through LinkTimer, so they see the same countdown as
        /// the label.
        /// </summary>
        private ReactiveProperty<int> _respTimeLeft;
        private GameObject _skinGo;
        private CompositeDisposable _waitingDisposables;
        /// <summary>
        /// Remembers the inverse of the last visibility toggle so a skin spawned later by SetKiller
        /// starts with the right visibility.
        /// </summary>
        private bool _uiSettingsIsOn;
        
        private void OnEnable()
        {
            // Killer info and the laughter bubble are re-enabled on every show, because SetKiller
            // may have hidden them for an own kill.
            _killerInfoBlock.SetActive(true);
            _hahaBubble.SetActive(true);
            _backImage.enabled = true;
        }

        public void OnDisable()
        {
            _backImage.enabled = false;
            DespawnSkinGo();
        }

        public void ForceCloseRespawn()
        {
            //Чистим анимацию если мы со смехом
            DisposeShowTimeObjects();
            
            DespawnSkinGo();
            gameObject.SetActive(false);
        }

        public void BingLogic(int respawnTime)
        {
            //Чистим анимацию если мы со смехом
            DisposeShowTimeObjects();

            _respTimeLeft = new ReactiveProperty<int>(respawnTime);
            _emotionElements.ForEach(e => e.LinkTimer(_respTimeLeft));
            _timeLeft.text = _respTimeLeft.ToString();

            _haha = Observable.FromCoroutine(HahaBubble).Subscribe();

            // A new CompositeDisposable is needed each time, because DisposeShowTimeObjects
            // disposes the old one and a disposed composite cannot be reused.
            _waitingDisposables = new CompositeDisposable();
            Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
                {
                    _respTimeLeft.Value -= 1;
                    // When the count reaches 0 the label is not updated, so it last shows 1.
                    // Hiding is left to the timer below. Example: respawnTime 3 shows 3, then 2,
                    // then 1.
                    if (_respTimeLeft.Value == 0)
                    {
                        return;
                    }
                    _timeLeft.text = _respTimeLeft.ToString();
                })
                .AddTo(_waitingDisposables);

            // Fires once after respawnTime seconds. It stops the laughter and the countdown, then
            // deactivates the overlay, which runs OnDisable and despawns the skin.
            _respAwaiter = Observable.Timer(TimeSpan.FromSeconds(respawnTime)).Subscribe(_ =>
            {
                _haha.Dispose();
                _waitingDisposables.Dispose();
                gameObject.SetActive(false);
            });
        }

        private void DespawnSkinGo()
        {
            // Guards both against nothing spawned yet and against despawning twice; the field is
            // nulled so the next SetKiller spawns afresh.
            if (_skinGo == null)
            {
                return;
            }
            LeanPool.Despawn(_skinGo);
            _skinGo = null;
        }
        
        public void ToggleVisibilityRespawnBlock(bool val)
        {
            _uiSettingsIsOn = !val;
            if (_skinGo != null)
            {
                _skinGo.SetActive(val);
            }
        }

        public void SetKiller(PlayerInfoComponent killer)
        {
            // Compares against the local player's component; a self-inflicted death hides the
            // killer block and bubble instead of showing a skin.
            if (killer == App.Common.Resolve<CPlayerManager>().SelfPlayer.Value)
            {
                _killerInfoBlock.SetActive(false);
                _hahaBubble.SetActive(false);
            }
            else
            {
                // An existing preview is reused across kills and only re-skinned.
                if (_skinGo == null)
                {
                    _skinGo = LeanPool.Spawn(_defaultSkinPrefab, _skinPosition, Quaternion.identity);
                }

                var skinLevelIndex = App.Rules.SkinLevelIndexByPlayerLevel(killer.Level.Value);
                _skinGo.GetComponent<UIBurger>().SetSkin(killer.SkinType.Value, skinLevelIndex + 1, true, false);
                
                _killerNameText.text = killer.Name.Value;
                _killerCrestImage.sprite = App.Common.Resolve<CMain>().ItemsData.Value.GetCrestSpriteById(killer.CrestId.Value);
                
                _skinGo.SetActive(!_uiSettingsIsOn);
            }
        }

        /// <summary>
        /// One cycle fades in the first image, then the second, holds, resets both to transparent
        /// white, and pauses. With the defaults 0.3 and 0.2 a cycle lasts 0.3 + 0.6 + 0.2 = 1.1 s.
        /// It loops until _haha is disposed.
        /// </summary>
        private IEnumerator HahaBubble()
        {
            while (true)
            {
                _ha1Image.DOFade(1, _hahaInterval);
                yield return new WaitForSeconds(_hahaInterval);
                _ha2Image.DOFade(1, _hahaInterval);
                yield return new WaitForSeconds(_hahaInterval * 2);
                _ha1Image.color = new Color(1, 1, 1, 0);
                _ha2Image.color = new Color(1, 1, 1, 0);
                yield return new WaitForSeconds(_delayForRepeatHaha);
            }
        }
        
        private void DisposeShowTimeObjects()
        {
            // Null-conditional because none of these exist before the first BindingLogic call.
            _haha?.Dispose();
            _respAwaiter?.Dispose();
            _waitingDisposables?.Dispose();
        }
    }
}
