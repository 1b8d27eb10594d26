// Stand-in for UnityEngine.EventSystems: the event system's selection, the pointer click, enter and exit events, and the
// EventTrigger component that hands enter and exit on to its entries.
using System.Collections.Generic;
using UnityEngine.Events;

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

        /// <summary>
        /// This stub calls OnDeselect and OnSelect only on a Selectable component, and changes
        /// currentSelectedGameObject before OnDeselect runs. Unity sends the events to every
        /// deselect and select handler on the object, and sends the deselect before the change.
        /// </summary>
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

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1
    }

    // The pointer's events on its object, each handed to the entries listening for it (set in the inspector).
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers)
                if (e.eventID == id)
                    e.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
    }
}
