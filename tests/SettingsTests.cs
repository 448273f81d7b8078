/*
 * Tests the two settings menus. Row and OpenSettings build a SettingsMenu under the Hub's pause
 * menu with three tabs of rows wired to the menu's methods, and Push and Press drive it through
 * the UI input module's move and submit actions. BuildAxisMenu fills every public field of
 * SettingMenuButtonSelect by reflection, and Hold and PressSubmit feed it legacy input, calling
 * its Navigation after each frame. The tests cover wrapping tabs, clamped sliders, values saved at
 * once versus on Apply, and what Apply and Back do.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
    /// <summary>A settings row with the parts its script uses, and a Button for focus and submit.</summary>
    private static T Row<T>(string pName, Transform pParent, UnityAction pLeft = null, UnityAction pRight = null) where T : OnSelectButton
    {
        T vRow = Scenes.Add<T>(pName, pParent);
        vRow.backgroundImage = vRow.gameObject.AddComponent<Image>();
        vRow.outline = Scenes.Make("Outline", vRow.transform);
        Button vButton = vRow.gameObject.AddComponent<Button>();
        // Rows that are OnSettingsSelect get both actions as move events; any other row only gets
        // pLeft, as the Button's click, which is how Press makes a toggle react.
        if (vRow is OnSettingsSelect vSelect)
        {
            vSelect.linkedOutlines = new GameObject[0];
            vSelect.linkedText = Scenes.Add<TMP_Text>("Text", vRow.transform);
            vSelect.leftArrow = Scenes.Make("Left", vRow.transform);
            vSelect.rightArrow = Scenes.Make("Right", vRow.transform);
            vSelect.moveLeftEvent = new UnityEvent();
            vSelect.moveRightEvent = new UnityEvent();
            vSelect.moveLeftEvent.AddListener(pLeft);
            vSelect.moveRightEvent.AddListener(pRight);
        }
        else if (pLeft != null) vButton.onClick.AddListener(pLeft);
        // These checks are plain ifs, not else-ifs, so a row that is also an OnSettingsSelect
        // still gets its slider or toggle parts here.
        if (vRow is OnSettingsSlider vSlider)
        {
            vSlider.emptySliderElement = Scenes.Make("Empty", vRow.transform);
            // Ten elements, one per tenth. For example, aim 0.6 lights index 5, aim 0.1 lights
            // index 0, and a volume of 0 shows the empty element instead.
            vSlider.sliderElements = new GameObject[10];
            for (int i = 0; i < 10; i++) vSlider.sliderElements[i] = Scenes.Make("Element" + i, vRow.transform);
        }
        if (vRow is OnSettingsToggle vToggle)
        {
            vToggle.toggleImage = Scenes.Add<Image>("Toggle", vRow.transform);
            vToggle.toggleOutline = Scenes.Make("ToggleOutline", vRow.transform);
        }
        return vRow;
    }

    /// <summary>A SettingsMenu opened from the Hub's pause menu, to which it goes back.</summary>
    private static SettingsMenu OpenSettings(float pWait = 0.8f)
    {
        EnterHub();
        PauseMenu vPause = Find<PauseMenu>();
        GameObject vRoot = Scenes.Make("Settings", vPause.transform, false, typeof(Animator), typeof(CanvasGroup));
        SettingsMenu vMenu = vRoot.AddComponent<SettingsMenu>();
        vMenu.closeMenuEvent = new UnityEvent();
        // Closing the menu calls back into the pause menu's DisplayPause; the first test checks
        // that the pause menu is shown again after Apply.
        vMenu.closeMenuEvent.AddListener(vPause.DisplayPause);
        vMenu.tabs = new GameObject[3];
        vMenu.bottomTabSelectable = new Selectable[3];
        for (int i = 0; i < 3; i++)
        {
            vMenu.tabs[i] = Scenes.Make("Tab" + i, vRoot.transform);
            // Each tab's first child is a header row whose left and right moves switch tabs.
            // Header reads it as child 0, so it must be added before the tab's other rows.
            Row<OnSettingsSelect>("Header", vMenu.tabs[i].transform, vMenu.PreviousTab, vMenu.NextTab);
        }
        Transform Tab(int pIndex) => vMenu.tabs[pIndex].transform;
        vMenu.fullScreenToggle = Row<OnSettingsToggle>("Fullscreen", Tab(0), vMenu.SetFullscreen);
        vMenu.resolutionSelect = Row<OnSettingsSelect>("Resolution", Tab(0), vMenu.PreviousResolution, vMenu.NextResolution);
        vMenu.qualitySelect = Row<OnSettingsSelect>("Quality", Tab(0), vMenu.PreviousQuality, vMenu.NextQuality);
        vMenu.musicVolumeSlider = Row<OnSettingsSlider>("Music", Tab(1), vMenu.LowerMusicsVolume, vMenu.IncreaseMusicsVolume);
        vMenu.soundVolumeSlider = Row<OnSettingsSlider>("Sound", Tab(1), vMenu.LowerSoundsVolume, vMenu.IncreaseSoundsVolume);
        vMenu.aimSensibilitySlider = Row<OnSettingsSlider>("Aim", Tab(2), vMenu.LowerAimSensibility, vMenu.IncreaseAimSensibility);
        vMenu.invertCameraXToggle = Row<OnSettingsToggle>("InvertX", Tab(2), vMenu.InvertCameraX);
        vMenu.invertCameraYToggle = Row<OnSettingsToggle>("InvertY", Tab(2), vMenu.InvertCameraY);
        // The last row added to each tab (Quality, Sound, InvertY) is that tab's bottom
        // selectable. The first test expects Apply's up navigation to point at the bottom row of
        // the tab being shown.
        for (int i = 0; i < 3; i++) vMenu.bottomTabSelectable[i] = Tab(i).GetChild(Tab(i).childCount - 1).GetComponent<Button>();
        vMenu.applySelectable = Scenes.MakeButton("Apply", vRoot.transform, vMenu.Apply);
        vMenu.backSelectable = Scenes.MakeButton("Back", vRoot.transform, vMenu.Back);
        // Set before the open button is made, so GoToSettingsMenu has this root to show.
        vPause.settingsMenu = vRoot;

        Button vOpen = Scenes.MakeButton("SettingsButton", vPause.pauseMenu.transform, vPause.GoToSettingsMenu);
        PauseMenuTests.OpenPause();
        // The menu opens after the pause menu's 0.25 s and takes input after its own 0.5 s.
        Choose(vOpen, pWait);
        return vMenu;
    }

    /// <summary>Focus on pRow, then pTimes released pushes of the UI move action.</summary>
    private static void Push(Component pRow, float pX, int pTimes = 1)
    {
        // Selecting the row first makes it receive the move. Each press is followed by a released
        // frame, so every iteration counts as a separate push rather than one held direction; for
        // example, pTimes 3 gives three steps.
        EventSystem.current.SetSelectedGameObject(pRow.gameObject);
        InputAction vMove = EventSystem.current.GetComponent<InputSystemUIInputModule>().move.action;
        for (int i = 0; i < pTimes; i++)
        {
            vMove.Press(new Vector2(pX, 0f));
            Engine.Step();
            vMove.SetValue(Vector2.zero);
            Engine.Step();
        }
    }

    private static void Press(Component pRow)
    {
        EventSystem.current.SetSelectedGameObject(pRow.gameObject);
        Submit();
    }

    /// <summary>
    /// The header is child 0 of each tab, as OpenSettings adds it first.
    /// </summary>
    private static Component Header(SettingsMenu pMenu, int pTab) => pMenu.tabs[pTab].transform.GetChild(0);

    [Fact]
    public void SettingsTabsWrapAndApplySavesDisplayAndGameplayAndPushesThemToThePlayer()
    {
        SettingsMenu vMenu = OpenSettings();
        // The right arrow is hidden at the start, so the starting resolution is the last one in
        // the list. Three pushes left reach 1280 x 720, the first, which hides the left arrow.
        Assert.False(vMenu.resolutionSelect.rightArrow.activeSelf);
        Assert.Equal("High", vMenu.qualitySelect.linkedText.text);

        // Left from tab 0 wraps to tab 2, and right from tab 2 wraps back to tab 0.
        Push(Header(vMenu, 0), -1f);
        Assert.True(vMenu.tabs[2].activeSelf);
        Assert.Same(vMenu.bottomTabSelectable[2], vMenu.applySelectable.navigation.selectOnUp);
        Push(Header(vMenu, 2), 1f);
        Assert.True(vMenu.tabs[0].activeSelf);

        Press(vMenu.fullScreenToggle);
        Push(vMenu.resolutionSelect, -1f, 3);
        Assert.Equal("1280 x 720", vMenu.resolutionSelect.linkedText.text);
        Assert.False(vMenu.resolutionSelect.leftArrow.activeSelf);
        // One step down from High gives Medium, which Apply stores as quality level 1.
        Push(vMenu.qualitySelect, -1f);
        Assert.Equal("Medium", vMenu.qualitySelect.linkedText.text);

        Push(Header(vMenu, 0), -1f);
        // Aim starts at 0.5, the value Back restores in the second test; one push up gives 0.6.
        Push(vMenu.aimSensibilitySlider, 1f);
        Assert.True(vMenu.aimSensibilitySlider.sliderElements[5].activeSelf);
        Press(vMenu.invertCameraYToggle);
        // Nothing is applied before Apply.
        Assert.True(Screen.fullScreen);

        // Apply writes display settings to Screen and QualitySettings and saves gameplay values to
        // PlayerPrefs, and the camera's Y input inversion follows the saved toggle.
        Press(vMenu.applySelectable);
        Assert.False(Screen.fullScreen);
        Assert.Equal(1280, Screen.currentResolution.width);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("aim_sensibility"), 3);
        Assert.Equal(1, PlayerPrefs.GetInt("invert_camera_y"));
        Assert.True(SonicManager.instance.cameraManager.normalCamera.m_YAxis.m_InvertInput);
        // Apply also closes the menu, so after 0.8 s it is inactive and the pause menu is back.
        Run(0.8f);
        Assert.False(vMenu.gameObject.activeSelf);
        Assert.True(Find<PauseMenu>().pauseMenu.activeSelf);
    }

    [Fact]
    public void VolumesAreSavedAtOnceAndClampedWhileBackDiscardsTheGameplayChanges()
    {
        // 0.4 s ends before the 0.5 s input lock lifts, so the next Back press lands while the
        // menu is locked.
        SettingsMenu vMenu = OpenSettings(0.4f);
        // Back does nothing while the opening animation locks the menu.
        Press(vMenu.backSelectable);
        // After the lock has passed, the menu is still open, which shows that the earlier Back was
        // ignored.
        Run(0.6f);
        Assert.True(vMenu.gameObject.activeSelf);
        Push(Header(vMenu, 0), 1f);
        // Six pushes down are more than enough to reach 0, and the value stays clamped there.
        Push(vMenu.musicVolumeSlider, -1f, 6);
        Assert.Equal(0f, PlayerPrefs.GetFloat("music_volume"));
        Assert.True(vMenu.musicVolumeSlider.emptySliderElement.activeSelf);
        // Volume changes are saved and sent to the FMOD bus at once, without Apply: 0.5 plus one
        // step gives 0.6.
        Push(vMenu.soundVolumeSlider, 1f);
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("sound_volume"), 3);
        Assert.Equal(0.6f, RuntimeManager.GetVolume("Bus:/FX_group"), 3);

        Push(Header(vMenu, 1), 1f);
        // Six steps down from 0.5 stop at 0.1 rather than going lower.
        Push(vMenu.aimSensibilitySlider, -1f, 6);
        // The aim sensitivity stops at 0.1, one element lit.
        Assert.True(vMenu.aimSensibilitySlider.sliderElements[0].activeSelf);
        Assert.False(vMenu.aimSensibilitySlider.emptySliderElement.activeSelf);
        Press(vMenu.invertCameraXToggle);

        // Back discards the aim and X-inversion changes, which were never applied, while the music
        // volume saved earlier stays 0.
        Press(vMenu.backSelectable);
        Run(0.8f);
        Assert.False(vMenu.gameObject.activeSelf);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("aim_sensibility"));
        Assert.Equal(0, PlayerPrefs.GetInt("invert_camera_x"));
        Assert.Equal(0f, PlayerPrefs.GetFloat("music_volume"));
    }

    /// <summary>The axis menu with a part for each field: outlines, images, texts, sprites, ten volume elements.</summary>
    private static SettingMenuButtonSelect BuildAxisMenu()
    {
        SettingMenuButtonSelect vMenu = Scenes.Add<SettingMenuButtonSelect>("SettingMenu");
        // Only public fields of the listed types get parts; other fields keep their defaults.
        foreach (System.Reflection.FieldInfo vField in typeof(SettingMenuButtonSelect).GetFields())
        {
            System.Type vType = vField.FieldType;
            if (vType == typeof(GameObject)) vField.SetValue(vMenu, Scenes.Make(vField.Name, vMenu.transform));
            else if (vType == typeof(Image)) vField.SetValue(vMenu, Scenes.Add<Image>(vField.Name, vMenu.transform));
            else if (vType == typeof(TMP_Text)) vField.SetValue(vMenu, Scenes.Add<TMP_Text>(vField.Name, vMenu.transform));
            else if (vType == typeof(Sprite)) vField.SetValue(vMenu, new Sprite());
            else if (vType == typeof(GameObject[]))
            {
                // The volume test expects audioVolumeElements[9] to go dark when the volume drops
                // from 1 to 0.9.
                GameObject[] vParts = new GameObject[10];
                for (int i = 0; i < 10; i++) vParts[i] = Scenes.Make(vField.Name + i, vMenu.transform);
                vField.SetValue(vMenu, vParts);
            }
        }
        // One frame lets the menu start up, after which the first row (the toggle) is outlined and
        // shows the on sprite.
        Engine.Step();
        return vMenu;
    }

    /// <summary>The owner's frames, each followed by Navigation: the axis held pHeld frames, then released.</summary>
    private static void Hold(SettingMenuButtonSelect pMenu, string pAxis, float pValue, int pHeld = 1)
    {
        // After the pHeld input frames, 15 idle frames follow, which the tests rely on to outlast
        // the lockout so the next Hold starts fresh. With pHeld 6, the held stick still moves only
        // one row.
        for (int i = 0; i < pHeld + 15; i++)
        {
            Input.SetAxis(pAxis, i < pHeld ? pValue : 0f);
            Engine.Step();
            pMenu.Navigation();
        }
    }

    private static void PressSubmit(SettingMenuButtonSelect pMenu)
    {
        Input.PressButton("Submit");
        Engine.Step();
        pMenu.Navigation();
    }

    [Fact]
    public void AxisSettingsMenuStepsThroughItsRowsAndApplyChangesTheScreen()
    {
        SettingMenuButtonSelect vMenu = BuildAxisMenu();
        Assert.True(vMenu.toggleOutline.activeSelf);
        Assert.Same(vMenu.toggleOnSprite, vMenu.toggleImage.sprite);

        // Submit on the toggle row switches its sprite to off.
        PressSubmit(vMenu);
        Assert.Same(vMenu.toggleOffSprite, vMenu.toggleImage.sprite);
        // A held stick steps once per 0.2 s lockout.
        Hold(vMenu, "Vertical", -1f, 6);
        // Six held frames moved one row, from the toggle (row 0) to resolution (row 1).
        Assert.Equal(1, vMenu.selectedButton);
        Assert.True(vMenu.resolutionOutline.activeSelf);
        // Two steps left from the starting resolution reach 1280 x 720.
        Hold(vMenu, "Horizontal", -1f);
        Hold(vMenu, "Horizontal", -1f);
        Assert.Equal("1280 x 720", vMenu.resolutionText.text);
        Hold(vMenu, "Vertical", -1f);
        Hold(vMenu, "Horizontal", -1f);
        Assert.Equal("Medium", vMenu.qualityText.text);
        Hold(vMenu, "Vertical", -1f);
        // Row 3 is the audio volume. One step left lowers the master bus to 0.9 at once, while the
        // resolution stays 1920 wide until Apply.
        Hold(vMenu, "Horizontal", -1f);
        Assert.Equal(0.9f, RuntimeManager.GetVolume("Bus:/"), 3);
        Assert.False(vMenu.audioVolumeElements[9].activeSelf);
        Assert.Equal(1920, Screen.currentResolution.width);

        Hold(vMenu, "Vertical", -1f);
        // Row 4 is the first bottom button; submitting it applies the resolution, fullscreen off
        // and quality level 1.
        Assert.Equal(4, vMenu.selectedButton);
        PressSubmit(vMenu);
        Assert.Equal(1280, Screen.currentResolution.width);
        Assert.False(Screen.fullScreen);
        Assert.Equal(1, QualitySettings.GetQualityLevel());

        // Up from the second bottom button skips the first, which sits beside it.
        Hold(vMenu, "Horizontal", 1f);
        Assert.Equal(5, vMenu.selectedButton);
        Hold(vMenu, "Vertical", 1f);
        Assert.Equal(3, vMenu.selectedButton);
        // Landing on row 3 outlines its left arrow.
        Assert.True(vMenu.audioArrowLeftOutline.activeSelf);
    }
}
