using System;
using System.Runtime.CompilerServices;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using SyvaNix.WelraTro.Managers;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// Отвечает за дебафф, который подсвечивает параметры на которые влияет
    /// </summary>
    public class UIDebuff : MonoBehaviour
    {
        /// <summary>
        /// Изображения увеличения параметра доспехом при подсвечивании
        /// </summary>
        [SerializeField] private UIGlowFromAlpha _glowEffect;
        /// <summary>
        /// Изображение "свечения" при дебаффе
        /// </summary>
        [SerializeField] private Image _glowEffectImage;
        
        /// <summary>
        /// Изображение самого дебаффа
        /// </summary>
        [SerializeField] private Image _debuffImage;
        
        [SerializeField] private Image _frameImage;
        
        /// <summary>
        /// Иконка яда
        /// </summary>
        [SerializeField] private Sprite _poisonSprite;
        
        /// <summary>
        /// Иконка энергии
        /// </summary>
        [SerializeField] private Sprite _energySprite;

        /// <summary>
        /// Иконка огня
        /// </summary>
        [SerializeField] private Sprite _fireSprite;

        /// <summary>
        /// Иконка снега
        /// </summary>
        [SerializeField] private Sprite _snowSprite;

        [SerializeField] private Sprite _soupSprite;

        /// <summary>
        /// Цвет яда
        /// </summary>
        [SerializeField] private Color _poisonColor;

        /// <summary>
        /// Цвет огня
        /// </summary>
        [SerializeField] private Color _fireColor;
        
        /// <summary>
        /// Цвет снега
        /// </summary>
        [SerializeField] private Color _snowColor;

        [SerializeField] private Color _snowFrameColor;

        /// <summary>
        /// Массив цветов энергии
        /// </summary>
        [SerializeField] private Color[] _energyColors;
        
        /// <summary>
        /// Длительность подсвечивания энергии
        /// </summary>
        [SerializeField] private float _energyGlowDuration = .5f;
        
        private bool _isRandomize;
        private int _energyLoop;
        
        /// <summary>
        /// Анимация смены цвета подсвечивания
        /// </summary>
        private Tween _glowColorTween;
        
        /// <summary>
        /// Анимация смены цвета дебаффа
        /// </summary>
        private Tween _debuffColorTween;
        
        private Tween _frameColorTween;
        
        /// <summary>
        /// Тип дебаффа
        /// </summary>
        public DebuffEnum DebuffType {get; private set;}

        private CUserDataManager _userData;

        /// <summary>
        /// The user data manager is resolved once and cached, since BindingDebuff reads it for the
        /// Snow case.
        /// </summary>
        private void OnEnable()
        {
            if (_userData == null)
                _userData = App.Common.Resolve<CUserDataManager>();
        }

        /// <summary>
        /// Метод бинда дебаффа
        /// </summary>
        /// <param name="debuff">отражает тип дебаффа</param>
        public void BindingDebuff(DebuffEnum debuff)
        {
            DebuffType = debuff;
            // The glow restarts on every bind, so switching the debuff type replays the highlight.
            _glowEffect.RestartGlow();

            switch (debuff)
            {
                case DebuffEnum.Poison:
                    _debuffImage.sprite = _poisonSprite;
                    // The chained assignment gives the icon, glow and frame the same colour.
                    var poisonColor = _debuffImage.color = _glowEffectImage.color = _poisonColor;
                    _frameImage.color = poisonColor;
                    break;
                case DebuffEnum.Energy:
                    _debuffImage.sprite = _energySprite;
                    EnergyColor();
                    break;
                case DebuffEnum.Fire:
                    _debuffImage.sprite = _fireSprite;
                    var fireColor = _debuffImage.color = _glowEffectImage.color = _fireColor;
                    _frameImage.color = fireColor;
                    break;
                case DebuffEnum.Snow:
                    // On the Party map the snow debuff shows the soup icon, but keeps the snow
                    // colours.
                    bool isParty = _userData.SelectedMap.Value == Scenes.Party;
                    _debuffImage.sprite = isParty ? _soupSprite : _snowSprite;
                    _debuffImage.color = _glowEffectImage.color = _snowColor;
                    _frameImage.color = _snowFrameColor;
                    break;
            }
        }

        public void StopEffects()
        {
            _glowColorTween.Kill();
            _debuffColorTween.Kill();
            _frameColorTween.Kill();
            // Clearing the flag ends the EnergyColor loop once its current timer wait has finished.
            _isRandomize = false;
        }

        /// <summary>
        /// Начинает выводит цвета энергии
        /// </summary>
        private async void EnergyColor()
        {
            _isRandomize = true;
            var loop = ++_energyLoop;

            while (_isRandomize)
            {
                foreach (var energyColor in _energyColors)
                {
                    _debuffColorTween = _debuffImage.DOColor(energyColor, _energyGlowDuration);
                    _glowColorTween = _glowEffectImage.DOColor(energyColor, _energyGlowDuration);
                    _frameColorTween = _frameImage.DOColor(energyColor, _energyGlowDuration);
                    await Observable.Timer(TimeSpan.FromSeconds(_energyGlowDuration));
                    // A stop, or a newer loop after a rebind, ends this one.
                    if (!_isRandomize || loop != _energyLoop) return;
                }
            }
        }
    }
}
