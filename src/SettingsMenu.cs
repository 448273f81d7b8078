/*
 * A tabbed settings menu whose public methods change pending values and redraw the
 * OnSettingsSelect, OnSettingsSlider and OnSettingsToggle rows. Each enable reloads visual values
 * from the engine and audio and gameplay values from PlayerPrefs, then shows tab 0. Music and
 * sound volumes are applied to their buses and saved on every step. Fullscreen, resolution,
 * quality, aim sensibility and camera inversion take effect only in ApplySettings, so Back leaves
 * them unapplied and the next enable reloads them from the engine and PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    #region Members

    public UnityEvent closeMenuEvent;
    
    [Header("Tabs")]
    public GameObject[] tabs;
    
    /// <summary>
    /// Index of the shown tab in tabs; NextTab and PreviousTab wrap it around.
    /// </summary>
    private int _currentTabIndex;

    [Header("Visual")]
    public OnSettingsToggle fullScreenToggle;
    public OnSettingsSelect resolutionSelect;
    public OnSettingsSelect qualitySelect;
    
    [Header("Audio")]
    public OnSettingsSlider musicVolumeSlider;

    public OnSettingsSlider soundVolumeSlider;
    
    [Header("Gameplay")]
    public OnSettingsSlider aimSensibilitySlider;
    public OnSettingsToggle invertCameraXToggle;
    public OnSettingsToggle invertCameraYToggle;
    
    [Header("Buttons")]
    public Selectable[] bottomTabSelectable;
    public Selectable applySelectable;
    public Selectable backSelectable;

    private string _musicBusString = "Bus:/Music_Group";
    private float _musicVolume = 0.5f;
    
    private string _soundBusString = "Bus:/FX_group";
    private float _soundVolume = 0.5f;

    private float _aimSensibility = 0.5f;

    /// <summary>
    /// Pending fullscreen flag. SetFullscreen flips it, and only ApplySettings writes it to Screen.
    /// </summary>
    private bool _isFullScreen;
    
    /// <summary>
    /// Rebuilt on each enable from Screen.resolutions, keeping one mode per size at 60 Hz or more.
    /// </summary>
    private List<Resolution> _resolutions;
    private int _resolutionIndex;
    
    private int _qualityIndex;
    
    private FMOD.Studio.Bus _musicBus;
    private FMOD.Studio.Bus _soundBus;

    private bool _invertCameraX;
    private bool _invertCameraY;
    
    
    
    
    private EventSystem _eventSystem;
    private Animator _animator;
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// Set by SwitchingTab while the horizontal axis is past 0.25, so one push changes the tab only
    /// once.
    /// </summary>
    private bool _isSwitching;
    
    
    #endregion

    #region Menu

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        // Kept for SwitchingTab, while Intro and SetTab read EventSystem.current again each time
        // they run.
        _eventSystem = EventSystem.current;

        _canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        // InitMenu starts Intro before SetTab(0) runs, so the tab shows at once while input stays
        // off for 0.5 seconds.
        InitMenu();
        SetTab(0);
    }
    
    private void InitMenu()
    {
        // Deactivation stops a running SwitchingTab and would leave this flag set; clearing it
        // here lets tabs switch again after the menu reopens.
        _isSwitching = false;
        
        InitVisual();
        InitAudio();
        InitGameplay();
        
        StartCoroutine(Intro());
    }

    private IEnumerator Intro()
    {
        _canvasGroup.interactable = false;
        
        // WaitForSeconds counts scaled time, so this wait follows Time.timeScale.
        yield return new WaitForSeconds(0.5f);
        
        _canvasGroup.interactable = true;
        // After the wait, selects the first child of tabs[0] even if another tab was chosen in the
        // meantime.
        EventSystem.current.SetSelectedGameObject(tabs[0].transform.GetChild(0).gameObject);
    }

    private void InitVisual()
    {
        _isFullScreen = Screen.fullScreen;
        fullScreenToggle.SetToggle(Screen.fullScreen);
        
        _resolutions = new List<Resolution>();
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            // One entry a size, since the text shows no rate and apply sets none.
            if (Screen.resolutions[i].refreshRate >= 60 && !_resolutions.Exists(pMode =>
                    pMode.width == Screen.resolutions[i].width && pMode.height == Screen.resolutions[i].height))
            {
                _resolutions.Add(Screen.resolutions[i]);
            }
        }
        
        // With no match, the previous index is kept.
        for (int i = 0; i < _resolutions.Count; i++)
        {
            if (_resolutions[i].width == Screen.currentResolution.width)
            {
                if (_resolutions[i].height == Screen.currentResolution.height)
                {
                    _resolutionIndex = i;
                }
            }
        }

        UpdateResolutionDisplay();

        _qualityIndex = QualitySettings.GetQualityLevel();
        UpdateQualityDisplay();
    }
    
    private void InitAudio()
    {
        _musicBus = FMODUnity.RuntimeManager.GetBus(_musicBusString);
        _soundBus = FMODUnity.RuntimeManager.GetBus(_soundBusString);

        // A missing key gets the 0.5 default saved; otherwise the saved value replaces the
        // default. The sound and gameplay keys below follow the same pattern.
        if (!PlayerPrefs.HasKey("music_volume"))
        {
            PlayerPrefs.SetFloat("music_volume", _musicVolume);
        }
        else
        {
            _musicVolume = PlayerPrefs.GetFloat("music_volume");
        }
        
        if (!PlayerPrefs.HasKey("sound_volume"))
        {
            PlayerPrefs.SetFloat("sound_volume", _soundVolume);
        }
        else
        {
            _soundVolume = PlayerPrefs.GetFloat("sound_volume");
        }

        // Each enable pushes the volumes to the buses, so the saved levels are in force once the
        // menu has opened.
        _musicBus.setVolume(_musicVolume);
        musicVolumeSlider.SetSlider(_musicVolume);
        
        _soundBus.setVolume(_soundVolume);
        soundVolumeSlider.SetSlider(_soundVolume);
    }

    private void InitGameplay()
    {
        if (!PlayerPrefs.HasKey("aim_sensibility"))
        {
            PlayerPrefs.SetFloat("aim_sensibility", _aimSensibility);
        }
        else
        {
            _aimSensibility = PlayerPrefs.GetFloat("aim_sensibility");
        }
        
        if (!PlayerPrefs.HasKey("invert_camera_x"))
        {
            // Saves the current flag as 0 or 1; the flag is false unless it was changed earlier
            // while this object existed.
            PlayerPrefs.SetInt("invert_camera_x", _invertCameraX ? 1 : 0);
        }
        else
        {
            _invertCameraX = PlayerPrefs.GetInt("invert_camera_x") == 1;
        }
        
        if (!PlayerPrefs.HasKey("invert_camera_y"))
        {
            PlayerPrefs.SetInt("invert_camera_y", _invertCameraY ? 1 : 0);
        }
        else
        {
            _invertCameraY = PlayerPrefs.GetInt("invert_camera_y") == 1;
        }

        aimSensibilitySlider.SetSlider(_aimSensibility);
        invertCameraXToggle.SetToggle(_invertCameraX);
        invertCameraYToggle.SetToggle(_invertCameraY);
    }
    
    /// <summary>
    /// Wraps from the last tab back to 0, so with 3 tabs, index 2 goes to 0. PreviousTab wraps the
    /// other way, from 0 to 2. The guard drops calls while the axis from the previous switch is
    /// still held.
    /// </summary>
    public void NextTab()
    {
        if (_isSwitching)
        {
            return;
        }

        // Started before SetTab so the flag is already set when SetTab runs. If the axis is
        // already back within 0.25, the flag clears at once.
        StartCoroutine(SwitchingTab());

        if (_currentTabIndex >= tabs.Length - 1)
        {
            SetTab(0);
        }
        else
        {
            SetTab(_currentTabIndex + 1);
        }
    }

    public void PreviousTab()
    {
        if (_isSwitching)
        {
            return;
        }

        StartCoroutine(SwitchingTab());

        if (_currentTabIndex <= 0)
        {
            SetTab(tabs.Length - 1);
        }
        else
        {
            SetTab(_currentTabIndex - 1);
        }
    }

    private void SetTab(int pTabIndex)
    {
        foreach (var vTab in tabs)
        {
            vTab.SetActive(false);
        }
        
        tabs[pTabIndex].SetActive(true);
        _currentTabIndex = pTabIndex;
        
        // Focus moves to the new tab's first child, so every tab needs at least one child.
        EventSystem.current.SetSelectedGameObject(tabs[pTabIndex].transform.GetChild(0).gameObject);

        // Navigation is a struct, so it is copied, edited and assigned back. Apply and Back then
        // lead up to the bottom selectable of the shown tab.
        Navigation vNav = applySelectable.navigation;
        vNav.selectOnUp = bottomTabSelectable[pTabIndex];
        applySelectable.navigation = vNav;
        
        vNav = backSelectable.navigation;
        vNav.selectOnUp = bottomTabSelectable[pTabIndex];
        backSelectable.navigation = vNav;
        
        FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
    }
    
    public void SetFullscreen()
    {
        // Only the pending flag and the toggle change; the screen follows on Apply.
        _isFullScreen = !_isFullScreen;
        
        fullScreenToggle.SetToggle(_isFullScreen);
    }

    public void PreviousResolution()
    {
        // At either end the index stays and no sound plays, but the display is still redrawn.
        if (_resolutionIndex > 0)
        {
            _resolutionIndex--;
            
            FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
        }
        
        UpdateResolutionDisplay();
    }

    public void NextResolution()
    {
        if (_resolutionIndex < _resolutions.Count - 1)
        {
            _resolutionIndex++;
            
            FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
        }
        
        UpdateResolutionDisplay();
    }

    private void UpdateResolutionDisplay()
    {
        // The left arrow shows when the index can go down.
        resolutionSelect.ActivateLeftArrow(_resolutionIndex > 0);
        // The right arrow shows while a larger index exists; with 3 modes at index 2 it is hidden.
        resolutionSelect.ActivateRightArrow(_resolutionIndex < _resolutions.Count - 1);
        resolutionSelect.SetLinkedText(_resolutions[_resolutionIndex].width + " x " + _resolutions[_resolutionIndex].height);
    }

    public void PreviousQuality()
    {
        if (_qualityIndex > 0)
        {
            _qualityIndex--;

            FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
        }
        
        UpdateQualityDisplay();
    }
    
    public void NextQuality()
    {
        if (_qualityIndex < QualitySettings.names.Length - 1)
        {
            _qualityIndex++;

            FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
        }
        
        UpdateQualityDisplay();
    }

    private void UpdateQualityDisplay()
    {
        qualitySelect.ActivateRightArrow(_qualityIndex < QualitySettings.names.Length - 1);
        qualitySelect.ActivateLeftArrow(_qualityIndex > 0);
        qualitySelect.SetLinkedText(QualitySettings.names[_qualityIndex]);
    }

    public void LowerSoundsVolume()
    {
        // A step can push the value 0.1 past 0 or 1; UpdateSoundVolume clamps it before saving.
        _soundVolume -= 0.1f;

        UpdateSoundVolume();
    }

    public void IncreaseSoundsVolume()
    {
        _soundVolume += 0.1f;

        UpdateSoundVolume();
    }

    private void UpdateSoundVolume()
    {
        _soundVolume = Mathf.Clamp(_soundVolume, 0, 1);
        // Saved and applied on every step, so Back does not undo volume changes.
        PlayerPrefs.SetFloat("sound_volume", _soundVolume);
        _soundBus.setVolume(_soundVolume);

        soundVolumeSlider.SetSlider(_soundVolume);
    }

    public void LowerMusicsVolume()
    {
        _musicVolume -= 0.1f;

        UpdatemusicVolume();
    }

    public void IncreaseMusicsVolume()
    {
        _musicVolume += 0.1f;

        UpdatemusicVolume();
    }

    private void UpdatemusicVolume()
    {
        _musicVolume = Mathf.Clamp(_musicVolume, 0, 1);
        PlayerPrefs.SetFloat("music_volume", _musicVolume);
        _musicBus.setVolume(_musicVolume);

        musicVolumeSlider.SetSlider(_musicVolume);
    }

    public void LowerAimSensibility()
    {
        _aimSensibility -= 0.1f;
        
        UpdateAimSensibility();
    }
    
    public void IncreaseAimSensibility()
    {
        _aimSensibility += 0.1f;
        
        UpdateAimSensibility();
    }

    public void UpdateAimSensibility()
    {
        // The floor is 0.1, so the slider never shows empty. For example, 0.1 - 0.1 = 0 is raised
        // back to 0.1, which keeps one element lit.
        _aimSensibility = Mathf.Clamp(_aimSensibility, 0.1f, 1f);
        
        // Not saved here; aim sensibility reaches PlayerPrefs only in ApplySettings.
        aimSensibilitySlider.SetSlider(_aimSensibility);
    }

    public void InvertCameraX()
    {
        _invertCameraX = !_invertCameraX;
        invertCameraXToggle.SetToggle(_invertCameraX);
    }

    public void InvertCameraY()
    {
        _invertCameraY = !_invertCameraY;
        invertCameraYToggle.SetToggle(_invertCameraY);
    }
    
    public void Apply()
    {
        ApplySettings();
        
        // Settings are applied before the closing animation, so they hold before ClosingMenu's 0.5
        // second wait begins.
        StartCoroutine(ClosingMenu());
    }

    public void Back()
    {
        StartCoroutine(ClosingMenu());
    }

    private void ApplySettings()
    {
        // Set directly, and again through SetResolution with the same flag.
        Screen.fullScreen = _isFullScreen;
        Screen.SetResolution(_resolutions[_resolutionIndex].width, _resolutions[_resolutionIndex].height, _isFullScreen);
        QualitySettings.SetQualityLevel(_qualityIndex);
        
        PlayerPrefs.SetFloat("aim_sensibility", _aimSensibility);
        PlayerPrefs.SetInt("invert_camera_x", _invertCameraX ? 1 : 0);
        PlayerPrefs.SetInt("invert_camera_y", _invertCameraY ? 1 : 0);

        // Runs after the PlayerPrefs writes, so anything UpdateGameplaySettings reads from
        // PlayerPrefs sees the new values. The call is skipped when no local player instance
        // exists.
        if (SonicController.LocalPlayerInstance != null)
        {
            SonicController.LocalPlayerInstance.GetComponent<SonicController>().UpdateGameplaySettings();
        }
    }
    
    private IEnumerator ClosingMenu()
    {
        // Input is cut first so no further clicks arrive during the 0.5 second end animation.
        _canvasGroup.interactable = false;
        
        FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu click");
        _animator.SetTrigger("end");
        yield return new WaitForSeconds(0.5f);
        
        // Fires before the object deactivates, so listeners run while this menu is still active.
        // Deactivating last also stops any coroutine still running on this object.
        closeMenuEvent.Invoke();
        gameObject.SetActive(false);
    }

    private IEnumerator SwitchingTab()
    {
        _isSwitching = true;
        
        // Reads the same UI move action as OnSettingsSelect and uses the same 0.25 release
        // threshold.
        while (Mathf.Abs(_eventSystem.GetComponent<InputSystemUIInputModule>().move.action.ReadValue<Vector2>().x) > 0.25f)
        {
            yield return null;
        }
        
        _isSwitching = false;
    }
    #endregion
}
