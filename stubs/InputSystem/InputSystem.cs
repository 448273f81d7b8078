// Stand-in for Unity's Input System: actions whose values the host sets, a PlayerInput that sends
// "On" + action name to its object when an action is pressed (the Send Messages behaviour), and the
// UI input module whose submit also submits the selected object.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private object _value;
        private int _pressedFrame = -1;

        public InputAction(string pName = null)
        {
            name = pName;
        }

        public string name { get; }

        /// <summary>True during the frame after the host pressed it.</summary>
        public bool triggered => _pressedFrame == Time.frameCount;

        public T ReadValue<T>() where T : struct => _value is T vValue ? vValue : default;

        /// <summary>Not the Input System's: holds pValue until set again.</summary>
        public void SetValue(object pValue) => _value = pValue;

        /// <summary>Not the Input System's: presses the action for the next frame, with pValue when given.</summary>
        public void Press(object pValue = null)
        {
            if (pValue != null) _value = pValue;
            _pressedFrame = Time.frameCount + 1;
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction pAction)
            {
                action = pAction;
            }

            public InputAction action { get; }

            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }

    public class InputActionAsset
    {
        private readonly Dictionary<string, InputAction> _actions = new Dictionary<string, InputAction>();

        public InputAction this[string pName]
        {
            get
            {
                if (!_actions.TryGetValue(pName, out InputAction vAction)) _actions[pName] = vAction = new InputAction(pName);
                return vAction;
            }
        }
    }

    public class InputActionReference
    {
        public InputAction action { get; } = new InputAction();
    }

    public class PlayerInput : MonoBehaviour
    {
        /// <summary>Each player has its own actions, as each PlayerInput copies its asset.</summary>
        [NonSerialized] public InputActionAsset actions = new InputActionAsset();

        /// <summary>Not the Input System's: presses an action; "On" + its name reaches this object next frame.</summary>
        public void Press(string pActionName, object pValue = null)
        {
            InputAction vAction = actions[pActionName];
            vAction.Press(pValue);
            InputSystem.Queue(this, vAction);
        }
    }

    public static class InputSystem
    {
        private static readonly List<(PlayerInput, InputAction)> _queue = new List<(PlayerInput, InputAction)>();

        internal static void Queue(PlayerInput pInput, InputAction pAction) => _queue.Add((pInput, pAction));

        internal static void Process()
        {
            (PlayerInput, InputAction)[] vQueued = _queue.ToArray();
            _queue.Clear();
            foreach ((PlayerInput vInput, InputAction vAction) in vQueued)
            {
                if (vInput != null && vInput.isActiveAndEnabled)
                {
                    vInput.gameObject.SendMessage("On" + vAction.name, new InputAction.CallbackContext(vAction));
                }
            }
        }

        internal static void Reset() => _queue.Clear();
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UIBehaviour
    {
        public InputActionReference submit = new InputActionReference();
        public InputActionReference move = new InputActionReference();

        private void Update()
        {
            EventSystem vEventSystem = GetComponent<EventSystem>();
            if (!submit.action.triggered || vEventSystem == null || vEventSystem.currentSelectedGameObject == null) return;
            foreach (ISubmitHandler vHandler in vEventSystem.currentSelectedGameObject.GetComponents<ISubmitHandler>())
            {
                vHandler.OnSubmit(new BaseEventData(vEventSystem));
            }
        }
    }
}
