// Stand-in of Unity's UI: events (UnityEngine.Events), the event system (UnityEngine.EventSystems)
// and the UI components (UnityEngine.UI) the scripts use, with their events and navigation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public IReadOnlyList<UnityAction> Listeners { get { return listeners; } }
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public IReadOnlyList<UnityAction<T0>> Listeners { get { return listeners; } }
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToList()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : Behaviour
    {
        static EventSystem current_;
        public static EventSystem current
        {
            get { return current_ ? current_ : current_ = Object.FindObjectOfType<EventSystem>(); }
            set { current_ = value; }
        }
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// Only stores the object; Unity also sends deselect and select events to the old and new
        /// selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour { }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    /// <summary>Navigation is automatic: the nearest interactable selectable above or below.</summary>
    public class Selectable : Behaviour
    {
        public bool interactable = true;

        public Selectable FindSelectableOnUp() { return Find(1); }
        public Selectable FindSelectableOnDown() { return Find(-1); }

        Selectable Find(int direction)
        {
            var here = transform.position;
            return Object.FindObjectsOfType<Selectable>()
                .Where(s => s != this && s.enabled && s.interactable && (s.transform.position.y - here.y) * direction > 0)
                .OrderBy(s => Vector3.Distance(s.transform.position, here)).FirstOrDefault();
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool isOn_;

        public bool isOn
        {
            get { return isOn_; }
            set
            {
                if (isOn_ == value) return;
                isOn_ = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
        public bool isFocused { get; private set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            foreach (var f in Object.FindObjectsOfType<InputField>()) f.isFocused = false;
            isFocused = true;
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
}
