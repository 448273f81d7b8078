// Stand-in for UnityEngine.EventSystems: the current EventSystem and its selection, which sends
// OnDeselect and OnSelect to the handlers of the old and new object, and the handler interfaces.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData pEventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData pEventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData pEventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData pEventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem pEventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem pEventSystem) : base(pEventSystem) { }
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        private GameObject _selected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject => _selected;

        protected virtual void OnEnable()
        {
            current = this;
        }

        public void SetSelectedGameObject(GameObject pSelected)
        {
            if (_selected == pSelected) return;
            BaseEventData vData = new BaseEventData(this);
            if (_selected != null)
            {
                foreach (IDeselectHandler vHandler in _selected.GetComponents<IDeselectHandler>()) vHandler.OnDeselect(vData);
            }
            _selected = pSelected;
            if (_selected != null)
            {
                foreach (ISelectHandler vHandler in _selected.GetComponents<ISelectHandler>()) vHandler.OnSelect(vData);
            }
        }
    }
}
