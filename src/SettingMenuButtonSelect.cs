/*
 * Runs a six-row settings menu by polling the legacy Input axes in Navigation. Row 0 is
 * fullscreen, 1 is resolution, 2 is quality, 3 is master volume, and rows 4 and 5 sit side by side
 * with Apply on 4. Vertical moves go through Selection, which redraws the outlines, and horizontal
 * moves change the selected row's value. Each axis move starts WaitForMove, whose _canMove flag
 * spaces repeats about 0.2 seconds apart while a stick is held. Volume changes reach the bus at
 * once, while fullscreen, resolution and quality wait for ApplySettings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingMenuButtonSelect : MonoBehaviour
{
    #region Members

    [Header("Fullscreen")]
    public GameObject toggleOutline;
    [Space]
    public Image toggleImage;
    public Sprite toggleOnSprite;
    public Sprite toggleOffSprite;

    /// <summary>
    /// Pending fullscreen choice. It starts from Screen.fullScreen on enable and reaches the screen
    /// only in ApplySettings.
    /// </summary>
    private bool _isFullScreen;
    
    [Header("Resolution")]
    public GameObject resolutionOutline;
    public GameObject resolutionArrowLeftOutline;
    public GameObject resolutionArrowRightOutline;
    [Space]
    public Image resolutionArrowLeftImage;
    public Image resolutionArrowRightImage;
    [Space]
    public TMP_Text resolutionText;

    /// <summary>
    /// Built fresh on every enable from Screen.resolutions, keeping one mode a size at 60 Hz or more,
    /// so indexes are only valid until the next enable.
    /// </summary>
    private List<Resolution> _resolutions;
    /// <summary>
    /// Position of the shown size in _resolutions. Every text update and ApplySettings index the
    /// list with it, so the list must hold at least one mode.
    /// </summary>
    private int _resolutionIndex;

    [Header("Quality")]
    public GameObject qualityOutline;
    public GameObject qualityArrowLeftOutline;
    public GameObject qualityArrowRightOutline;
    [Space]
    public Image qualityArrowLeftImage;
    public Image qualityArrowRightImage;
    [Space]
    public TMP_Text qualityText;

    /// <summary>
    /// Index into QualitySettings.names. It is taken from the current level on enable and applied
    /// only in ApplySettings.
    /// </summary>
    private int _qualityIndex;
    
    [Header("Audio")]
    public GameObject[] audioVolumeOutline;
    public GameObject audioArrowLeftOutline;
    public GameObject audioArrowRightOutline;
    [Space]
    public Image audioArrowLeftImage;
    public Image audioArrowRightImage;
    [Space]
    public GameObject[] audioVolumeElements;
    public GameObject noAudio;
    
    [Header("Arrows")]
    public Sprite arrowSpriteOn;
    public Sprite arrowSpriteOff;
    [Space]
    public Color arrowColorOn;
    public Color arrowColorOff;
    
    private FMOD.Studio.Bus _masterBus;
    private string _masterBusString = "Bus:/";
    /// <summary>
    /// Master bus volume from 0 to 1. It is read back from the bus on enable and stepped by 0.1.
    /// </summary>
    private float _volume = 1;
    
    /// <summary>
    /// Highlighted row, 0 to 5. OnEnable redraws from it without resetting it, so the menu reopens
    /// on the row that was last selected.
    /// </summary>
    [HideInInspector] public int selectedButton;
    private int _lastSelectedButton;

    /// <summary>
    /// Cleared by WaitForMove while it runs. Every axis move checks it, but the Submit presses do
    /// not.
    /// </summary>
    private bool _canMove = true;

    #endregion
    
    #region Menu
    
    private void OnEnable()
    {
        // Redraws the outlines for whichever row was selected when the menu was last open.
        UpdateDisplay(selectedButton);

        _isFullScreen = Screen.fullScreen;
        toggleImage.sprite = Screen.fullScreen ? toggleOnSprite : toggleOffSprite;
        toggleImage.color = Screen.fullScreen ? arrowColorOn : arrowColorOff;

        _resolutions = new List<Resolution>();
        // Keeps the first mode at 60 Hz or more for each size, in the order Screen.resolutions
        // lists them. For example, 1280x720@60, 1280x720@144 and 1920x1080@60 keep two entries:
        // 1280x720@60 and 1920x1080@60.
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            // One entry a size, since the text shows no rate and apply sets none.
            if (Screen.resolutions[i].refreshRate >= 60 && !_resolutions.Exists(pMode =>
                    pMode.width == Screen.resolutions[i].width && pMode.height == Screen.resolutions[i].height))
            {
                _resolutions.Add(Screen.resolutions[i]);
            }
        }
        
        // If no kept mode matches the current width and height, the index stays at its previous
        // value.
        for (int i = 0; i < _resolutions.Count; i++)
        {
            // With the two kept sizes above and a 1920x1080 screen, the index becomes 1.
            if (_resolutions[i].width == Screen.currentResolution.width)
            {
                if (_resolutions[i].height == Screen.currentResolution.height)
                {
                    _resolutionIndex = i;
                }
            }
        }

        resolutionText.text = _resolutions[_resolutionIndex].width + " x " + _resolutions[_resolutionIndex].height;
        
        _qualityIndex = QualitySettings.GetQualityLevel();
        // QualitySettings.names is indexed by level, so the name shown matches the current level.
        qualityText.text = QualitySettings.names[_qualityIndex];

        _masterBus = FMODUnity.RuntimeManager.GetBus(_masterBusString);
        // The bar starts from the bus's current volume, not from a saved value, and nothing in
        // this class stores the volume.
        _masterBus.getVolume(out _volume);
        UpdateVolumeDisplay();
    }

    /// <summary>
    /// Handles at most one vertical move per call, then acts on whichever row is selected after it.
    /// A vertical move has already run WaitForMove up to its first yield, so _canMove is false and
    /// only the Submit checks below can still fire in that same call.
    /// </summary>
    public void Navigation()
    {
        if (Input.GetAxis("Vertical") > 0.5f && _canMove)
        {
            // From row 5, up skips row 4 and lands on 3. Down is allowed only below row 4, so
            // neither bottom row can move down.
            if (selectedButton == 5)
            {
                Selection(selectedButton - 2);
            }
            else if (selectedButton > 0)
            {
                Selection(selectedButton - 1);
            }
        }
        else if (Input.GetAxis("Vertical") < -0.5f && _canMove && selectedButton < 4)
        {
            Selection(selectedButton + 1);
        }

        if (selectedButton == 0)
        {
            // Flips only the pending flag and the icon; the screen changes when ApplySettings
            // runs.
            if (Input.GetButtonDown("Submit"))
            {
                _isFullScreen = !_isFullScreen;
                toggleImage.sprite = _isFullScreen ? toggleOnSprite : toggleOffSprite;
                toggleImage.color = _isFullScreen ? arrowColorOn : arrowColorOff;
                
                FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu click");
            }
        }
        else if (selectedButton == 1)
        {
            if (Input.GetAxis("Horizontal") > 0.5f && _canMove)
            {
                // At either end the index stays and the hover sound is skipped, but the arrow
                // still lights through WaitForMove.
                if (_resolutionIndex < _resolutions.Count - 1)
                {
                    _resolutionIndex++;

                    FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
                }

                resolutionText.text = _resolutions[_resolutionIndex].width + " x " + _resolutions[_resolutionIndex].height;
                StartCoroutine(WaitForMove(resolutionArrowRightImage));
            }
            else if (Input.GetAxis("Horizontal") < -0.5f && _canMove)
            {
                if (_resolutionIndex > 0)
                {
                    _resolutionIndex--;

                    FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
                }

                resolutionText.text = _resolutions[_resolutionIndex].width + " x " + _resolutions[_resolutionIndex].height;
                StartCoroutine(WaitForMove(resolutionArrowLeftImage));
            }
        }
            else if (selectedButton == 2)
            {
                if (Input.GetAxis("Horizontal") > 0.5f && _canMove)
                {
                    // Unlike the resolution row, the hover sound here plays even when the index is
                    // already at an end.
                    if (_qualityIndex < QualitySettings.names.Length - 1)
                    {
                        _qualityIndex++;
                    }

                    qualityText.text = QualitySettings.names[_qualityIndex];

                    FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
                    StartCoroutine(WaitForMove(qualityArrowRightImage));
                }
                else if (Input.GetAxis("Horizontal") < -0.5f && _canMove)
                {
                    if (_qualityIndex > 0)
                    {
                        _qualityIndex--;
                    }

                    qualityText.text = QualitySettings.names[_qualityIndex];
                    
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
                    StartCoroutine(WaitForMove(qualityArrowLeftImage));
                }
            }
            else if (selectedButton == 3)
            {
                if (Input.GetAxis("Horizontal") > 0.5f && _canMove)
                {
                    _volume += 0.1f;
                    // Float steps drift slightly; for example, 0.6 + 0.1 gives about 0.70000005.
                    // The clamp keeps the value from 0 to 1, and the rounding in
                    // UpdateVolumeDisplay still shows 7 elements.
                    _volume = Mathf.Clamp(_volume, 0, 1);
                    UpdateVolumeDisplay();
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");

                    // The bus takes the new volume at once, without waiting for ApplySettings.
                    _masterBus.setVolume(_volume);
                    StartCoroutine(WaitForMove(audioArrowRightImage));
                }
                else if (Input.GetAxis("Horizontal") < -0.5f && _canMove)
                {
                    _volume -= 0.1f;
                    _volume = Mathf.Clamp(_volume, 0, 1);
                    
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
                    UpdateVolumeDisplay();
                    _masterBus.setVolume(_volume);
                    StartCoroutine(WaitForMove(audioArrowLeftImage));
                }
            }
            else if (selectedButton == 4)
            {
                // Right from row 4 moves to row 5. Row 5 answers only a left move, which leads
                // back to 4.
                if (Input.GetAxis("Horizontal") > 0.5f && _canMove)
                {
                    
                    Selection(5);
                    StartCoroutine(WaitForMove());
                }
                
                if (Input.GetButtonDown("Submit"))
                {
                    // Commits the pending fullscreen flag, resolution and quality in one call; row
                    // 5 has no Submit action here.
                    ApplySettings();
                }
            }
            else if (selectedButton == 5)
            {
                if (Input.GetAxis("Horizontal") < -0.5f && _canMove)
                {
                    Selection(4);
                    StartCoroutine(WaitForMove());
                }
            }
    }

    /// <summary>
    /// Lights RoundToInt(_volume * 10) elements starting at index 0, so 0.3 lights 3. When the
    /// value rounds to 0, which happens below 0.05, noAudio shows instead. Elements past the tenth
    /// stay off, because the count never exceeds 10.
    /// </summary>
    private void UpdateVolumeDisplay()
    {
        int vVolumeDisplayed = Mathf.RoundToInt(_volume * 10);
        
        if (vVolumeDisplayed > 0)
        {
            for (int i = 0; i < audioVolumeElements.Length; i++)
            {
                if (i <= vVolumeDisplayed - 1)
                {
                    audioVolumeElements[i].SetActive(true);
                }
                else
                {
                    audioVolumeElements[i].SetActive(false);
                }
            }

            noAudio.SetActive(false);
        }
        else
        {
            for (int i = 0; i < audioVolumeElements.Length; i++)
            {
                audioVolumeElements[i].SetActive(false);
            }
            
            noAudio.SetActive(true);
        }
    }

    /// <summary>
    /// Records the previous row, redraws the outlines, plays the hover sound and starts the
    /// WaitForMove pause.
    /// </summary>
    private void Selection(int pIndex)
    {
        _lastSelectedButton = selectedButton;
        selectedButton = pIndex;

        SetButtons(selectedButton);
        UpdateDisplay(pIndex);

        FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
        
        StartCoroutine(WaitForMove());
    }

    /// <summary>
    /// Hides every outline first, then shows the group for rows 0 to 3. Rows 4 and 5 leave all of
    /// them hidden.
    /// </summary>
    private void UpdateDisplay(int pIndex)
    {
        toggleOutline.SetActive(false);
        
        resolutionOutline.SetActive(false);
        resolutionArrowLeftOutline.SetActive(false);
        resolutionArrowRightOutline.SetActive(false);

        qualityOutline.SetActive(false);
        qualityArrowLeftOutline.SetActive(false);
        qualityArrowRightOutline.SetActive(false);

        audioArrowLeftOutline.SetActive(false);
        audioArrowRightOutline.SetActive(false);
        for (int i = 0; i < audioVolumeOutline.Length; i++)
        {
            audioVolumeOutline[i].SetActive(false);
        }

        if (pIndex == 0)
        {
            toggleOutline.SetActive(true);
        }
        else if (pIndex == 1)
        {
            resolutionOutline.SetActive(true);
            resolutionArrowLeftOutline.SetActive(true);
            resolutionArrowRightOutline.SetActive(true);
        }
        else if (pIndex == 2)
        {
            qualityOutline.SetActive(true);
            qualityArrowLeftOutline.SetActive(true);
            qualityArrowRightOutline.SetActive(true);
        }
        else if (pIndex == 3)
        {
            audioArrowLeftOutline.SetActive(true);
            audioArrowRightOutline.SetActive(true);
            for (int i = 0; i < audioVolumeOutline.Length; i++)
            {
                audioVolumeOutline[i].SetActive(true);
            }
        }

    }

    /// <summary>
    /// Blocks axis moves for 0.2 seconds of scaled frame time. When given an arrow image, it shows
    /// the on sprite and colour for that span and then restores the off look.
    /// </summary>
    private IEnumerator WaitForMove(Image pArrow = null)
    {
        _canMove = false;
        
        float vEllapsed = 0f;
        // At 60 frames a second the loop lasts about 12 frames. Time.deltaTime follows
        // Time.timeScale, so the span stretches or shrinks with it.
        float vDuration = 0.2f;

        if (pArrow != null)
        {
            pArrow.sprite = arrowSpriteOn;
            pArrow.color = arrowColorOn;
        }
        
        while (vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;

            if (Input.GetAxis("Vertical") > -0.1f && Input.GetAxis("Vertical") < -0.1f)
            {
                break;
            }
            
            yield return null;
        }

        if (pArrow != null)
        {
            pArrow.sprite = arrowSpriteOff;
            pArrow.color = arrowColorOff;
        }
        
        _canMove = true;
    }

    public void SetButtons(int pIndex)
    {
    }

    public void SetButtonsText(params string[] pTexts)
    {
         
    }

    /// <summary>
    /// Applies the pending resolution together with the pending fullscreen flag, then the quality
    /// level. Volume is already live on the bus, so it is left alone.
    /// </summary>
    public void ApplySettings()
    {
        Screen.SetResolution(_resolutions[_resolutionIndex].width, _resolutions[_resolutionIndex].height, _isFullScreen);
        QualitySettings.SetQualityLevel(_qualityIndex);
    }
    
    #endregion
}
