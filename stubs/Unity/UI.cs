// Stand-in for UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems and TextMeshPro: the widgets' values and
// events, and an event system the host points and clicks with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Persistent listeners are what a scene or prefab file holds: they follow Instantiate to the clone.</summary>
    public abstract class UnityEventBase
    {
        private List<(Object target, MethodInfo method)> _persistent = new List<(Object, MethodInfo)>();

        protected void AddPersistent(Delegate call)
        {
            if (!(call.Target is Object target)) throw new ArgumentException("A persistent listener's target is a UnityEngine.Object");
            _persistent.Add((target, call.Method));
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var (target, method) in _persistent.ToArray())
                if (target != null) method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
        }

        internal UnityEventBase CloneRemapped(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy._persistent = _persistent.Select(p => (map.TryGetValue(p.target, out var t) ? t : p.target, p.method)).ToList();
            copy.ClearRuntime();
            return copy;
        }

        protected abstract void ClearRuntime();
    }

    /// <summary>
    /// This UnityEvent has no AddListener for runtime listeners, unlike Unity's, so only persistent
    /// listeners ever fire when it is invoked.
    /// </summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        protected override void ClearRuntime() { }
        public void Invoke() => InvokePersistent(null);
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        protected override void ClearRuntime() => _listeners = new List<UnityAction<T0>>();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in _listeners.ToArray()) l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>The host points at a UI object and clicks it; the pointer is over UI while that object is active.</summary>
    public class EventSystem
    {
        /// <summary>
        /// EventSystem.current is a fixed instance here and is never null, unlike Unity, where it
        /// stays null until an EventSystem component is enabled in a scene.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        private GameObject _pointed;

        /// <summary>
        /// Whether the pointer is over UI comes only from the last PointAt target in this stub,
        /// with no raycast against the screen as Unity does.
        /// </summary>
        public bool IsPointerOverGameObject() => _pointed != null && _pointed.activeInHierarchy;

        private static T[] Handlers<T>(GameObject target) => target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.enabled).ToArray();

        public void PointAt(GameObject target)
        {
            if (_pointed == target) return;
            var data = new PointerEventData(this);
            if (_pointed != null)
                foreach (var h in Handlers<IPointerExitHandler>(_pointed)) h.OnPointerExit(data);
            _pointed = target;
            if (target != null && target.activeInHierarchy)
                foreach (var h in Handlers<IPointerEnterHandler>(target)) h.OnPointerEnter(data);
        }

        public void Click(GameObject target)
        {
            PointAt(target);
            if (!target.activeInHierarchy) throw new InvalidOperationException($"'{target.name}' is not shown");
            var data = new PointerEventData(this);
            // Click handlers on the target run with any Button placed last, whereas Unity calls
            // the handlers in the order of the components on the object.
            foreach (var h in Handlers<IPointerClickHandler>(target).OrderBy(h => h is UI.Button)) h.OnPointerClick(data);
        }
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor;

        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f) };
    }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        private float _value;

        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (value == _isOn) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum FontStyles { Normal = 0, Strikethrough = 64 }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public FontStyles fontStyle;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        private int _value;

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public int value
        {
            get => _value;
            set
            {
                if (options.Count == 0 || value == _value) return;
                _value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }
    }
}
