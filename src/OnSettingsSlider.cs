/*
 * Drives a ten-step slider row. SetSlider maps a value from 0 to 1 to a number of lit elements and
 * shows the empty marker when that number is zero.
 */
using UnityEngine;

public class OnSettingsSlider : OnSettingsSelect
{
    #region Members

    [Header("Slider")]
    public GameObject[] sliderElements;
    public GameObject emptySliderElement;
    
    #endregion

    public void SetSlider(float pValue)
    {
        // Rounds to tenths. For example, 0.64 gives 6, which lights indexes 0 to 5, and 0.04 gives
        // 0, which shows only emptySliderElement.
        int vValueDisplayed = Mathf.RoundToInt(pValue * 10);

        // Plays on every call, including the setup calls SettingsMenu makes each time it is
        // enabled.
        FMODUnity.RuntimeManager.PlayOneShot("event:/UX/menu hover");
        
        if (vValueDisplayed == 0)
        {
            emptySliderElement.SetActive(true);
            
            for (int i = 0; i < sliderElements.Length; i++)
            {
                sliderElements[i].SetActive(false);
            }
        }
        else
        {
            emptySliderElement.SetActive(false);
            
            for (int i = 0; i < sliderElements.Length; i++)
            {
                if (i <= vValueDisplayed - 1)
                {
                    sliderElements[i].SetActive(true);
                }
                else
                {
                    sliderElements[i].SetActive(false);
                }
            }
        }
    }
}
