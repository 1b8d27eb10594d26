// Stand-in for UnityEngine.EventSystems: the event system's selection and the pointer click event.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        protected virtual void OnEnable()
        {
            if (current == null)
                current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
                return;
            var data = new BaseEventData(this);
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null && old.GetComponent<UnityEngine.UI.Selectable>() != null)
                old.GetComponent<UnityEngine.UI.Selectable>().OnDeselect(data);
            if (selected != null && selected.GetComponent<UnityEngine.UI.Selectable>() != null)
                selected.GetComponent<UnityEngine.UI.Selectable>().OnSelect(data);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public InputButton button;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
