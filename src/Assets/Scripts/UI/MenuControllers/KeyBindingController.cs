/*
 * Lets the player rebind one keyboard action of the RTS camera action set by clicking its row.
 * RefreshValueDisplay must run first, because it looks up the action by InControlActionName and
 * installs the listen options. A click then starts listening, and a shared flag on
 * OptionsMenuController lets only one row listen at a time. Escape cancels; an accepted key is
 * added, the oldest binding is removed and SettingsManager.SetControlBindings is called. When
 * listening ends, the row shows the last binding again, hides its highlight and clears the shared
 * flag.
 */
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class KeyBindingController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    #region Private Members
    private PlayerAction _inControlAction;
    private bool _actionInitiated;
    private PlayerActionSet _inControlActionSet;
    private bool _isListening;
    #endregion Private Members



    #region Public Members
    public TextMeshProUGUI BindingValueText;
    public GameObject Background;

    public string InControlActionName;
    #endregion Public Members



    #region Unity Methods
    void Start()
    {
        Background.SetActive(false);
    }
    #endregion Unity Methods



    #region Public Methods
    public void RefreshValueDisplay()
    {
        InitAction();
        // The last binding counts as current, because OnBindingAdded removes the first one and the
        // new key ends up at the end of the list.
        var valueText = _inControlAction.Bindings[_inControlAction.Bindings.Count - 1].Name;
        BindingValueText.text = AddDecorationToValue(valueText);
    }

    public void StartListening()
    {
        // Needs RefreshValueDisplay to have run, since the action is only looked up there.
        _inControlAction.ListenForBinding();
        BindingValueText.text = AddDecorationToValue("Press Key");
        _isListening = true;
        Background.SetActive(true);
        PlaySettingAudio();
    }
    #endregion Public Methods



    #region Private Methods
    private void InitAction()
    {
        _inControlActionSet = InputManager.Instance.RTSCameraInputActionSet;
        _inControlAction = _inControlActionSet.GetPlayerActionByName(InControlActionName);

        // Only plain keyboard keys are accepted; duplicates within the set are allowed and
        // existing ones are not unset, so two actions can share a key.
        _inControlAction.ListenOptions = new BindingListenOptions()
        {
            AllowDuplicateBindingsPerSet = true,
            IncludeControllers = false,
            IncludeKeys = true,
            IncludeModifiersAsFirstClassKeys = false,
            IncludeMouseButtons = false,
            IncludeMouseScrollWheel = false,
            IncludeNonStandardControls = false,
            IncludeUnknownControllers = false,
            UnsetDuplicateBindingsOnSet = false,

            OnBindingFound = OnBindingFound,
            OnBindingEnded = OnBindingEnded,
            OnBindingAdded = OnBindingAdded
        };
        _actionInitiated = true;
    }

    private bool OnBindingFound(PlayerAction action, BindingSource bindingSource)
    {
        // Escape stops listening instead of becoming a binding; returning false rejects the key
        // that was found.
        if (bindingSource == new KeyBindingSource(Key.Escape))
        {
            action.StopListeningForBinding();
            return false;
        }

        return true;
    }

    private void OnBindingAdded(PlayerAction action, BindingSource bindingSource)
    {
        // Drops the oldest binding so the action keeps as many bindings as before, e.g. [W] plus
        // an added Up becomes [Up].
        action.RemoveBindingAt(0);
        SettingsManager.Instance.SetControlBindings();
    }

    private void OnBindingEnded(PlayerAction action)
    {
        // Replaces the "Press Key" prompt with the action's current binding.
        RefreshValueDisplay();
        _isListening = false;
        Background.SetActive(false);
        // Clears the shared flag so other rows accept clicks and hover highlights again.
        OptionsMenuController.Instance.ControlsListeningForBinding = false;
        PlaySettingAudio();
    }

    private string AddDecorationToValue(string rawValue)
    {
        return "[ " + rawValue + " ]";
    }
    #endregion Private Methods



    #region Event Listeners
    public void OnPointerEnter(PointerEventData eventData)
    {
        // While any row is listening, hovering over other rows does not highlight them.
        if (!OptionsMenuController.Instance.ControlsListeningForBinding)
        {
            Background.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // The listening row keeps its highlight when the pointer leaves.
        if (!_isListening)
        {
            Background.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The flag set below blocks clicks on every other row until OnBindingEnded clears it.
        if (!OptionsMenuController.Instance.ControlsListeningForBinding)
        {
            StartListening();
            OptionsMenuController.Instance.ControlsListeningForBinding = true;
        }
    }
    #endregion Event Listeners



    #region Audio
    private void PlaySettingAudio()
    {
        FMODManager.Instance.PlaySound("event:/2D/UI/UI_Hover", Vector3.zero);
    }
    #endregion Audio
}
