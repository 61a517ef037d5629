// Stand-in for the Unity packages that src/ uses: UnityEngine.Events, the Input System (actions read from the
// project's .inputactions file; values set by the host, no devices), Cinemachine's input axis controller and Splines.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Unity.Mathematics;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        /// <summary>
        /// Runs only listeners added with AddListener; Unity's UnityEvent.Invoke also runs the
        /// persistent calls set in the Inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static InputActionAsset actions { get; set; }
    }

    public class InputAction
    {
        object value;
        bool pressed;
        public string name { get; internal set; }
        /// <summary>
        /// A stored value of another type gives default in this stub, where Unity throws
        /// InvalidOperationException.
        /// </summary>
        public T ReadValue<T>() where T : struct => value is T t ? t : default;
        /// <summary>
        /// True for any non-default value in this stub, while Unity's IsPressed compares the
        /// control's magnitude with a press point, 0.5 by default.
        /// </summary>
        public bool IsPressed() => pressed;

        // Host side, as a device does: the control's value, pressed while it is not the default one.
        public void SetValue(object newValue)
        {
            value = newValue;
            pressed = newValue != null && !newValue.Equals(Activator.CreateInstance(newValue.GetType()));
        }
        public void Press() => SetValue(1f);
        public void Release() => SetValue(0f);
    }

    public class InputActionMap
    {
        public string name { get; internal set; }
        public readonly List<InputAction> actions = new List<InputAction>();
    }

    public class InputActionAsset : ScriptableObject
    {
        public readonly List<InputActionMap> actionMaps = new List<InputActionMap>();

        // Reads the maps and their actions; bindings are left to the host.
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var document = JsonDocument.Parse(json);
            foreach (var m in document.RootElement.GetProperty("maps").EnumerateArray())
            {
                var map = new InputActionMap { name = m.GetProperty("name").GetString() };
                foreach (var a in m.GetProperty("actions").EnumerateArray())
                    map.actions.Add(new InputAction { name = a.GetProperty("name").GetString() });
                asset.actionMaps.Add(map);
            }
            return asset;
        }
        public InputActionMap FindActionMap(string nameOrId) => actionMaps.Find(m => m.name == nameOrId);
        public InputAction FindAction(string actionNameOrId)
        {
            foreach (var map in actionMaps)
                foreach (var action in map.actions)
                    if (action.name == actionNameOrId || map.name + "/" + action.name == actionNameOrId) return action;
            return null;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public InputActionMap currentActionMap { get; set; }
        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = actions.FindActionMap(mapNameOrId);
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineInputAxisController : UnityEngine.MonoBehaviour
    {
        [Serializable]
        public class Reader
        {
            public float Gain = 1;
        }

        [Serializable]
        public class Controller
        {
            public string Name;
            public Reader Input = new Reader();
        }

        public List<Controller> Controllers = new List<Controller>();
    }
}

namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        public float3 Position;
        public BezierKnot(float3 position) { Position = position; }
    }

    public class Spline : List<BezierKnot> { }

    public class SplineContainer : MonoBehaviour
    {
        public Spline Spline = new Spline();
    }
}
