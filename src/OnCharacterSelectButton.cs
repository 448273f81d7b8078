/*
 * Extends the shared select button: selecting it passes its sibling index to
 * menuCharacterSelect.SetCameraPosition, and submitting plays its own FMOD event, when set, before
 * the base click sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using FMODUnity;

public class OnCharacterSelectButton : OnSelectButton
{
    public MenuCharacterSelect menuCharacterSelect;

    [Space]
    [EventRef] public string characterEvent;

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        menuCharacterSelect.SetCameraPosition(transform.GetSiblingIndex());
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        if(characterEvent != "")
        {
            RuntimeManager.PlayOneShot(characterEvent);
        }

        base.OnSubmit(eventData);
    }
}
