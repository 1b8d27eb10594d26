// Stand-in for UnityEngine.UI.Selectable and ColorBlock: interactable state, colours and selection.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                var cb = new ColorBlock();
                cb.normalColor = new Color(1f, 1f, 1f, 1f);
                cb.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                cb.pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f);
                cb.disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f);
                return cb;
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] bool m_Interactable = true;

        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        /// <summary>
        /// Only this field's own flag counts here, whereas Unity also returns false when a parent
        /// CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }

        public virtual void Select()
        {
            if (EventSystem.current == null)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }
}
