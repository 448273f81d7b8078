using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-level HUD: speed, rings, timers, race countdown, aim, fade and results. Times are shown as
/// minutes:seconds.hundredths, 83.456 s as "01:23.45".
/// </summary>
public class UIManager : MonoBehaviour
{
    [Header("HUD")]
    public TMP_Text speedText;
    public TMP_Text ringText;
    public TMP_Text timerText;
    public TMP_Text bestTimeText;

    [Header("Countdown")]
    public TMP_Text countdownText;

    [Header("Aim")]
    public GameObject aim;
    public Image aimImage;
    public Image aimTimerImage;

    [Header("Results")]
    public GameObject resultsPanel;
    public TMP_Text resultsText;

    [Space]
    public Image fade;

    private Coroutine _hidingCountdown;

    public void UpdateUI(bool pIsRunning, float pSpeed, int pRingCount, float pTimer)
    {
        // The speed only means something while running, so it is hidden while walking.
        speedText.gameObject.SetActive(pIsRunning);
        if (pIsRunning)
        {
            speedText.text = Mathf.RoundToInt(pSpeed).ToString();
        }

        ringText.text = pRingCount.ToString();
        timerText.text = FormatTime(pTimer);
    }

    public void SetBestTime(float pBestTime)
    {
        bestTimeText.text = FormatTime(pBestTime);
    }

    /// <summary>
    /// Shows "3", "2", "1" a second each, then "GO!", and returns at once so the player gets
    /// control as "GO!" shows; "GO!" is hidden a second later.
    /// </summary>
    public IEnumerator StartingCountdown()
    {
        // A hide left from an earlier countdown would otherwise blank this one.
        if (_hidingCountdown != null)
        {
            StopCoroutine(_hidingCountdown);
        }

        countdownText.gameObject.SetActive(true);

        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }

        countdownText.text = "GO!";
        _hidingCountdown = StartCoroutine(HidingCountdown());
    }

    private IEnumerator HidingCountdown()
    {
        yield return new WaitForSeconds(1f);

        countdownText.gameObject.SetActive(false);
        _hidingCountdown = null;
    }

    public void FadeOut(float pDuration)
    {
        // The fade object stays inactive between fades so it never blocks the HUD.
        fade.gameObject.SetActive(true);
        StartCoroutine(FadingOut(pDuration));
    }

    private IEnumerator FadingOut(float pDuration)
    {
        float vEllapsed = 0f;
        fade.color = new Color(0, 0, 0, 0);

        while (vEllapsed < pDuration)
        {
            vEllapsed += Time.deltaTime;
            fade.color = new Color(0, 0, 0, Mathf.Lerp(0, 1, vEllapsed / pDuration));

            yield return null;
        }

        // Sets full black because the last lerp step can stop short of it.
        fade.color = Color.black;
    }

    public void ActivateAiming(bool pActivate)
    {
        aim.SetActive(pActivate);
    }

    /// <summary>
    /// pTimer runs from 0 to 1 over the aim duration.
    /// </summary>
    public void SetAimTimer(float pTimer)
    {
        aimTimerImage.fillAmount = pTimer;
    }

    public void SetAimColor(bool pHasTarget, Color pColor = default)
    {
        aimImage.color = pHasTarget ? pColor : Color.white;
    }

    /// <summary>
    /// Appends one line to the results: the name and time, or "DNF" when not finished.
    /// </summary>
    public void AddResult(string pName, float pTimer, bool pHasFinished)
    {
        string vLine = pName + " " + (pHasFinished ? FormatTime(pTimer) : "DNF");

        if (string.IsNullOrEmpty(resultsText.text))
        {
            resultsText.text = vLine;
        }
        else
        {
            resultsText.text += "\n" + vLine;
        }
    }

    public void ShowResults()
    {
        resultsPanel.SetActive(true);
    }

    private string FormatTime(float pTime)
    {
        // Hundredths are truncated, not rounded, so a shown time is never better than the real
        // one.
        int vHundredths = Mathf.FloorToInt(pTime * 100f);
        int vMinutes = vHundredths / 6000;
        int vSeconds = vHundredths / 100 % 60;

        return vMinutes.ToString("00") + ":" + vSeconds.ToString("00") + "." + (vHundredths % 100).ToString("00");
    }
}
