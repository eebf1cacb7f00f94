/*
 * Draws a canvas above a player showing name, level, crest, a progress bar and popup point texts.
 * Every frame OnUpdate tilts the canvas to the level's camera angle, eases its scale toward a
 * target and lifts it above the skin by the skin's height. SetLevel resets the bar range and the
 * target scale, while OnSetSkin supplies the skin transform and the first-level range. InitAsSelf
 * or InitAsOther picks the mode: the bar and popups appear only for the self player, and the name
 * appears only for others. OnEnable must run before any config-based call.
 */
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.UI;
using Lean.Pool;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.Components
{
    public class PlayerInfoDisplayComponent : MonoBehaviour
    {
        
        [SerializeField] Canvas _playerInfoCanvas;
        [SerializeField] Text _playerNameText;
        /// <summary>
        /// Used with _infoIndentFactor in OnUpdate: height = skinScaleY + indent + skinScaleY ×
        /// factor. Example: scale 2, indent 0.5, factor 0.25 gives 3.
        /// </summary>
        [SerializeField] float _nameTextYIndent;
        [SerializeField] float _infoIndentFactor;
        [SerializeField] Text _levelText;
        [SerializeField] Image _progressBackImage;
        [SerializeField] Image _progressFillImage;
        [SerializeField] Image _crestImage;
        [SerializeField] GameObject _popupTextPrefab;

        [SerializeField] RectTransform _infoPanelRectTrans;
        [SerializeField] RectTransform _progressFrameRectTrans;

        [SerializeField] Transform _popupTextsHolder;
        
        CConfig       _config;
        CPlayerManager _playerManager;
        
        Vector3 _baseCanvasScale;
        Vector3 _targetCanvasScale;
        /// <summary>
        /// _pointsStarted and _pointsDelta set the bar's start and span. _lastPoints is the total
        /// at the last popup, used for popup differences and to redraw the bar after a level
        /// change.
        /// </summary>
        int     _pointsForNextLvl;
        int     _pointsDelta;
        int _pointsStarted;
        int     _lastPoints;
        
        
        readonly CompositeDisposable _lifetimeDisposables = new CompositeDisposable();
        
        Transform _skinTransform;
        int       _level;
        bool IsSelf { get; set; }

        private void OnEnable() {
            // Base scale is captured on each enable (OnDisable puts the canvas back to it) and later
            // multiplied by the level's camera distance coefficient.
            _baseCanvasScale = _playerInfoCanvas.transform.localScale;

            _config         = App.Common.Resolve<CConfig>();
            _playerManager = App.Common.Resolve<CPlayerManager>();
            
            // Kept in _lifetimeDisposables, so disabling stops the per-frame update and each
            // enable starts a new one.
            Observable.EveryUpdate().Subscribe( _ => OnUpdate() ).AddTo( _lifetimeDisposables );
            // Reset on every enable, so the first popup shows the whole current total as its
            // difference.
            _lastPoints = 0;

        }

        private void OnDisable() {
            _lifetimeDisposables.Clear();
            _playerInfoCanvas.transform.localScale = _baseCanvasScale;
        }

        /// <summary>
        /// IsSelf also gates ShowProgress, ShowPopupText, SetName and the max-level statistic.
        /// </summary>
        public void InitAsSelf() {
            IsSelf                  = true;
            _progressBackImage.enabled = true;
            _progressFillImage.enabled = true;

        }

        public void InitAsOther() {
            IsSelf                  = false;
            _progressBackImage.enabled = false;
            _progressFillImage.enabled = false;
        }

        void SetPointsForFirstLvlUp() {
            _pointsStarted    = 0;
            // Before the first level-up the bar runs from 0 to the points of the next level entry.
            _pointsForNextLvl = _config.Core.PlayersConfig.Levels[_level + 1].Points;
            _pointsDelta      = _pointsForNextLvl;
        }

        /// <summary>
        /// The level is a zero-based index into the Levels config, so level 0 shows "1".
        /// </summary>
        public void SetLevel( int level, float newSize ) {
            _level = level;
            _levelText.text = ( level + 1 ).ToString();

            // The last level has no next entry, so the bar is hidden and, for the self player, a
            // max-level statistic is sent instead.
            if( level < _config.Core.PlayersConfig.Levels.Length - 1 ) {
                // Example: Levels[2].Points 100 and Levels[3].Points 250 give start 100 and span
                // 150.
                SetPointsToNextLevel( _config.Core.PlayersConfig.Levels[level].Points,
                    _config.Core.PlayersConfig.Levels[level + 1].Points );
                // SetPointsToNextLevel zeroed the fill, so the bar is redrawn from the last popup
                // total.
                ShowProgress( _lastPoints );
            } else {
                SetPointsToNextLevel( 0, 0, true );
                
                var playFabManager = App.Common.Resolve<CPlayFabManager>();
                if( IsSelf )
                    playFabManager.Statistics.UpdateStatValue( StatisticNameEnum.Total_ReachMaxLevel, 1 );
            }

            // Only the target changes here, and OnUpdate moves the actual scale toward it.
            SetSize( newSize );
        }

        public void OnSetSkin( SkinComponent skin ) {
            _skinTransform = skin.transform;

            SetPointsForFirstLvlUp();
        }

        public void SetAlive() {
            _playerInfoCanvas.gameObject.SetActive( true );
        }

        public void SetDead() {
            // GetComponentsInChildren includes the holder's own Transform, hence the skip, so only
            // pooled popups are despawned.
            foreach( var c in _popupTextsHolder.GetComponentsInChildren<Transform>() ) {
                if( c != _popupTextsHolder ) {
                    LeanPool.Despawn( c.gameObject, 0f );
                }
            }

            _playerInfoCanvas.gameObject.SetActive( false );
        }

        void SetPointsToNextLevel( int currentLvlPoints, int nextLvlPoints, bool maxLvl = false ) {
            // The max-level path hides the bar and leaves the range fields unchanged.
            if( maxLvl ) {
                _progressBackImage.enabled = false;
                _progressFillImage.enabled = false;
                return;
            }

            _pointsForNextLvl = nextLvlPoints;
            _pointsStarted    = currentLvlPoints;
            _pointsDelta      = _pointsForNextLvl - currentLvlPoints;

            _progressFillImage.fillAmount = 0f;
        }


        public void ShowProgress( int points ) {
            if( IsSelf == false )
                return;

            if( _progressFillImage.enabled == false )
                return;

            var pointsDiff = points - _pointsStarted;

            if( pointsDiff < 0 )
                pointsDiff = 0;

            // Example: start 100, span 150, points 175 gives 75 / 150 = 0.5 fill; points below the
            // start give 0. Unity clamps fillAmount to 0–1.
            var ratio = pointsDiff * 100f / _pointsDelta;
            _progressFillImage.fillAmount = ratio / 100f;
        }

        public void ShowPopupText( int points ) {
            if( IsSelf == false )
                return;

            // On early returns _lastPoints is not updated, so the next popup's difference covers
            // the skipped gains.
            if( points == 0 )
                return;

            if( !_playerInfoCanvas.gameObject.activeInHierarchy )
                return;


            // Example: last total 40 and new total 55 give a difference of 15.
            int diff = points - _lastPoints;
            LeanPool.Spawn( _popupTextPrefab, Vector3.zero, Quaternion.identity, _popupTextsHolder ).GetComponent<UIPopupText>().ShowPointsDiff( diff );
            _lastPoints = points;
        }
        
        /// <summary>
        /// After the name changes, the panel widths are recomputed from the text's preferred width.
        /// </summary>
        public void SetName( string playerName )
        {
            if (!IsSelf)
            {
                _playerNameText.enabled = true;
                _playerNameText.text = playerName;
                
                SetSizeInfoElements();
            }
        }
  
        public void SetCrest( string crestId ) {
            _crestImage.sprite = App.Common.Resolve<CMain>().ItemsData.Value.GetCrestSpriteById( crestId );
        }

        void SetSizeInfoElements() {
            float nameWidth = _playerNameText.preferredWidth;

            var crestRect = (RectTransform)_crestImage.transform;
            var levelRect = (RectTransform)_levelText.transform;

            // Each width is twice the anchored x offset, as a margin on both sides, plus the
            // element's width; the level adds 10 more. Example: name 120, crest 5/40 → 50, level
            // 4/30 → 48 gives a panel of 218 and a frame of 168 without the crest.
            float crestWidth      = crestRect.anchoredPosition.x * 2f + crestRect.sizeDelta.x;
            float lvlWidth        = levelRect.anchoredPosition.x * 2f + levelRect.sizeDelta.x + 10f;

            _infoPanelRectTrans.sizeDelta     = new Vector2 (  nameWidth + crestWidth + lvlWidth, _infoPanelRectTrans.sizeDelta.y );
            _progressFrameRectTrans.sizeDelta = new Vector2(  nameWidth + lvlWidth, _progressFrameRectTrans.sizeDelta.y );
        }

        void SetSize( float size, bool tweening = true ) {
            // Scales by the self player's level coefficient, not this player's, so every info
            // canvas follows the self player's camera distance.
            _targetCanvasScale = _baseCanvasScale * _config.Core.PlayersConfig.Levels[_playerManager.SelfPlayer.Value.Level.Value].CameraDistanceCoeff;
        }

        void OnUpdate() {
            // Indexed by this player's _level, so the tilt follows each player's own level.
            var lvlData = _config.Core.PlayersConfig.Levels[_level];

            _playerInfoCanvas.transform.rotation = Quaternion.Euler( lvlData.CameraAngle, 0f, 0f );
            _playerInfoCanvas.transform.localScale =
                Vector3.Lerp( _playerInfoCanvas.transform.localScale,
                    _targetCanvasScale, _config.View.PlayerInfoCanvasLerpSpeed * Time.deltaTime );
            
            // Skipped until OnSetSkin supplies a skin transform.
            if( _skinTransform != null ) {
                _playerInfoCanvas.transform.localPosition = new Vector3( _playerInfoCanvas.transform.localPosition.x, 
                    _skinTransform.localScale.y + _nameTextYIndent + _skinTransform.localScale.y * _infoIndentFactor, 
                    _playerInfoCanvas.transform.localPosition.z );
            }
        }
    }
}
