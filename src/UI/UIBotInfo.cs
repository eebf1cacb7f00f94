using SyvaNix.WelraTro.Components;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
    /// <summary>
    /// A HUD marker for another player: its name and points, placed on the screen edge in its
    /// direction from the local player and kept below the top panel.
    /// </summary>
    public class UIBotInfo : MonoBehaviour
    {
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _pointsText;
        [SerializeField] private float _edgeDistance = 400f;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public void BindingInfo(PlayerInfoComponent info, Transform target, float offset)
        {
            _disposables.Clear();
            info.Name.SubscribeToText(_nameText).AddTo(_disposables);
            info.Points.SubscribeToText(_pointsText).AddTo(_disposables);
            info.IsAlive.Subscribe(gameObject.SetActive).AddTo(_disposables);
            Observable.EveryUpdate().Subscribe(_ =>
            {
                if (info == null || target == null) return;
                var direction = (info.transform.position - target.position).GetXZ().normalized;
                var position = direction * _edgeDistance;
                position.y = Mathf.Min(position.y, _edgeDistance - offset);
                ((RectTransform)transform).anchoredPosition = position;
            }).AddTo(_disposables);
        }

        private void OnDestroy()
        {
            _disposables.Dispose();
        }
    }
}
