/*
 * An on/off settings row. SetToggle swaps the image sprite and uses the inherited selectedColor or
 * normalColor for the on and off looks. The outline follows selection and is hidden on enable and
 * on disable, so a row shown again starts unhighlighted.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OnSettingsToggle : OnSelectButton
{
    #region Members
    
    [Header("Toggle")]
    public Image toggleImage;
    [Space]
    public Sprite activatedToggleSprite;
    public Sprite deactivatedToggleSprite;
    [Space]
    public GameObject toggleOutline;
    
    #endregion
    
    /// <summary>
    /// Sets only the look. The caller keeps the value and passes it in after each change, as
    /// SettingsMenu does after flipping its own flags.
    /// </summary>
    public void SetToggle(bool pIsToggled)
    {
        if (pIsToggled)
        {
            toggleImage.color = selectedColor;
            toggleImage.sprite = activatedToggleSprite;
        }
        else
        {
            toggleImage.color = normalColor;
            toggleImage.sprite = deactivatedToggleSprite;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        toggleOutline.SetActive(false);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        toggleOutline.SetActive(false);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        toggleOutline.SetActive(true);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        
        toggleOutline.SetActive(false);
    }
}
