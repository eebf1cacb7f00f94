using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// Pulses the Image alpha down to zero and back for as long as the object is enabled.
    /// </summary>
    public class UIGlowFromAlpha : MonoBehaviour
    {
        [SerializeField] private float _duration = 1f;

        private Image _image;
        private float _alpha;
        private Tween _glowTween;

        private void OnEnable()
        {
            if (_image == null)
            {
                _image = GetComponent<Image>();
                _alpha = _image.color.a;
            }
            // The alpha a disable left partway is set back, so the pulse spans the whole range.
            var color = _image.color;
            color.a = _alpha;
            _image.color = color;
            // With Yoyo loops one half-cycle lasts _duration, so a full fade out and in takes 2 ×
            // _duration.
            _glowTween = _image.DOFade(0f, _duration).SetLoops(int.MaxValue, LoopType.Yoyo);
            _glowTween.Play();
        }

        private void OnDisable()
        {
            // The tween is killed on disable, and OnEnable builds a new one from the first alpha.
            _glowTween.Kill(false);
        }

        public void RestartGlow()
        {
            _glowTween.Play();
        }
    }
}
