// Stand-in for UnityEngine.Events: UnityEvent with its listeners, and the UnityAction delegates.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 pArg0, T1 pArg1);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction pCall) => _listeners.Add(pCall);

        public void Invoke()
        {
            foreach (UnityAction vCall in _listeners.ToArray()) vCall();
        }

        /// <summary>An instantiated copy keeps the listeners but no longer shares the list.</summary>
        internal override UnityEventBase Copy()
        {
            UnityEvent vCopy = (UnityEvent)MemberwiseClone();
            vCopy._listeners = new List<UnityAction>(_listeners);
            return vCopy;
        }
    }
}
