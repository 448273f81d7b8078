/*
 * Turns horizontal moves into left and right UnityEvents while this settings row is selected, and
 * lights its outlines and label only while it is selected. Update polls the move action of the
 * InputSystemUIInputModule on the EventSystem found in Start. When waitForSwitch is set, the
 * Switching coroutine holds _isSwitching until the horizontal axis is back near rest, so one push
 * fires one event. Owners set the arrows and label text through the public setters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using TMPro;

public class OnSettingsSelect : OnSelectButton
{
    #region Members

    [Header("Parameter")] 
    public bool waitForSwitch = true;
    
    [Header("Linked objects")]
    public GameObject[] linkedOutlines;
    public TMP_Text linkedText;
    [Space]
    public GameObject leftArrow;
    public GameObject rightArrow;
    
    [Header("Move events")]
    public UnityEvent moveLeftEvent;
    public UnityEvent moveRightEvent;
    
    /// <summary>
    /// Found once in Start and read every frame by Update and Switching, which fetch the
    /// InputSystemUIInputModule from it, so that component has to sit on the same object.
    /// </summary>
    private EventSystem _eventSystem;
    private bool _isSwitching;
    
    #endregion

    #region Initialization

    private void Start()
    {
        _eventSystem = FindObjectOfType<EventSystem>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        foreach (var vOutline in linkedOutlines)
        {
            vOutline.SetActive(false);
        }

        if (linkedText != null)
        {
            // The unselected look is white at 0.75 alpha. It is restored on enable and on disable,
            // so a row shown again never keeps the selected look.
            this.linkedText.color = new Color(1f, 1f, 1f, 0.75f);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        foreach (var vOutline in linkedOutlines)
        {
            vOutline.SetActive(false);
        }

        if (linkedText != null)
        {
            this.linkedText.color = new Color(1f, 1f, 1f, 0.75f);
        }
    }
    
    #endregion

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        // Cleared so a newly selected row takes a move at once, even if a Switching wait started
        // during an earlier selection is still running.
        _isSwitching = false;
        foreach (var vOutline in linkedOutlines)
        {
            vOutline.SetActive(true);
        }
        
        if (linkedText != null)
        {
            this.linkedText.color = Color.white;
        }
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        
        foreach (var vOutline in linkedOutlines)
        {
            vOutline.SetActive(false);
        }
        
        if (linkedText != null)
        {
            this.linkedText.color = new Color(1f, 1f, 1f, 0.75f);
        }
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        // Replaces the inherited submit handling with nothing, so this row reacts only to
        // horizontal moves.
        return;
    }

    public void ActivateRightArrow(bool pActivate)
    {
        rightArrow.SetActive(pActivate);
    }

    public void ActivateLeftArrow(bool pActivate)
    {
        leftArrow.SetActive(pActivate);
    }

    public void SetLinkedText(string pString)
    {
        linkedText.text = pString;
    }

    public void Update()
    {
        // triggered is true only on the frame the action fires. A mostly vertical move passes
        // neither 0.5 test below, yet it still reaches the Switching step.
        if (_isSelected && _eventSystem.GetComponent<InputSystemUIInputModule>().move.action.triggered && !_isSwitching)
        {
            if (_eventSystem.GetComponent<InputSystemUIInputModule>().move.action.ReadValue<Vector2>().x > 0.5f)
            {
                moveRightEvent.Invoke();
            }
            else if (_eventSystem.GetComponent<InputSystemUIInputModule>().move.action.ReadValue<Vector2>().x < -0.5f)
            {
                moveLeftEvent.Invoke();
            }

            if (waitForSwitch)
            {
                // The coroutine runs synchronously up to its first check. If x is already within
                // 0.25, it clears the flag at once. A push to x = 0.9 instead blocks further moves
                // until the stick falls back to 0.25 or less.
                StartCoroutine(Switching());
            }
        }
    }

    IEnumerator Switching()
    {
        _isSwitching = true;
        
        while (Mathf.Abs(_eventSystem.GetComponent<InputSystemUIInputModule>().move.action.ReadValue<Vector2>().x) > 0.25f)
        {
            yield return null;
        }
        
        _isSwitching = false;
    }
}
