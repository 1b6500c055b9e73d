using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

// Wires the frame-rate controls of the options menu to FrameRateSettings:
//   VSync      - hides itself on platforms without vSync and toggles it on change;
//   with vSync on, the Max Fps value shows the vSync rate and the synced note is shown;
//   Prev/Next  - step the frame-rate cap.
public class FrameRateSettingsUI : MonoBehaviour
{
    [SerializeField] GameObject _vSyncRoot;   // hidden where unsupported
    [SerializeField] Toggle _vSyncToggle;
    [SerializeField] RTLTextMeshPro _maxFpsValue; // "unlimited" or the number of fps
    [SerializeField] Button _maxFpsPrevButton;
    [SerializeField] Button _maxFpsNextButton;
    [SerializeField] GameObject _vSyncOnlyNote; // shown while vSync is active
    [SerializeField] int _unlimitedMenuSlot = 44; // the "unlimited" value text
    /// <summary>
    /// Set to -1 so the first Update always differs from MenuTextsVersion and triggers a refresh.
    /// </summary>
    int _shownMenuTextsVersion = -1;

    void Awake()
    {
        // Listeners are added once in Awake and removed in OnDestroy, so they survive the panel
        // being disabled and enabled.
        if (_vSyncToggle != null) _vSyncToggle.onValueChanged.AddListener(OnVSyncToggled);
        if (_maxFpsPrevButton != null) _maxFpsPrevButton.onClick.AddListener(OnPrevClicked);
        if (_maxFpsNextButton != null) _maxFpsNextButton.onClick.AddListener(OnNextClicked);
    }

    void OnDestroy()
    {
        if (_vSyncToggle != null) _vSyncToggle.onValueChanged.RemoveListener(OnVSyncToggled);
        if (_maxFpsPrevButton != null) _maxFpsPrevButton.onClick.RemoveListener(OnPrevClicked);
        if (_maxFpsNextButton != null) _maxFpsNextButton.onClick.RemoveListener(OnNextClicked);
    }

    void OnEnable()
    {
        // Refreshing right after subscribing catches any change made while the panel was hidden.
        FrameRateSettings.Changed += Refresh;
        Refresh();
    }

    void OnDisable()
    {
        FrameRateSettings.Changed -= Refresh;
    }

    void Update()
    {
        // Catch language switches made while this panel is open and refresh the
        // menu-text labels it shows.
        if (MenuManager.instance != null && MenuManager.instance.MenuTextsVersion != _shownMenuTextsVersion)
            Refresh();
    }

    void OnVSyncToggled(bool isOn)
    {
        FrameRateSettings.SetVSync(isOn);
    }

    void OnPrevClicked()
    {
        FrameRateSettings.StepFrameRate(-1);
    }

    void OnNextClicked()
    {
        FrameRateSettings.StepFrameRate(1);
    }

    void Refresh()
    {
        // Records the text version now shown, so Update stays quiet until the language changes
        // again.
        if (MenuManager.instance != null)
            _shownMenuTextsVersion = MenuManager.instance.MenuTextsVersion;

        if (_vSyncRoot != null)
            _vSyncRoot.SetActive(FrameRateSettings.VSyncSupported);

        if (_vSyncToggle != null)
            _vSyncToggle.SetIsOnWithoutNotify(FrameRateSettings.VSync);

        bool synced = FrameRateSettings.VSyncActive;

        if (_vSyncOnlyNote != null)
            _vSyncOnlyNote.SetActive(synced);

        if (_maxFpsValue == null) return;

        // The order matters: active vSync wins over the cap, and a cap of zero or less reads as
        // unlimited.
        if (synced)
            _maxFpsValue.text = FrameRateSettings.VSyncFps.ToString(); // monitor rate, synced read-out
        else if (FrameRateSettings.MaxFps > 0)
            _maxFpsValue.text = FrameRateSettings.MaxFps.ToString();
        else if (MenuManager.instance != null)
            _maxFpsValue.text = MenuManager.instance.GetMenuText(_unlimitedMenuSlot); // "unlimited"
    }
}
