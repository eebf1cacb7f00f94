/*
 * Drives a bomb's visuals from the BombInfoComponent on the same object. On enable it shows the
 * model, re-enables both animators, plays or stops the triggered effect as IsTriggeredRx changes,
 * and scrolls the texture of the renderer's second material each frame while the bomb is alive,
 * twice as fast once triggered. Every subscription goes into one CompositeDisposable cleared on
 * disable, so each enable rebuilds them. Explode is called from outside and hides the model behind
 * the explosion effect.
 */
using SyvaNix.WelraTro.Managers;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Components
{
    public class BombViewComponent : MonoBehaviour
    {
        [SerializeField] private GameObject _viewAnchror;
        [SerializeField] private ParticleSystem _explosionEffect;
        [SerializeField] private ParticleSystem _triggeredEffect;
        [SerializeField] private Renderer _renderer;
        [SerializeField] private float _bubblesSpeed;
        [SerializeField] private Animator _animator1;
        [SerializeField] private Animator _animator2;

        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();

        private BombInfoComponent _info;
        private CConfig _config;
        
        private void OnEnable()
        {
            _viewAnchror.SetActive(true);
            _animator1.enabled = true;
            _animator2.enabled = true;
            _info = GetComponent<BombInfoComponent>();
            _triggeredEffect.Stop(true);

            // UniRx reactive properties push their current value on subscribe, so the calm or
            // triggered look is applied at once, not only on the next change.
            _info.IsTriggeredRx.Subscribe((val) =>
            {
                if (val == true)
                {
                    SetTrigerred();
                    return;
                }

                SetCalm();
            }).AddTo(_lifetimeDisposables);

           Observable.EveryUpdate()
                .Where(_=>_info.IsAliveRx.Value==true && _info.IsTriggeredRx.Value==false)
                .Subscribe(_ =>
                {
                    // Indexes the second material, so the renderer needs at least two; with
                    // _bubblesSpeed 0.5 the offset moves 0.5 texture units left per second.
                    _renderer.materials[1].mainTextureOffset += Vector2.left * _bubblesSpeed*Time.deltaTime;
                }).AddTo(_lifetimeDisposables);

            Observable.EveryUpdate()
                .Where(_=>_info.IsAliveRx.Value==true && _info.IsTriggeredRx.Value==true)
                .Subscribe(_ =>
                {
                    _renderer.materials[1].mainTextureOffset += Vector2.left * _bubblesSpeed*Time.deltaTime*2f;
                }).AddTo(_lifetimeDisposables);

            _config = App.Common.Resolve<CConfig>();
            
            ResetEffectRotation();
        }

        private void OnDisable()
        {
            // Clear disposes the subscriptions but leaves the container usable for the next
            // OnEnable, which Dispose would not.
            _lifetimeDisposables.Clear();
        }

        private void SetCalm()
        {
            _triggeredEffect.Stop(true);
        }

        void SetTrigerred()
        {
            _animator1.SetTrigger("Activate");
            _animator2.SetTrigger("Activate");
            _triggeredEffect.Play(true);
        }

        public void Explode()
        {
            _explosionEffect.gameObject.SetActive(true);
            _explosionEffect.Play(true);
            _viewAnchror.SetActive(false);
            _animator1.enabled = false;
            _animator2.enabled = false;
        }

        void ResetEffectRotation()
        {
            if (_explosionEffect==null)
            {
                return;
            }
            
            // Keeps the effect's world X and Z angles and zeroes Y, so (20, 135, 0) becomes (20,
            // 0, 0).
            _explosionEffect.transform.rotation=Quaternion.Euler(_explosionEffect.transform.rotation.eulerAngles.x,0f,_explosionEffect.transform.rotation.eulerAngles.z);
        }
    }
}
