// Stand-in for UnityEngine.UI: graphics keep their colour, image and text; selectables keep their
// interactable state and navigation; a Button's onClick runs on submit or click when it is interactable,
// which a CanvasGroup with interactable off on it or a parent prevents, as in Unity.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public struct Navigation
    {
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Navigation navigation;

        public bool IsInteractable()
        {
            for (Transform vNode = transform; vNode != null; vNode = vNode.parent)
            {
                CanvasGroup vGroup = vNode.GetComponent<CanvasGroup>();
                if (vGroup != null && !vGroup.interactable) return false;
            }
            return interactable;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        private void Press()
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }

        public virtual void OnSubmit(BaseEventData pEventData) => Press();

        public virtual void OnPointerClick(PointerEventData pEventData) => Press();
    }

    public class ScrollRect : UIBehaviour { }
}
