/*
 * Lets the player pick a crest from a paged grid and rename themselves, then saves a changed name
 * when the menu hides. Showing the menu fills the grid from the store catalog, then sets the
 * current crest icon and caches the stored name. Hiding it returns the crest tiles to the pool
 * and, only when an edit was accepted, writes the name locally and sends it to PlayFab.
 * Input-field events drive the editing state: focus shows the rules text and the check sprite, and
 * ending the edit restores the pen sprite and runs the name correction that sets _nickEdited and
 * _playerName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SyvaNix.WelraTro.Cloud;
using SyvaNix.WelraTro.Data;
using SyvaNix.WelraTro.Items;
using SyvaNix.WelraTro.Managers;
using SyvaNix.WelraTro.Systems;
using I2.Loc;
using Lean.Pool;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
  public class UIPlayerEditorMenu : UIBase
  {
    [SerializeField] private ScrollRect              _scrollRect;
    [SerializeField] private GridLayoutGroup         _gridLayoutGroup;
    [SerializeField] private Image                   _currentCrestImage;
    [SerializeField] private UICrestItem             _uiCrestPrefab;
    [SerializeField] private InputField              _playerNameInputField;
    [SerializeField] private Image                   _inputFieldImage;
    [SerializeField] private Sprite                  _penSprite;
    [SerializeField] private Sprite                  _checkSprite;
    [SerializeField] private Text                    _namingRulesText;
    [SerializeField] private Text                    _internetStatusText;
    [SerializeField] private UIGridHorizontalScrollSnap _gridSnap;
    [SerializeField] private GameObject              _arrowsHolderGo;
    [SerializeField] private GameObject              _togglesHolderGo;

    /// <summary>
    /// Localized rule texts loaded in OnEnable; ShowNamingRules shows the first while fewer than 3
    /// characters are typed, otherwise the second.
    /// </summary>
    private string   _firstNamingRule;
    private string   _secondNamingRule;
    /// <summary>
    /// Corrected name from NameCorrection, written out in OnHideEnd only while _nickEdited is true.
    /// </summary>
    private string   _playerName;
    private bool     _nickEdited;
    /// <summary>
    /// Tiles spawned from LeanPool by FillGrid, kept so ClearUICrestItems can despawn each one; the
    /// same list is handed to the grid snap.
    /// </summary>
    private readonly List<UICrestItem> _uiCrestItems = new List<UICrestItem>();
    private readonly CompositeDisposable _lifeTimeDisposables = new CompositeDisposable();
    private CUserDataManager _userData;
    private BoolReactiveProperty _inputFieldIsFocused;


    private void Start()
    {
      // Caps typing at 12 characters, matching the truncation in NameCorrection; names shorter
      // than 3 are padded there instead.
      _playerNameInputField.characterLimit = 12;
      _playerNameInputField.contentType    = InputField.ContentType.Alphanumeric;
    }

    private async void OnEnable()
    {
      // Subscriptions are made before the await below, so they are live while the user data is
      // still resolving; OnDisable clears them and the next enable subscribes again.
      _playerNameInputField.OnEndEditAsObservable().Subscribe(_ => OnEndEditPlayerName()).AddTo(_lifeTimeDisposables);
      _playerNameInputField.OnValueChangedAsObservable().Subscribe(ShowNamingRules).AddTo(_lifeTimeDisposables);
      // Polled each frame rather than driven by an event: while the field has focus and its image
      // is on, the check sprite and rules text are shown, and OnEndEditPlayerName switches them
      // back.
      Observable.EveryUpdate().Where(_ => _playerNameInputField.isFocused == true && _inputFieldImage.enabled == true).Subscribe(_ =>
      {
        _inputFieldImage.sprite         = _checkSprite;
        _namingRulesText.enabled        = true;
      }).AddTo(_lifeTimeDisposables);

      _userData = await App.Common.ResolveAsync<CUserDataManager>();
      _playerNameInputField.text = _userData.PlayerName.Value;

      _firstNamingRule  = LocalizationManager.GetTranslation("Лист1/STR_MIN_CHAR");
      _secondNamingRule = LocalizationManager.GetTranslation("Лист1/STR_MAX_CHAR");
    }

    private void OnDisable()
    {
      // Clear disposes every subscription but leaves the container usable, so OnEnable can add new
      // ones next time.
      _lifeTimeDisposables.Clear();
    }

    protected override Task OnShowBegin()
    {
      FillGrid();
      // Resets the scroll to its left end; the grid may still be filling, because FillGrid is
      // async void and returns to here at its first await.
      _scrollRect.horizontalNormalizedPosition = 0;
      return Task.CompletedTask;
    }

    protected override Task OnShowEnd()
    {
      SetCurrentCrest();
      // Each show starts from the stored name; NameCorrection overwrites it only when an edit
      // differs.
      _playerName = _userData.PlayerName.Value;
      return Task.CompletedTask;
    }

    protected override Task OnHideBegin()
    {
      ClearUICrestItems();
      return Task.CompletedTask;
    }

    protected override Task OnHideEnd()
    {
      if (_nickEdited == false)
        return Task.CompletedTask;

      // The stored copy goes through App.Miscellaneous.CorrectPlayerName, while PlayFab receives
      // _playerName as NameCorrection left it.
      _userData.PlayerName.Value = App.Miscellaneous.CorrectPlayerName(_playerName);
      _userData.SaveUserData.Execute();
      App.Common.Resolve<CPlayFabManager>().Account.UpdatePlayerName.Execute(_playerName);
      // Reset so the next hide saves nothing unless another edit is accepted.
      _nickEdited = false;
      return Task.CompletedTask;
    }

    private void OnEndEditPlayerName()
    {
      _inputFieldImage.sprite  = _penSprite;
      _namingRulesText.enabled = false;
      NameCorrection();
    }

    private async void FillGrid()
    {
      var network   = App.Common.Resolve<CNetworkManager>();
      var playFab   = App.Common.Resolve<CPlayFabManager>();
      // Offline or not logged in: the status text replaces the arrows and toggles, and no tiles
      // are spawned.
      if (network.InternetStatus.Value != NetworkManager.InternetStatus.Connected || playFab.IsLogged == false) 
      {
        _internetStatusText.enabled = true;
        _arrowsHolderGo.SetActive(false);
        _togglesHolderGo.SetActive(false);
        return;
      }

      _arrowsHolderGo.SetActive(true);
      _togglesHolderGo.SetActive(true);
      _internetStatusText.enabled = false;
      
      // The loading popup appears only when the catalog is not ready, yet ClosePopup runs in both
      // cases once the flag turns true.
      if(playFab.Store.CatalogIsInitialized.Value == false)
        UIManager.ShowPopup.Execute(PopupType.LoadingProcess);

      await playFab.Store.CatalogIsInitialized.Where(i => i == true).First();
      UIManager.ClosePopup.Execute();
      
      // Only catalog entries with ItemClass "CrestItem" become tiles, each wrapped in a CrestItem
      // and ordered by SortingOrder.
      var crestPrevocies = playFab.Store.CatalogItems.Value.FindAll(c => c.ItemClass == "CrestItem");
      var crestItems = new List<CrestItem>();

      foreach (var crestPreview in crestPrevocies)
      {
        var crestItem = new CrestItem();
        crestItem.Init(crestPreview);
        crestItems.Add(crestItem);
      }

      var sortedCrestItemList   = crestItems.OrderBy(c => c.SortingOrder).ToList();
      var itemInstanceDataList  = SaveSystem.LoadItemInstances();
      var spawnCount            = 0;
      
      foreach (var crestItem in sortedCrestItemList)
      {
        // The crest with id "C09" is listed only when the inventory holds it.
        if (crestItem.Id == "C09" && playFab.UserInventory.Items.Exists(i => i.ItemId == "C09") == false) continue;

        // Any other crest is listed if it has a mission, a nonzero price or comes from a box, or
        // if the player already owns it.
        if (crestItem.Mission != null || crestItem.Price != 0 || crestItem.FromBox || playFab.UserInventory.Items.Exists(i => i.ItemId == crestItem.Id))
        {
          var uiCrestItem = LeanPool.Spawn(_uiCrestPrefab, Vector3.zero, Quaternion.identity, _scrollRect.content);
          _uiCrestItems.Add(uiCrestItem);
          var itemInstanceData = itemInstanceDataList.Find(c => c.ItemId == crestItem.Id);
          // The new tag shows when no saved instance exists for the crest or the saved one was
          // never marked as viewed.
          var needToShowNewTag = itemInstanceData == null || itemInstanceData.WasViewedByPlayer == false;

          uiCrestItem.Init(crestItem, needToShowNewTag);
          spawnCount++;
        }
      }
      
      // Counts every child of the grid's transform. Example: 10 children give ceil(10 / 3.0) = 4,
      // which GetConstraintCount raises to the next multiple of 3, namely 6; 9 children give 3,
      // which stays 3.
      _gridLayoutGroup.constraintCount = Mathf.CeilToInt(_gridLayoutGroup.transform.childCount / 3.0f);
      _gridLayoutGroup.constraintCount = GetConstraintCount(_gridLayoutGroup.constraintCount, 3);
      
      _gridSnap.Init(_uiCrestItems);
    }

    /// <summary>
    /// Undoes FillGrid: each tracked tile goes back to LeanPool, and the list is emptied before the
    /// next show refills it.
    /// </summary>
    private void ClearUICrestItems()
    {
      foreach (var uiCrestItem in _uiCrestItems)
        LeanPool.Despawn(uiCrestItem);
      _uiCrestItems.Clear();
      _gridSnap.DeInit();
    }

    private async void SetCurrentCrest()
    {
      var main        = await App.Common.ResolveAsync<CMain>();
      // Finds the crest whose crestId equals the user's CrestID in the items data held by CMain.
      var crestData   = main.ItemsData.Value.crests.Find(c => c.crestId == _userData.CrestID.Value);
      _currentCrestImage.sprite = crestData.crestIcon;
    }
    
    private void ShowNamingRules(string text)
    {
      // Runs on every change to the field text: "ab" shows the first rule and "abc" shows the
      // second.
      _namingRulesText.text = text.Length < 3 ? _firstNamingRule : _secondNamingRule;
    }

    private void NameCorrection()
    {
      // An unchanged name clears the edited flag, so nothing is saved on hide.
      if (_playerNameInputField.text == _userData.PlayerName.Value)
      {
        _nickEdited = false;
        return;
      }

      // An emptied field is refilled with the stored name, and _nickEdited keeps its current
      // value.
      if (string.IsNullOrEmpty(_playerNameInputField.text))
      {
        Debug.LogWarning("Name can't be is empty!");
        _playerName                  = _userData.PlayerName.Value;
        _playerNameInputField.text   = _playerName;
        return;
      }

      var textLength = _playerNameInputField.text.Length;

      // Short names are padded with underscores to 3 characters and long ones are cut to 12, so
      // "A" becomes "A__" and "Al" becomes "Al_".
      switch (textLength)
      {
        case 1:
          _playerName = $"{ _playerNameInputField.text }{ "__" }";
          break;
        case 2:
          _playerName = $"{ _playerNameInputField.text }{ "_" }";
          break;
        default:
          _playerName        = textLength > 12 ? _playerNameInputField.text.Substring(0, 12) : _playerNameInputField.text;
          break;
      }

      _nickEdited = true;
    }

    /// <summary>
    /// Returns the smallest multiple of step that is at least value, for positive value and step.
    /// Example: value=4, step=3: number=-4, remainder=-1, so number becomes -3, then 3, which is
    /// below 4, so 6.
    /// </summary>
    private int GetConstraintCount(int value, int step)
    {
      var number    = -value;
      var remainder = number % step;

      if (remainder != 0)
      {
        number += number > -1 ? step - remainder : -remainder;
      }

      number = Mathf.Abs(number);

      if (number < value)
      {
        number += step;
      }

      return number;
    }
  }
}
