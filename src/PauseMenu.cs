/*
 * Runs the in-game pause overlay: a pause menu that leads to map, character, settings and tutorial
 * submenus, plus resume and quit. Opening it pauses the game through the scene's SonicManager and
 * zeroes the local player's velocity; resuming or picking a character fades the background out,
 * closes the menus and unpauses. Each switch sets the current menu's end trigger, waits 0.25
 * seconds, opens the next menu, and selects its first button after another 0.25 seconds. Which
 * pause buttons show depends on the Hub scene, master-client status and offline mode.
 */
using FMODUnity;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Manage pause menu options like changing map or character
public class PauseMenu : MonoBehaviour
{
    [Header("Pause hint")]
    public GameObject mapSelectHint;

    [Header("Pause menu")]
    public GameObject pauseMenu;
    /// <summary>
    /// Button 01 is hidden for non-masters in the Hub, and 01 and 02 are both hidden in online
    /// races; the first selected button is 01, 02 or 03 depending on those same cases.
    /// </summary>
    public Button pauseMenuInitButton01;
    public Button pauseMenuInitButton02;
    public Button pauseMenuInitButton03;
    private Animator _pauseMenuAnimator;

    [Header("Map menu")]
    public GameObject mapMenu;
    public Button mapMenuInitButton;
    private Animator _mapMenuAnimator;

    [Header("Character menu")]
    public GameObject characterMenu;
    public Button characterMenuInitButton;
    private Animator _characterMenuAnimator;

    [Header("Tutorial menu")]
    public GameObject tutorialMenu;
    public Button tutorialMenuInitButton;
    private Animator _tutorialMenuAnimator;

    [Header("Setting menu")]
    public GameObject settingsMenu;

    [Header("Background")]
    public Image background;

    private SonicManager _manager;

    private void Awake()
    {
        _pauseMenuAnimator = pauseMenu.GetComponent<Animator>();
        _mapMenuAnimator = mapMenu.GetComponent<Animator>();
        _characterMenuAnimator = characterMenu.GetComponent<Animator>();
        _tutorialMenuAnimator = tutorialMenu.GetComponent<Animator>();

        // The scene must contain a SonicManager; every pause, resume and load call goes through
        // it.
        _manager = FindObjectOfType<SonicManager>();
    }

    private void Start()
    {
        if(!PhotonNetwork.IsMasterClient || SceneManager.GetActiveScene().name != "Hub")
        {
            mapSelectHint.SetActive(false);
        }
    }

    // If pressing pause and menu closed we have to reopen it
    private void OnPause()
    {
        // Pause input opens the menu only when it is closed, fading the background from 0 to 0.8
        // alpha over 0.25 seconds while the menu opens.
        if (!pauseMenu.activeSelf)
        {
            StartCoroutine(FadingBackground(0, 0.8f, 0.25f));
            StartCoroutine(DisplayingPauseMenu());
        }
    }

    // Receive event for opening pause menu
    public void DisplayPause()
    {
        // might be null when opening the menu and the sonic instance isnt been instantiated yet
        if (SonicController.LocalPlayerInstance != null)
        {
            // Unlike OnPause, no background fade is started here.
            StartCoroutine(DisplayingPauseMenu());
        }   
    }

    private IEnumerator DisplayingPauseMenu()
    {
        _manager.SetPause(true);
        // Reads LocalPlayerInstance directly, so it must already be set when this coroutine runs.
        SonicController.LocalPlayerInstance.GetComponent<SonicController>().ResetVelocity();

        mapSelectHint.SetActive(false);
        pauseMenu.SetActive(true);

        // avoid restarting and changing character when on hub world
        if(SceneManager.GetActiveScene().name == "Hub")
        {
            if (!_manager.IsMasterClient())
            {
                pauseMenuInitButton01.gameObject.SetActive(false);
            }
            
        }
        // only master client can restart
        else if(!PhotonNetwork.OfflineMode)
        {
            // Reached outside the Hub when online; in offline mode every pause button stays
            // visible.
            pauseMenuInitButton01.gameObject.SetActive(false);
            pauseMenuInitButton02.gameObject.SetActive(false);
        }

        // Waits for the menu's opening animation before selecting a button.
        yield return new WaitForSeconds(0.25f);

        if(SceneManager.GetActiveScene().name == "Hub")
        {
            if (_manager.IsMasterClient())
            {
                pauseMenuInitButton01.Select();
            }
            else
            {
                pauseMenuInitButton02.Select();
            }
        }
        else
        {
            // Outside the Hub button 03 is chosen, since it is the one never hidden.
            pauseMenuInitButton03.Select();
        }
    }
    // From pause to map
    public void GoToMapMenu()
    {
        StartCoroutine(GoingToMapMenu());
    }
    private IEnumerator GoingToMapMenu()
    {
        _pauseMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.25f);
        // StartCoroutine runs DisplayingMapMenu up to its first yield immediately, so the map menu
        // is active before the pause menu is deactivated.
        StartCoroutine(DisplayingMapMenu());
        pauseMenu.SetActive(false);
    }

    // From pause to character select
    public void GoToCharacterMenu()
    {
        StartCoroutine(GoingToCharacterMenu());
    }
    private IEnumerator GoingToCharacterMenu()
    {
        _pauseMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.25f);
        StartCoroutine(DisplayingCharacterMenu());
        pauseMenu.SetActive(false);
    }

    // From pause to settings
    public void GoToSettingsMenu()
    {
        StartCoroutine(GoingToSettingsMenu());
    }
    private IEnumerator GoingToSettingsMenu()
    {
        _pauseMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.25f);
        // Settings opens directly, with no delayed button selection.
        settingsMenu.SetActive(true);
        pauseMenu.SetActive(false);
    }

    // From pause to tutorial
    public void GoToTutorialMenu()
    {
        StartCoroutine(GoingToTutorialMenu());
    }
    private IEnumerator GoingToTutorialMenu()
    {
        _pauseMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.25f);
        StartCoroutine(DisplayingTutorialMenu());
        pauseMenu.SetActive(false);
    }

    public void Quit()
    {
        StartCoroutine(Quitting());
    }
    private IEnumerator Quitting()
    {
        _pauseMenuAnimator.SetTrigger("end");
        // Fades from 0.8 to 0, which also deactivates the background, before the manager loads the
        // menu.
        yield return StartCoroutine(FadingBackground(0.8f, 0, 0.25f));
        _manager.LoadMenu();
    }

    public void Resume()
    {
        StartCoroutine(Resuming());
    }
    private IEnumerator Resuming()
    {
        // begin animation of the current menu open
        if (pauseMenu.activeSelf)
        {
            // Starts the end animation of whichever menus are open, so they play during the 0.25
            // second fade.
            _pauseMenuAnimator.SetTrigger("end");
        }
        if (mapMenu.activeSelf)
        {
            _mapMenuAnimator.SetTrigger("end");
        }
        if (characterMenu.activeSelf)
        {
            _characterMenuAnimator.SetTrigger("end");
        }
        if (tutorialMenu.activeSelf)
        {
            _tutorialMenuAnimator.SetTrigger("end");
        }

        // fade background
        yield return StartCoroutine(FadingBackground(0.8f, 0, 0.25f));

        // Restores the map hint only for the master client in the Hub, matching the rule in Start.
        if (PhotonNetwork.IsMasterClient)
        {
            if(SceneManager.GetActiveScene().name == "Hub")
            {
                mapSelectHint.SetActive(true);
            }
        }

        // close menus
        pauseMenu.SetActive(false);
        characterMenu.SetActive(false);
        mapMenu.SetActive(false);
        tutorialMenu.SetActive(false);

        // Unpauses only after the fade ends and the menus are closed.
        _manager.SetPause(false);
    }

    // Display map menu
    private IEnumerator DisplayingMapMenu()
    {
        mapMenu.SetActive(true);
        yield return new WaitForSeconds(0.25f);

        mapMenuInitButton.Select();
    }

    // Use pressed a race button
    public void LoadRace(string pRaceName)
    {
        // The race name is passed through unchanged.
        _manager.LoadRace(pRaceName);
    }

    // Go from map menu to pause
    public void FromMapToPause()
    {
        StartCoroutine(GoingFromMapToPause());
    }
    private IEnumerator GoingFromMapToPause()
    {
        _mapMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.25f);
        StartCoroutine(DisplayingPauseMenu());
        mapMenu.SetActive(false);
    }

    private IEnumerator DisplayingCharacterMenu()
    {
        characterMenu.SetActive(true);
        yield return new WaitForSeconds(0.25f);
        characterMenuInitButton.Select();
    }

    // Player selected a character
    public void LoadCharacter(int pCharacterIndex)
    {
        StartCoroutine(LoadingCharacter(pCharacterIndex));
    }
    private IEnumerator LoadingCharacter(int pCharacterIndex)
    {
        // The int is cast straight to the enum without a check, so the caller's index must match a
        // defined CharacterSelected value.
        PlayerSettings.characterSelected = (PlayerSettings.CharacterSelected)pCharacterIndex;
        _manager.ChangeCharacter();

        _characterMenuAnimator.SetTrigger("end");
        yield return StartCoroutine(FadingBackground(0.8f, 0, 0.25f));

        pauseMenu.SetActive(false);
        characterMenu.SetActive(false);
        mapMenu.SetActive(false);

        // Unpauses and turns controls back on once the fade ends.
        _manager.SetPause(false);
        _manager.SetControls(true);

    }

    public void FromCharacterToPause()
    {
        StartCoroutine(GoingFromCharacterToPause());
    }
    private IEnumerator GoingFromCharacterToPause()
    {
        _characterMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.25f);
        // Returning to pause reruns DisplayingPauseMenu, which pauses again and reapplies the
        // button visibility rules.
        StartCoroutine(DisplayingPauseMenu());
        characterMenu.SetActive(false);
    }


    private IEnumerator DisplayingTutorialMenu()
    {
        tutorialMenu.SetActive(true);
        yield return new WaitForSeconds(0.25f);
        tutorialMenuInitButton.Select();
    }

    public void FromTutorialToPause()
    {
        StartCoroutine(GoingFromTutorialToPause());
    }
    private IEnumerator GoingFromTutorialToPause()
    {
        _tutorialMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.25f);
        StartCoroutine(DisplayingPauseMenu());
        tutorialMenu.SetActive(false);
    }



    // Start a fade in/out transition
    private IEnumerator FadingBackground(float pInitAlpha, float pEndAlpha, float pDuration)
    {
        // activate object only if fade in
        if(pInitAlpha == 0)
        {
            // Activated only for a fade that starts from 0, so a fade-out from 0.8 leaves the
            // object's active state as it is.
            background.gameObject.SetActive(true);
        }

        float vEllapsed = 0;

        while (vEllapsed < pDuration)
        {
            vEllapsed += Time.deltaTime;
            // For (0, 0.8, 0.25), alpha is 0.4 after 0.125 seconds; Mathf.Lerp clamps the ratio,
            // so a late frame cannot overshoot 0.8.
            background.color = new Color(0, 0, 0, Mathf.Lerp(pInitAlpha, pEndAlpha, vEllapsed / pDuration));

            yield return null;
        }
        // If pDuration is 0 or less the loop never runs, and this assignment alone sets the end
        // alpha.
        background.color = new Color(0, 0, 0, pEndAlpha);

        // deactivate object only when fade out
        if(pEndAlpha == 0)
        {
            // Deactivated only when the fade ends fully transparent.
            background.gameObject.SetActive(false);
        }
    }
}
