/*
 * Sizes the dotted strip under the player name so it spans the name plus the crest in whole
 * repeats of the dot sprite, up to _maxWidth.
 */
namespace SyvaNix.WelraTro.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class UIMainPlayerArea : MonoBehaviour
    {
        [SerializeField] private Text _nameText;
        [SerializeField] private RectTransform _crestTransform;
        [SerializeField] private RectTransform _dotsTransform;
        [SerializeField] private Image _dotImage;
        [SerializeField] private float _maxWidth = 600;

        private float _dotsWidth;
        private float _spriteX;

        public void SetWidthByNameLength()
        {
            float nameWidth = _nameText.preferredWidth;
            // One dot tile's width in pixels: the sprite's bounds width in units times its pixels
            // per unit.
            _spriteX = _dotImage.sprite.bounds.size.x * _dotImage.sprite.pixelsPerUnit;
            float modwidth = nameWidth % _spriteX;
            // Example: a name width of 250 and a tile of 16 give 240. Adding a crest width of 50
            // gives 290, and GetClosestMultiple rounds that up to 304.
            _dotsWidth = Mathf.FloorToInt(nameWidth - modwidth);
            _dotsWidth += _crestTransform.sizeDelta.x;
            _dotsWidth = GetClosestMultiple();

            if (_dotsWidth > _maxWidth)
            {
                // The cap is applied after rounding, so a capped width need not be a whole number
                // of tiles.
                _dotsWidth = _maxWidth;
            }

            _dotsTransform.sizeDelta = new Vector2(_dotsWidth, _dotsTransform.sizeDelta.y);
        }

        private float GetClosestMultiple()
        {
            var remainder = Mathf.FloorToInt(_dotsWidth % _spriteX);
            if (remainder == 0)
                return _dotsWidth;
            // For widths above -1 this rounds up to the next multiple: 290 has remainder 2, so it
            // gains 16 - 2 = 14.
            return _dotsWidth + (_dotsWidth > -1 ? _spriteX - remainder : -remainder);
        }
    }
}
