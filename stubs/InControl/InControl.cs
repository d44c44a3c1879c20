// Stand-in for InControl: player action sets with key and mouse bindings read from UnityEngine.Input, one- and
// two-axis actions, listening for a new binding (driven each frame by InControlManager), saving and loading bindings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public enum Key { None, Escape, Tab, A, C, D, E, I, P, Q, R, S, T, U, W, X, Y, Z, LeftShift, RightShift, LeftControl, LeftAlt }

    public enum Mouse { NegativeX, PositiveX, NegativeY, PositiveY }

    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }
        internal abstract float GetValue();
        internal abstract bool WasPressed();
        internal abstract string Save();

        public bool Equals(BindingSource other) => other is object && Save() == other.Save();
        public override bool Equals(object obj) => Equals(obj as BindingSource);
        public override int GetHashCode() => Save().GetHashCode();
        public static bool operator ==(BindingSource a, BindingSource b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);

        internal static BindingSource Load(string text)
        {
            var parts = text.Split(':');
            return parts[0] == "Key" ? new KeyBindingSource((Key)Enum.Parse(typeof(Key), parts[1])) : (BindingSource)new MouseBindingSource((Mouse)Enum.Parse(typeof(Mouse), parts[1]));
        }
    }

    public class KeyBindingSource : BindingSource
    {
        public Key Control { get; }
        public KeyBindingSource(Key key) { Control = key; }

        internal static KeyCode ToKeyCode(Key key) => (KeyCode)Enum.Parse(typeof(KeyCode), key.ToString());
        internal static Key FromKeyCode(KeyCode code) => Enum.TryParse(code.ToString(), out Key key) ? key : Key.None;

        public override string Name => Control.ToString();
        internal override float GetValue() => Input.GetKey(ToKeyCode(Control)) ? 1f : 0f;
        internal override bool WasPressed() => Input.GetKeyDown(ToKeyCode(Control));
        internal override string Save() => "Key:" + Control;
    }

    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; }
        public MouseBindingSource(Mouse mouse) { Control = mouse; }

        public override string Name => Control switch
        {
            Mouse.NegativeX => "Mouse Left", Mouse.PositiveX => "Mouse Right", Mouse.NegativeY => "Mouse Down", _ => "Mouse Up"
        };

        internal override float GetValue() => Control switch
        {
            Mouse.NegativeX => Math.Max(0f, -Input.GetAxis("Mouse X")),
            Mouse.PositiveX => Math.Max(0f, Input.GetAxis("Mouse X")),
            Mouse.NegativeY => Math.Max(0f, -Input.GetAxis("Mouse Y")),
            _ => Math.Max(0f, Input.GetAxis("Mouse Y")),
        };

        internal override bool WasPressed() => false;

        internal override string Save() => "Mouse:" + Control;
    }

    /// <summary>
    /// Of these flags, this stub only reads IncludeKeys. InControl also listens for mouse buttons,
    /// controllers and the scroll wheel when the matching flags are set, and it applies the
    /// duplicate-binding options.
    /// </summary>
    public class BindingListenOptions
    {
        public bool AllowDuplicateBindingsPerSet, IncludeControllers, IncludeKeys = true, IncludeModifiersAsFirstClassKeys, IncludeMouseButtons,
            IncludeMouseScrollWheel, IncludeNonStandardControls, IncludeUnknownControllers, UnsetDuplicateBindingsOnSet;

        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction> OnBindingEnded;
    }

    public class PlayerAction
    {
        private readonly List<BindingSource> _bindings = new List<BindingSource>();
        private readonly List<BindingSource> _defaults = new List<BindingSource>();

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public BindingListenOptions ListenOptions { get; set; }
        public bool IsListeningForBinding { get; private set; }
        public ReadOnlyCollection<BindingSource> Bindings => _bindings.AsReadOnly();

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            owner.Actions.Add(this);
        }

        public float RawValue => _bindings.Count == 0 ? 0f : _bindings.Max(b => b.GetValue());
        public bool IsPressed => RawValue > 0f;
        public bool WasPressed => _bindings.Any(b => b.WasPressed());

        public void AddDefaultBinding(Key key) => AddDefaultBinding(new KeyBindingSource(key));
        public void AddDefaultBinding(Mouse mouse) => AddDefaultBinding(new MouseBindingSource(mouse));

        public void AddDefaultBinding(BindingSource binding)
        {
            _defaults.Add(binding);
            AddBinding(binding);
        }

        public bool AddBinding(BindingSource binding)
        {
            if (_bindings.Contains(binding)) return false;
            _bindings.Add(binding);
            return true;
        }

        public void RemoveBindingAt(int index) => _bindings.RemoveAt(index);
        public void ClearBindings() => _bindings.Clear();

        public void ResetBindings()
        {
            _bindings.Clear();
            _bindings.AddRange(_defaults);
        }

        public void ListenForBinding()
        {
            foreach (var action in Owner.Actions) action.StopListeningForBinding();
            IsListeningForBinding = true;
        }

        public void StopListeningForBinding()
        {
            if (!IsListeningForBinding) return;
            IsListeningForBinding = false;
            (ListenOptions ?? Owner.ListenOptions).OnBindingEnded?.Invoke(this);
        }

        /// <summary>The next key pressed goes to OnBindingFound, and is added when it returns true.</summary>
        internal void Listen()
        {
            var options = ListenOptions ?? Owner.ListenOptions;
            if (!options.IncludeKeys) return;
            // Only keys named in this stub's short Key list can be bound here, while InControl's
            // Key covers the whole keyboard.
            foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
            {
                if (!Input.GetKeyDown(code)) continue;
                var key = KeyBindingSource.FromKeyCode(code);
                if (key == Key.None) continue;
                var binding = new KeyBindingSource(key);
                if (options.OnBindingFound != null && !options.OnBindingFound(this, binding)) return;
                if (AddBinding(binding)) options.OnBindingAdded?.Invoke(this, binding);
                StopListeningForBinding();
                return;
            }
        }
    }

    public class PlayerOneAxisAction
    {
        private readonly PlayerAction _negative, _positive;
        internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive) { _negative = negative; _positive = positive; }
        public float RawValue => _positive.RawValue - _negative.RawValue;
        public float Value => RawValue;
        public bool WasPressed => _negative.WasPressed || _positive.WasPressed;
        public static implicit operator float(PlayerOneAxisAction action) => action.Value;
    }

    public class PlayerTwoAxisAction
    {
        private readonly PlayerOneAxisAction _x, _y;
        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            _x = new PlayerOneAxisAction(negativeX, positiveX);
            _y = new PlayerOneAxisAction(negativeY, positiveY);
        }
        public float X => _x.Value;
        public float Y => _y.Value;
    }

    public abstract class PlayerActionSet
    {
        internal static readonly List<WeakReference<PlayerActionSet>> Sets = new List<WeakReference<PlayerActionSet>>();

        public List<PlayerAction> Actions { get; } = new List<PlayerAction>();
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        protected PlayerActionSet() { Sets.Add(new WeakReference<PlayerActionSet>(this)); }

        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive) => new PlayerOneAxisAction(negative, positive);
        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
            => new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);

        public PlayerAction GetPlayerActionByName(string name) => Actions.FirstOrDefault(a => a.Name == name);

        public void Reset()
        {
            foreach (var action in Actions) action.ResetBindings();
        }

        /// <summary>
        /// Bindings are saved here as plain "name=binding,binding" lines, one per action.
        /// InControl's own Save writes an encoded binary string, so data saved by one cannot be
        /// loaded by the other.
        /// </summary>
        public string Save() => string.Join("\n", Actions.Select(a => a.Name + "=" + string.Join(",", a.Bindings.Select(b => b.Save()))));

        public void Load(string data)
        {
            foreach (var line in data.Split('\n'))
            {
                var parts = line.Split('=');
                var action = GetPlayerActionByName(parts[0]);
                if (action == null || parts.Length < 2) continue;
                action.ClearBindings();
                foreach (var b in parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries)) action.AddBinding(BindingSource.Load(b));
            }
        }
    }

    /// <summary>Drives listening for bindings each frame; it sits on the boot objects.</summary>
    public class InControlManager : MonoBehaviour
    {
        private void Update()
        {
            foreach (var weak in PlayerActionSet.Sets.ToArray())
            {
                if (!weak.TryGetTarget(out var set)) { PlayerActionSet.Sets.Remove(weak); continue; }
                foreach (var action in set.Actions.ToArray())
                    if (action.IsListeningForBinding) { action.Listen(); break; }
            }
        }
    }
}
