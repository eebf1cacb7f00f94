/*
 * Shows one of five popup panels and wires its buttons to callbacks supplied by the caller.
 * InitPopup turns on the panel for the given PopupType and subscribes the matching buttons. Each
 * button runs its PopupData action, if one is set, and then asks UIManager to close the popup.
 * Button subscriptions last only until the popup finishes hiding or is disabled, and every panel
 * is switched off at hide end, so the next InitPopup starts from a blank popup.
 */
using System;
using SyvaNix.WelraTro.Systems;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace SyvaNix.WelraTro.UI
{
  /// <summary>
  /// Callbacks and texts for one popup; an action left null is skipped when its button is pressed.
  /// </summary>
  public class PopupData
  {
    public Action okButtonAction;
    public Action yesButtonAction;
    public Action noButtonAction;
    public string choiceMessage;
    public string informationMessage;

    public PopupData()
    {
      okButtonAction = null;
      yesButtonAction = null;
      noButtonAction = null;
      // informationMessage is not set here and stays null unless the caller fills it.
      choiceMessage = String.Empty;
      
    }
  }

  public class UIPopup : UIBase
  {
    [SerializeField] private GameObject _informationModule;
    [SerializeField] private GameObject _choiceModule;
    [SerializeField] private GameObject _warningModule;
    [SerializeField] private GameObject _errorModule;
    [SerializeField] private GameObject _loadingModule;

    [Header("Component references")]
    [SerializeField] private Button _okButton;
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;
    [SerializeField] private Text _choiceMessageText;
    [SerializeField] private Text _infomationText;

    private readonly CompositeDisposable _showTimeDisposables = new CompositeDisposable();

    private void OnDisable()
    {
      _showTimeDisposables.Clear();
    }

    protected override System.Threading.Tasks.Task OnHideEnd()
    {
      _informationModule.SetActive(false);
      _choiceModule.SetActive(false);
      _warningModule.SetActive(false);
      _errorModule.SetActive(false);
      _loadingModule.SetActive(false);
      
      _showTimeDisposables.Clear();
      return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// A null pData leaves the message texts null and gives the buttons no action beyond closing
    /// the popup.
    /// </summary>
    public void InitPopup(PopupType pType, PopupData pData = null)
    {
      switch (pType)
      {
        case PopupType.Information:
          _informationModule.SetActive(true);
          _infomationText.text = pData?.informationMessage;

          _okButton.OnClickAsObservable().Subscribe(_ => { OnOkButtonClick(pData?.okButtonAction); })
              .AddTo(_showTimeDisposables);
          break;
        case PopupType.Choice:
          _choiceModule.SetActive(true);
          _choiceMessageText.text = pData?.choiceMessage;

          _yesButton.OnClickAsObservable().Subscribe(_ => { OnYesButtonClick(pData?.yesButtonAction); })
              .AddTo(_showTimeDisposables);

          _noButton.OnClickAsObservable().Subscribe(_ => { OnNoButtonClick(pData?.noButtonAction); })
              .AddTo(_showTimeDisposables);
          break;
        case PopupType.Warning:
          _warningModule.SetActive(true);

          // Warning and error reuse the OK button of the information panel, and no text from pData
          // is set for them.
          _okButton.OnClickAsObservable().Subscribe(_ => { OnOkButtonClick(pData?.okButtonAction); })
              .AddTo(_showTimeDisposables);
          break;
        case PopupType.Error:
          _errorModule.SetActive(true);
          
          _okButton.OnClickAsObservable().Subscribe(_ => { OnOkButtonClick(pData?.okButtonAction); })
            .AddTo(_showTimeDisposables);
          break;
        case PopupType.LoadingProcess:
          // No button is wired here, so this panel stays until some other code runs
          // UIManager.ClosePopup, as FillGrid in the player editor does.
          _loadingModule.SetActive(true);
          break;
        default:
          // Any PopupType not handled above throws.
          throw new ArgumentOutOfRangeException();
      }
    }

    private void OnOkButtonClick(Action okAction = null)
    {
      // Runs the caller's action, if any, before closing, so the action can still act while the
      // popup is up.
      okAction?.Invoke();
      UIManager.ClosePopup.Execute();
    }

    private void OnYesButtonClick(Action yesAction = null)
    {
      yesAction?.Invoke();
      UIManager.ClosePopup.Execute();
    }

    private void OnNoButtonClick(Action noAction = null)
    {
      noAction?.Invoke();
      UIManager.ClosePopup.Execute();
    }
  }
}
