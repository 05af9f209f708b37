// Stand-in for Unity's Input System package (UnityEngine.InputSystem), a device layer: devices
// added and removed raise onDeviceChange; a key pressed on a stand-in Keyboard reaches the legacy
// Input.GetKeyDown and every enabled action whose map takes that keyboard and whose binding names
// the key. Buttons fire started and performed on press, canceled on release; a 2D vector fires
// started when it leaves zero, performed on each change, canceled when it returns to zero.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected }
    public enum InputActionType { Value, Button, PassThrough }

    public class InputDevice
    {
        public string name { get; internal set; }
        public override string ToString() => name;
    }

    /// <summary>
    /// Gamepad and Joystick have no controls here, so they only appear in the device list and in
    /// change events.
    /// </summary>
    public class Gamepad : InputDevice { }
    public class Joystick : InputDevice { }

    public class Keyboard : InputDevice
    {
        internal readonly HashSet<string> held = new HashSet<string>();

        /// <summary>The stand-in's own entry point: a key goes down (keys are named as in bindings: "space", "d").</summary>
        public void Press(string key)
        {
            if (!held.Add(key)) return;
            Input.keysDown.Add(key);
            InputActionMap.Route(this, key, true);
        }

        public void Release(string key)
        {
            if (held.Remove(key)) InputActionMap.Route(this, key, false);
        }
    }

    public static class InputSystem
    {
        static readonly List<InputDevice> connected = new List<InputDevice>();

        public static IReadOnlyList<InputDevice> devices => connected.ToList();
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            int sameType = connected.Count(d => d is T);
            var device = new T { name = typeof(T).Name + (sameType == 0 ? "" : sameType.ToString()) };
            connected.Add(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (connected.Remove(device)) onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        internal static void RemoveAll()
        {
            connected.Clear();
            onDeviceChange = null;
            InputActionMap.enabledMaps.Clear();
        }
    }

    public class InputActionMap : IDisposable
    {
        internal static readonly List<InputActionMap> enabledMaps = new List<InputActionMap>();
        internal readonly List<InputAction> actions = new List<InputAction>();

        public string name { get; }
        public InputDevice[] devices { get; set; }
        public bool enabled => enabledMaps.Contains(this);

        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type)
        {
            var action = new InputAction { name = name, type = type };
            actions.Add(action);
            return action;
        }

        public void Enable()
        {
            if (!enabled) enabledMaps.Add(this);
        }

        /// <summary>An action still held when its map turns off is canceled, as Unity does.</summary>
        public void Disable()
        {
            if (!enabledMaps.Remove(this)) return;
            foreach (var action in actions.Where(a => a.value != Vector2.zero)) action.Set(Vector2.zero);
        }

        public void Dispose() => Disable();

        internal static void Route(Keyboard keyboard, string key, bool pressed)
        {
            foreach (var map in enabledMaps.ToList())
            {
                if (!map.enabled || (map.devices != null && !map.devices.Contains(keyboard))) continue;
                foreach (var action in map.actions) action.OnKey(keyboard, key, pressed);
            }
        }
    }

    public class InputAction
    {
        /// <summary>
        /// The context carries nothing here, so callbacks get a default value and must read the
        /// action itself, while Unity's context offers ReadValue and the phase.
        /// </summary>
        public struct CallbackContext { }

        public class CompositeSyntax
        {
            internal InputAction action;

            public CompositeSyntax With(string part, string path)
            {
                action.parts[part] = path;
                return this;
            }
        }

        internal readonly List<string> bindings = new List<string>();
        internal readonly Dictionary<string, string> parts = new Dictionary<string, string>();
        internal InputActionType type;
        internal Vector2 value;

        public string name { get; internal set; }

        public event Action<CallbackContext> started, performed, canceled;

        public void AddBinding(string path) => bindings.Add(path);

        /// <summary>
        /// The composite name is ignored and all parts go into one dictionary, so every composite
        /// is read as a 2D vector from its Up, Down, Left and Right parts, while Unity builds the
        /// composite that the name selects.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax { action = this };

        /// <summary>
        /// Only Vector2 reads return the stored value, so ReadValue&lt;float&gt; on a pressed
        /// button gives 0 here, where Unity gives 1.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => value is TValue read ? read : default;

        internal void OnKey(Keyboard keyboard, string key, bool pressed)
        {
            string path = "<Keyboard>/" + key;
            if (bindings.Contains(path))
            {
                Set(pressed ? Vector2.one : Vector2.zero);
            }
            else if (parts.ContainsValue(path))
            {
                float Axis(string part) => parts.TryGetValue(part, out string p) && keyboard.held.Contains(p.Substring("<Keyboard>/".Length)) ? 1f : 0f;
                var vector = new Vector2(Axis("Right") - Axis("Left"), Axis("Up") - Axis("Down"));
                Set(vector.magnitude > 1f ? vector.normalized : vector);
            }
        }

        internal void Set(Vector2 newValue)
        {
            if (newValue == value) return;
            bool wasZero = value == Vector2.zero;
            value = newValue;
            if (newValue == Vector2.zero)
            {
                Fire(canceled);
                return;
            }

            if (wasZero) Fire(started);
            Fire(performed);
        }

        /// <summary>An exception in a callback is logged and the other callbacks still run.</summary>
        static void Fire(Action<CallbackContext> callbacks)
        {
            foreach (Action<CallbackContext> callback in callbacks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    callback(default);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
