/*
 * Gives a menu button a selected look and a normal look, switched by EventSystem select and
 * deselect events: sprite when one is set, tint, outline and text opacity. Selecting also plays a
 * hover sound, and submitting plays a click sound. OnEnable and OnDisable restore the normal look,
 * so a button hidden while selected returns unhighlighted. Subclasses override the virtual
 * handlers and call the base version to keep this behavior.
 */
using FMOD.Studio;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Script used by some button of the game, it just do an animation when selected and play diverse sound effects for each event
public class OnSelectButton : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler
{
    public Image backgroundImage;

    [Space]
    public Sprite SelectedSprite;
    public Sprite normalSprite;

    [Space]
    public Color selectedColor = Color.white;
    public Color normalColor = new Color(0.3490566f, 0.3490566f, 0.3490566f);

    [Space]
    public TMP_Text text;

    [Space]
    public GameObject outline;

    /// <summary>
    /// Set true on select and false on deselect or disable; protected so subclasses can read it.
    /// </summary>
    protected bool _isSelected;

    protected virtual void OnEnable()
    {
        if (normalSprite != null)
        {
            backgroundImage.sprite = normalSprite;
        }

        backgroundImage.color = normalColor;
        // outline is used without a null check, so it must be assigned; text may be left empty.
        outline.SetActive(false);
        if (text != null)
        {
            // Unselected text is white at 75% opacity; selection raises it to full.
            text.color = new Color(1, 1, 1, 0.75f);
        }
    }

    public virtual void OnSelect(BaseEventData eventData)
    {
        if (SelectedSprite != null)
        {
            backgroundImage.sprite = SelectedSprite;
        }

        backgroundImage.color = selectedColor;
        outline.SetActive(true);
        if (text != null)
        {
            text.color = Color.white;
        }

        RuntimeManager.PlayOneShot("event:/UX/menu hover");

        _isSelected = true;
    }

    public virtual void OnDeselect(BaseEventData eventData)
    {
        if (normalSprite != null)
        {
            backgroundImage.sprite = normalSprite;
        }

        backgroundImage.color = normalColor;
        outline.SetActive(false);
        if (text != null)
        {
            text.color = new Color(1, 1, 1, 0.75f);
        }

        _isSelected = false;
    }

    protected virtual void OnDisable()
    {
        if (normalSprite != null)
        {
            backgroundImage.sprite = normalSprite;
        }

        backgroundImage.color = normalColor;
        outline.SetActive(false);
        if (text != null)
        {
            text.color = new Color(1, 1, 1, 0.75f);
        }

        _isSelected = false;
    }

    public virtual void OnSubmit(BaseEventData eventData)
    {
        RuntimeManager.PlayOneShot("event:/UX/menu click");
    }
}
