/*
 * Runs the game, menu and UI cameras through the CCameraManager contract, whose commands are
 * inputs and whose properties publish the cameras and the match-end screenshot. On enable,
 * CameraManager subscribes to the commands, publishes its serialized cameras and registers the
 * contract; OnDisable disposes all of this. Switching to the game or menu camera deactivates the
 * other one's GameObject. A screenshot request only sets a flag, and the next LateUpdate renders
 * the game camera off-screen, blurs the image and publishes it as a Sprite.
 */
using System;
using SyvaNix.WelraTro.Components;
using Common;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
    public class CCameraManager : Contract<CCameraManager>
    {
        [Input]
        public readonly ReactiveCommand<Transform> SetGameCamera = new ReactiveCommand<Transform>();

        [Input]
        public readonly ReactiveCommand SetMenuCamera = new ReactiveCommand();

        [Input]
        public readonly ReactiveCommand<Transform> SetTargetForOrbit = new ReactiveCommand<Transform>();

        [Output]
        public readonly ReactiveProperty<GameCamera> GameCamera = new ReactiveProperty<GameCamera>();

        [Output]
        public readonly ReactiveProperty<MenuCamera> MenuCamera = new ReactiveProperty<MenuCamera>();

        [Output]
        public readonly ReactiveProperty<Camera> UICamera = new ReactiveProperty<Camera>();

        /// <summary>
        /// Executing this only sets a flag; the capture happens in a later LateUpdate and arrives
        /// through MatchEndedScreenshot.
        /// </summary>
        [Input] public readonly ReactiveCommand TakeMatchEndedScreenshot = new ReactiveCommand();
        [Output] public readonly ReactiveProperty<Sprite> MatchEndedScreenshot = new ReactiveProperty<Sprite>();
    }

    public class CameraManager : MonoBehaviour
    {
        [SerializeField] private GameCamera _gameCamera;
        [SerializeField] private MenuCamera _menuCamera;
        [SerializeField] private Camera _uiCamera;
        [SerializeField] private Material _blurMaterial;

        private CCameraManager _contract;
        private readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        /// <summary>
        /// Connects the screenshot command to the per-frame LateUpdate check; it stays true until
        /// TakeScreenshot finishes.
        /// </summary>
        private bool _takeScreenshot;

        private void OnEnable()
        {
            _contract = this.Get<CCameraManager>();
            _contract.SetGameCamera.Subscribe(SetGameCamera).AddTo(_lifetimeDisposables);
            _contract.SetMenuCamera.Subscribe(_ => SetMenuCamera()).AddTo(_lifetimeDisposables);
            _contract.SetTargetForOrbit.Subscribe(SetTargetForOrbit).AddTo(_lifetimeDisposables);
            _contract.GameCamera.Value = _gameCamera;
            _contract.MenuCamera.Value = _menuCamera;

            _contract.TakeMatchEndedScreenshot.Subscribe(_ => _takeScreenshot = true).AddTo(_lifetimeDisposables);
            // The check runs every frame, but TakeScreenshot only runs on frames after a request.
            Observable.EveryLateUpdate().Where(_ => _takeScreenshot).Subscribe(_ => TakeScreenshot())
                .AddTo(_lifetimeDisposables);

            _contract.UICamera.Value = _uiCamera;
            // The handle returned by Register is disposed with the other subscriptions on disable.
            App.Common.Register(_contract).AddTo(_lifetimeDisposables);
        }

        private void OnDisable()
        {
            _lifetimeDisposables.Clear();
        }

        private void SetGameCamera(Transform target)
        {
            _menuCamera.gameObject.SetActive(false);
            _gameCamera.Init(target);
        }

        private void SetMenuCamera()
        {
            _gameCamera.gameObject.SetActive(false);
            _menuCamera.Init();
            // Runs as async void, so the UI camera is bound only once CUIManager resolves, which
            // may be after SetMenuCamera returns.
            BindUICamera();
        }

        private void SetTargetForOrbit(Transform target)
        {
            _menuCamera.SetTargetForOrbit(target);
        }

        private async void BindUICamera()
        {
            var uIManager = await App.Common.ResolveAsync<CUIManager>();
            uIManager.BindCamera.Execute(_uiCamera);
        }

        private void TakeScreenshot()
        {
            // The texture matches the screen size and has a 24-bit depth buffer; pointing the
            // camera at it makes Render draw there instead of to the screen.
            var renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            _gameCamera.Cam.targetTexture = renderTexture;
            var screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            _gameCamera.Cam.Render();
            // ReadPixels copies from the active render texture, so the blurred result must be
            // active when it runs.
            RenderTexture.active = renderTexture;
            renderTexture = Blur(renderTexture, 8);
            screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            screenshot.Apply();
            // Resetting targetTexture sends the camera's output back to the screen; the render
            // texture is then destroyed, since its pixels are already in the Texture2D.
            _gameCamera.Cam.targetTexture = null;
            RenderTexture.active = null;
            Destroy(renderTexture);

            // The sprite covers the whole texture, with its pivot at the center.
            _contract.MatchEndedScreenshot.Value = Sprite.Create(screenshot,
                new Rect(0f, 0f, screenshot.width, screenshot.height), new Vector2(0.5f, 0.5f));
            // Clearing the flag limits the capture to one per request.
            _takeScreenshot = false;
        }

        /// <summary>
        /// Formats a path under Application.dataPath, such as screen_1920x1080_ followed by a
        /// timestamp and .png.
        /// </summary>
        private string ScreenShotName(int width, int height)
        {
            return string.Format("{0}/screen_{1}x{2}_{3:yyyy-MM-dd_HH-mm-ss}.png",
                Application.dataPath, width, height, DateTime.Now);
        }

        /// <summary>
        /// Blurs the source in place and returns it. Each iteration blits the source to a pooled
        /// temporary texture and back, both through a copy of the blur material, so 8 iterations
        /// give 16 passes. The temporary texture is released and the material copy destroyed
        /// afterwards.
        /// </summary>
        private RenderTexture Blur(RenderTexture source, int iterations)
        {
            var renderTexture = source;
            
            var mat = new Material(_blurMaterial);
            var temp = RenderTexture.GetTemporary(source.width, source.height);
            for (var i = 0; i < iterations; i++)
            {
                Graphics.SetRenderTarget(temp);
                GL.Clear(true, true, Color.black);
                Graphics.Blit(renderTexture, temp, mat);

                Graphics.SetRenderTarget(renderTexture);
                GL.Clear(true, true, Color.black);
                Graphics.Blit(temp, renderTexture, mat);
            }

            RenderTexture.ReleaseTemporary(temp);
            Destroy(mat);
            
            return renderTexture;
        }
    }
}
