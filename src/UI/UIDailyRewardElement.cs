using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// Префаб визуализирующий одну ячейку дневной награды
    /// </summary>
    public class UIDailyRewardElement : MonoBehaviour
    {
        /// <summary>
        /// Изоображение неона вокруг квадрата дня
        /// </summary>
        [SerializeField] private Image _neonImage;
        /// <summary>
        /// Изоображение квадрата дня
        /// </summary>
        [SerializeField] private Image _backImage;
        /// <summary>
        /// Цвет _backImage, тот цвет когда награду еще нельзя получить
        /// </summary>
        [SerializeField] private Color _backImageColor;
        /// <summary>
        /// Компонент раскраски края квадрата дня
        /// </summary>
        [SerializeField] private Gradient _backGradient;
        /// <summary>
        /// Изоображение трапеции на конце квадрата дня
        /// </summary>
        [SerializeField] private Image _trapeziumImage;
        /// <summary>
        /// Текстовое поле с надписью типа НОМЕР_ДНЯ ДЕНЬ
        /// </summary>
        [SerializeField] private Text _dayNumberText;
        /// <summary>
        /// Цвет _dayNumberText, когда уже можно забрать награду за котобрый-то день, 
        /// чуть более блеклого цвета для дней, которые уже неактивны
        /// </summary>
        [SerializeField] private Color _dayNumberReadyToCollectColor;
        /// <summary>
        /// Изоображение монеты или кристаллика или шоколадки
        /// </summary>
        [SerializeField] private Image _coinImage;
        /// <summary>
        /// Позиция монетки, если награда еще неполучена
        /// </summary>
        [SerializeField] private Vector3 _coinPos;
        /// <summary>
        /// Позиция монетки, если награда уже получена
        /// </summary>
        [SerializeField] private Vector3 _coinPosWhenCollected;
        /// <summary>
        /// Текстовое поле с кол-вом получаемой монетки, кристалликов или шоколадок
        /// </summary>
        [SerializeField] private Text _rewardCountText;
        /// <summary>
        /// Изоображение галки, если награда получена
        /// </summary>
        [SerializeField] private Image _checkImage;
        /// <summary>
        /// Рамка элемента
        /// </summary>
        [SerializeField] private Image _frameImage;
        /// <summary>
        /// Цвет рамки элемента
        /// </summary>
        [SerializeField] private Color _frameColor;
        /// <summary>
        /// Цвет рамки элемента, если награда уже можно получить
        /// </summary>
        [SerializeField] private Color _readyToCollectFrameColor;

        /// <summary>
        /// Это ячейка, которая только для 5ого дня, тут дополнительные текстовые поля выводится, которые одном не видны,
        /// и в ней нет _dayNumberText, _backGradient, _backImage, _trapeziumImage
        /// </summary>
        [SerializeField] private bool _isDay5;
        
        /// <summary>
        /// Геттер для _coinImage
        /// </summary>
        public Image CoinImage => _coinImage;
        
        /// <summary>
        /// Геттер для _isDay5
        /// </summary>
        public bool IsFifthDay => _isDay5;
        
        /// <summary>
        /// Метод в котором выставляются цвета и какие элеметны отображаются в ячейке дня
        /// </summary>
        /// <param name="state"></param>
        public void SetupByState(DailyRewardState state)
        {
            // Every state sets the same set of elements, so a reused cell never keeps values from
            // its previous state.
            switch (state)
            {
                case DailyRewardState.ReadyToCollect:
                    _neonImage.enabled = true;
                    _backImage.enabled = true;
                    _backImage.color = Color.white;
                    _backGradient.enabled = true;
                    _dayNumberText.color = _dayNumberReadyToCollectColor;
                    _trapeziumImage.enabled = true;
                    _frameImage.color = _readyToCollectFrameColor;
                    
                    // The day-5 cell has no per-reward coin position, count or check changes, so
                    // those are only switched for normal days.
                    if (!_isDay5)
                    {
                        _coinImage.transform.localPosition = _coinPos;
                        _rewardCountText.enabled = true;
                        _checkImage.enabled = false;
                    }
                    break;
                case DailyRewardState.Blocked:
                    _neonImage.enabled = false;
                    // The day-5 cell has no back image or trapezium, so they stay hidden for it
                    // while blocked.
                    _backImage.enabled = !_isDay5;
                    _backImage.color = _backImageColor;
                    _backGradient.enabled = false;
                    // Inactive days show the day number in white at half transparency.
                    _dayNumberText.color = new Color(1, 1, 1, .5f);
                    _trapeziumImage.enabled = !_isDay5;
                    _frameImage.color = _frameColor;
                    
                    if (!_isDay5)
                    {
                        _coinImage.transform.localPosition = _coinPos;
                        _rewardCountText.enabled = true;
                        _checkImage.enabled = false;
                    }

                    break;
                case DailyRewardState.Collected:
                    _neonImage.enabled = false;
                    _backImage.enabled = false;
                    _backImage.color = _backImageColor;
                    _backGradient.enabled = false;
                    _dayNumberText.color = new Color(1, 1, 1, .5f);
                    _trapeziumImage.enabled = false;
                    _frameImage.color = _frameColor;
                    
                    if (!_isDay5)
                    {
                        // A collected reward moves the coin to its collected position, hides the
                        // count and shows the check.
                        _coinImage.transform.localPosition = _coinPosWhenCollected;
                        _rewardCountText.enabled = false;
                        _checkImage.enabled = true;
                    }

                    break;
                default:
                    // A new DailyRewardState value must be handled here, or the cell throws.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
