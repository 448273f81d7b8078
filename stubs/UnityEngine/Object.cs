// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour
// and coroutines, with Unity's null rules. The frame loop that drives them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        internal bool _destroyed;
        internal readonly int _id = ++_nextId;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        internal static bool IsNull(Object pObject) => ReferenceEquals(pObject, null) || pObject._destroyed;

        public static bool operator ==(Object pA, Object pB)
        {
            bool vANull = IsNull(pA);
            bool vBNull = IsNull(pB);
            if (vANull || vBNull) return vANull && vBNull;
            return ReferenceEquals(pA, pB);
        }

        public static bool operator !=(Object pA, Object pB) => !(pA == pB);

        public static implicit operator bool(Object pObject) => !IsNull(pObject);

        public override bool Equals(object pOther) => pOther is Object vOther ? this == vOther : pOther == null && IsNull(this);

        public override int GetHashCode() => _id;

        public override string ToString() => name;

        /// <summary>Destroyed at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object pObject) => Engine.QueueDestroy(pObject);

        public static void DontDestroyOnLoad(Object pTarget)
        {
            GameObject vObject = pTarget as GameObject ?? (pTarget as Component)?.gameObject;
            // The whole hierarchy's root is kept, even when the target is a child. Unity keeps
            // only root objects and warns about a child.
            if (vObject != null) vObject.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T pOriginal) where T : Object => Cloner.Instantiate(pOriginal, null, null, null);

        public static T Instantiate<T>(T pOriginal, Transform pParent) where T : Object => Cloner.Instantiate(pOriginal, null, null, pParent);

        public static T Instantiate<T>(T pOriginal, Vector3 pPosition, Quaternion pRotation) where T : Object => Cloner.Instantiate(pOriginal, pPosition, pRotation, null);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T vFound in Engine.FindAll<T>()) return vFound;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _loaded;
        internal bool _dontDestroyOnLoad;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        /// <summary>A RectTransform among pComponents becomes the object's transform, as for UI objects.</summary>
        public GameObject(string pName, params Type[] pComponents)
        {
            name = pName;
            Transform vTransform = Array.IndexOf(pComponents, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            vTransform.gameObject = this;
            _components.Add(vTransform);
            transform = vTransform;
            Engine.Register(this);
            foreach (Type vType in pComponents)
            {
                if (vType != typeof(RectTransform)) AddComponent(vType);
            }
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool pValue)
        {
            if (_activeSelf == pValue) return;
            bool vWasActive = activeInHierarchy;
            _activeSelf = pValue;
            if (vWasActive != activeInHierarchy) Engine.ActiveChanged(this, activeInHierarchy);
        }

        /// <summary>
        /// An undefined tag just compares unequal here. Unity reports an error for a tag that is
        /// not defined.
        /// </summary>
        public bool CompareTag(string pTag) => tag == pTag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type pType)
        {
            Component vComponent = (Component)Activator.CreateInstance(pType, true);
            vComponent.gameObject = this;
            _components.Add(vComponent);
            Engine.Added(vComponent);
            return vComponent;
        }

        public T GetComponent<T>()
        {
            foreach (Component vComponent in _components)
            {
                if (vComponent is T vFound && !vComponent._destroyed) return vFound;
            }
            return default;
        }

        public Component GetComponent(Type pType)
        {
            foreach (Component vComponent in _components)
            {
                if (pType.IsInstanceOfType(vComponent) && !vComponent._destroyed) return vComponent;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> vFound = new List<T>();
            foreach (Component vComponent in _components)
            {
                if (vComponent is T vItem && !vComponent._destroyed) vFound.Add(vItem);
            }
            return vFound.ToArray();
        }

        /// <summary>
        /// Inactive children and their components are included here. Unity's
        /// GetComponentsInChildren without arguments skips components on inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> vFound = new List<T>(GetComponents<T>());
            foreach (Transform vChild in transform) vFound.AddRange(vChild.gameObject.GetComponentsInChildren<T>());
            return vFound.ToArray();
        }

        /// <summary>Depth first over this object and its children, active objects only.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T vFound = GetComponent<T>();
            if (vFound != null) return vFound;
            foreach (Transform vChild in transform)
            {
                vFound = vChild.gameObject.GetComponentInChildren<T>();
                if (vFound != null) return vFound;
            }
            return default;
        }

        /// <summary>Calls every method of that name with no or one parameter on the object's MonoBehaviours.</summary>
        public void SendMessage(string pMethodName, object pValue = null)
        {
            // A message that no behaviour receives passes silently here. Unity, by default, logs
            // an error when a message has no receiver.
            foreach (Component vComponent in _components.ToArray())
            {
                if (vComponent is MonoBehaviour vBehaviour && !vBehaviour._destroyed)
                {
                    Engine.Call(vBehaviour, pMethodName, pValue);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type pType) => gameObject.GetComponent(pType);

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public bool CompareTag(string pTag) => gameObject.CompareTag(pTag);

        public void SendMessage(string pMethodName, object pValue = null) => gameObject.SendMessage(pMethodName, pValue);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour vBehaviour) Engine.EnabledChanged(vBehaviour);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _onEnableCalled;
        internal bool _started;

        /// <summary>
        /// The coroutine starts even when the object is inactive. Unity refuses with an error in
        /// that case.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator pRoutine) => Engine.StartCoroutine(this, pRoutine);

        public void StopCoroutine(Coroutine pCoroutine) => Engine.StopCoroutine(pCoroutine);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal object _wait;
        internal float _resumeAt;
        internal int _stepFrame;
        internal bool _done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float pSeconds)
        {
            _seconds = pSeconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string pHeader) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float pMin, float pMax) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool pShowAlpha, bool pHdr) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored, and AddComponent adds nothing for it. Unity adds the required
        /// component along with the one that asks for it.
        /// </summary>
        public RequireComponent(Type pType) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    /// <summary>Finds a lifecycle or message method by name, the most derived one, private ones of base classes too.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type pType, string pName)
        {
            if (_cache.TryGetValue((pType, pName), out MethodInfo vFound)) return vFound;
            for (Type vType = pType; vFound == null && vType != null && vType != typeof(MonoBehaviour); vType = vType.BaseType)
            {
                foreach (MethodInfo vMethod in vType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (vMethod.Name == pName && vMethod.GetParameters().Length <= 1)
                    {
                        vFound = vMethod;
                        break;
                    }
                }
            }
            _cache[(pType, pName)] = vFound;
            return vFound;
        }
    }
}
