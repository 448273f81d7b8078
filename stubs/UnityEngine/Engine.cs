// Stand-in for the Unity player loop. Not part of Unity's API: this is the host's handle on the
// stand-in engine (run frames, reset between tests); the lifecycle it runs is Unity's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameDuration = 1f / 60f;

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _toDestroy = new List<Object>();

        /// <summary>Runs one frame of FrameDuration: Start, FixedUpdate and physics, input, Update, coroutines, LateUpdate, then destroys and scene loads.</summary>
        public static void Step()
        {
            // Game time moves by exactly FrameDuration each frame here, unlike Unity, where the
            // length of a frame follows real time.
            Time.frameCount++;
            Time._time += FrameDuration;
            Activate();
            CallStarts();

            while (Time._fixedTime + Time.fixedDeltaTime <= Time._time + 0.0001f)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                Time._inFixedStep = true;
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                ResumeCoroutines(true);
                Time._inFixedStep = false;
            }

            InputSystem.InputSystem.Process();
            Photon.Pun.PhotonNetwork.Dispatch();
            CallAll("Update");
            ResumeCoroutines(false);
            CallAll("LateUpdate");
            EndFrame();
        }

        /// <summary>Runs frames for pSeconds of game time.</summary>
        public static void Run(float pSeconds)
        {
            int vFrames = Mathf.RoundToInt(pSeconds / FrameDuration);
            for (int i = 0; i < vFrames; i++) Step();
        }

        /// <summary>Runs frames until pCondition holds, for at most pSeconds; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> pCondition, float pSeconds)
        {
            for (float vEllapsed = 0; vEllapsed < pSeconds; vEllapsed += FrameDuration)
            {
                if (pCondition()) return true;
                Step();
            }
            return pCondition();
        }

        /// <summary>Empties the scene and every kept state, so each test starts from nothing.</summary>
        public static void Reset()
        {
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _toDestroy.Clear();
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.DeleteAll();
            Input.Reset();
            InputSystem.InputSystem.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            Application.Reset();
            EventSystem.current = null;
            Physics.Reset();
            Photon.Pun.PhotonNetwork.Reset();
            FMODUnity.RuntimeManager.Reset();
        }

        internal static void Register(GameObject pObject) => _objects.Add(pObject);

        internal static void Added(Component pComponent)
        {
            if (pComponent is MonoBehaviour vBehaviour)
            {
                _behaviours.Add(vBehaviour);
                GameObject vObject = pComponent.gameObject;
                // An object made with new GameObject is not loaded until the next Step runs
                // Activate. A behaviour added to it gets Awake and OnEnable only then, unlike
                // Unity, which calls them inside AddComponent while the object is active.
                if (vObject._loaded && !vObject._isAsset && vObject.activeInHierarchy) Wake(vBehaviour);
            }
        }

        internal static bool InScene(GameObject pObject) => !pObject._destroyed && !pObject.transform.root.gameObject._isAsset;

        internal static List<T> FindAll<T>() where T : Object
        {
            List<T> vFound = new List<T>();
            foreach (GameObject vObject in _objects.ToArray())
            {
                if (!InScene(vObject) || !vObject.activeInHierarchy) continue;
                if (vObject is T vItem) vFound.Add(vItem);
                foreach (Component vComponent in vObject._components)
                {
                    if (vComponent is T vMatch && !vComponent._destroyed) vFound.Add(vMatch);
                }
            }
            return vFound;
        }

        internal static IEnumerable<GameObject> Objects()
        {
            foreach (GameObject vObject in _objects.ToArray())
            {
                if (InScene(vObject) && vObject.activeInHierarchy) yield return vObject;
            }
        }

        /// <summary>Awake and OnEnable for objects made since the last pass, as a scene load does.</summary>
        internal static void Activate()
        {
            List<GameObject> vNew = new List<GameObject>();
            foreach (GameObject vObject in _objects)
            {
                if (!vObject._loaded && !vObject._destroyed && !vObject.transform.root.gameObject._isAsset)
                {
                    vObject._loaded = true;
                    vNew.Add(vObject);
                }
            }
            foreach (GameObject vObject in vNew) WakeObject(vObject);
        }

        internal static void ActivateNow(GameObject pRoot)
        {
            List<GameObject> vNew = new List<GameObject>();
            Collect(pRoot.transform, vNew);
            foreach (GameObject vObject in vNew) vObject._loaded = true;
            foreach (GameObject vObject in vNew) WakeObject(vObject);
        }

        private static void Collect(Transform pTransform, List<GameObject> pObjects)
        {
            pObjects.Add(pTransform.gameObject);
            foreach (Transform vChild in pTransform) Collect(vChild, pObjects);
        }

        private static void WakeObject(GameObject pObject)
        {
            if (pObject._destroyed || !pObject.activeInHierarchy) return;
            foreach (Component vComponent in pObject._components.ToArray())
            {
                if (vComponent is MonoBehaviour vBehaviour && pObject.activeInHierarchy) Wake(vBehaviour);
            }
        }

        private static void Wake(MonoBehaviour pBehaviour)
        {
            if (pBehaviour._destroyed) return;
            if (!pBehaviour._awoken)
            {
                pBehaviour._awoken = true;
                Call(pBehaviour, "Awake");
            }
            if (pBehaviour.enabled && !pBehaviour._onEnableCalled && pBehaviour.gameObject.activeInHierarchy)
            {
                pBehaviour._onEnableCalled = true;
                Call(pBehaviour, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour pBehaviour)
        {
            if (!pBehaviour._onEnableCalled) return;
            pBehaviour._onEnableCalled = false;
            Call(pBehaviour, "OnDisable");
        }

        internal static void ActiveChanged(GameObject pObject, bool pActive)
        {
            if (!pObject._loaded || !InScene(pObject)) return;
            List<GameObject> vObjects = new List<GameObject>();
            CollectActive(pObject.transform, vObjects);
            foreach (GameObject vObject in vObjects)
            {
                if (!vObject._loaded) vObject._loaded = true;
            }
            foreach (GameObject vObject in vObjects)
            {
                foreach (Component vComponent in vObject._components.ToArray())
                {
                    if (!(vComponent is MonoBehaviour vBehaviour)) continue;
                    if (pActive)
                    {
                        if (vObject.activeInHierarchy) Wake(vBehaviour);
                    }
                    else
                    {
                        StopCoroutines(vBehaviour);
                        Sleep(vBehaviour);
                    }
                }
            }
        }

        private static void CollectActive(Transform pTransform, List<GameObject> pObjects)
        {
            pObjects.Add(pTransform.gameObject);
            foreach (Transform vChild in pTransform)
            {
                if (vChild.gameObject._activeSelf) CollectActive(vChild, pObjects);
            }
        }

        internal static void EnabledChanged(MonoBehaviour pBehaviour)
        {
            GameObject vObject = pBehaviour.gameObject;
            if (!vObject._loaded || !InScene(vObject) || !vObject.activeInHierarchy) return;
            if (pBehaviour.enabled) Wake(pBehaviour);
            else Sleep(pBehaviour);
        }

        private static void CallStarts()
        {
            for (int i = 0; i < _behaviours.Count; i++)
            {
                MonoBehaviour vBehaviour = _behaviours[i];
                if (vBehaviour._started || !vBehaviour._awoken || vBehaviour._destroyed || !vBehaviour.isActiveAndEnabled) continue;
                if (!InScene(vBehaviour.gameObject)) continue;
                vBehaviour._started = true;
                Call(vBehaviour, "Start");
            }
        }

        private static void CallAll(string pMethod)
        {
            foreach (MonoBehaviour vBehaviour in _behaviours.ToArray())
            {
                if (vBehaviour._started && !vBehaviour._destroyed && vBehaviour._onEnableCalled && vBehaviour.isActiveAndEnabled)
                {
                    Call(vBehaviour, pMethod);
                }
            }
        }

        internal static void Call(MonoBehaviour pBehaviour, string pMethod, object pValue = null)
        {
            MethodInfo vMethod = Messages.Find(pBehaviour.GetType(), pMethod);
            if (vMethod == null) return;
            object[] vArguments = vMethod.GetParameters().Length == 1 ? new[] { pValue } : null;
            try
            {
                object vResult = vMethod.Invoke(pBehaviour, vArguments);
                // A Start written as a coroutine runs as one.
                if (vResult is IEnumerator vRoutine) StartCoroutine(pBehaviour, vRoutine);
            }
            catch (TargetInvocationException vException)
            {
                // The exception leaves Step, and the rest of the frame is skipped. Unity instead
                // logs an exception thrown by a message and goes on with the other behaviours.
                ExceptionDispatchInfo.Capture(vException.InnerException).Throw();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour pOwner, IEnumerator pRoutine)
        {
            Coroutine vCoroutine = new Coroutine { _owner = pOwner, _routine = pRoutine };
            _coroutines.Add(vCoroutine);
            Advance(vCoroutine);
            return vCoroutine;
        }

        internal static void StopCoroutines(MonoBehaviour pOwner)
        {
            foreach (Coroutine vCoroutine in _coroutines.ToArray())
            {
                if (vCoroutine._owner == (object)pOwner) StopCoroutine(vCoroutine);
            }
        }

        internal static void StopCoroutine(Coroutine pCoroutine)
        {
            pCoroutine._done = true;
            _coroutines.Remove(pCoroutine);
        }

        private static void Advance(Coroutine pCoroutine)
        {
            while (true)
            {
                pCoroutine._stepFrame = Time.frameCount;
                if (!pCoroutine._routine.MoveNext())
                {
                    Finish(pCoroutine);
                    return;
                }
                if (pCoroutine._done) return;
                pCoroutine._wait = pCoroutine._routine.Current;
                if (pCoroutine._wait is WaitForSeconds vWait) pCoroutine._resumeAt = Time._time + vWait._seconds;
                // Waiting on a coroutine that has already ended goes straight on.
                if (!(pCoroutine._wait is Coroutine vInner) || !vInner._done) return;
            }
        }

        private static void Finish(Coroutine pCoroutine)
        {
            pCoroutine._done = true;
            _coroutines.Remove(pCoroutine);
            foreach (Coroutine vWaiting in _coroutines.ToArray())
            {
                if (vWaiting._wait == pCoroutine && !vWaiting._done) Advance(vWaiting);
            }
        }

        private static void ResumeCoroutines(bool pFixed)
        {
            foreach (Coroutine vCoroutine in _coroutines.ToArray())
            {
                if (vCoroutine._done) continue;
                if (pFixed)
                {
                    // After the physics of the step, so a wait yielded in this FixedUpdate ends here.
                    if (vCoroutine._wait is WaitForFixedUpdate) Advance(vCoroutine);
                }
                else if (vCoroutine._stepFrame < Time.frameCount)
                {
                    if (vCoroutine._wait == null || vCoroutine._wait is WaitForSeconds && Time._time >= vCoroutine._resumeAt - 0.0001f)
                    {
                        Advance(vCoroutine);
                    }
                }
            }
        }

        internal static void QueueDestroy(Object pObject)
        {
            if (!Object.IsNull(pObject)) _toDestroy.Add(pObject);
        }

        private static void EndFrame()
        {
            Object[] vQueued = _toDestroy.ToArray();
            _toDestroy.Clear();
            foreach (Object vObject in vQueued) DestroyNow(vObject);
            SceneManager.LoadPending();
        }

        internal static void DestroyNow(Object pObject)
        {
            if (Object.IsNull(pObject)) return;
            if (pObject is Component vComponent)
            {
                // Destroying a Transform destroys its whole GameObject here, unlike Unity, which
                // refuses with an error and leaves the object in place.
                if (vComponent is Transform)
                {
                    DestroyNow(vComponent.gameObject);
                    return;
                }
                if (vComponent is MonoBehaviour vBehaviour) Retire(vBehaviour);
                vComponent._destroyed = true;
                vComponent.gameObject._components.Remove(vComponent);
                return;
            }
            GameObject vObject = (GameObject)pObject;
            foreach (Transform vChild in vObject.transform) DestroyNow(vChild.gameObject);
            foreach (Component vItem in vObject._components.ToArray())
            {
                if (vItem is MonoBehaviour vBehaviour) Retire(vBehaviour);
                vItem._destroyed = true;
            }
            vObject.transform.SetParent(null, false);
            vObject._destroyed = true;
            _objects.Remove(vObject);
        }

        private static void Retire(MonoBehaviour pBehaviour)
        {
            StopCoroutines(pBehaviour);
            Sleep(pBehaviour);
            if (pBehaviour._awoken) Call(pBehaviour, "OnDestroy");
            _behaviours.Remove(pBehaviour);
        }

        /// <summary>Every root object that DontDestroyOnLoad did not keep goes, as on a scene change.</summary>
        internal static void ClearScene()
        {
            foreach (GameObject vObject in _objects.ToArray())
            {
                if (vObject._destroyed || vObject.transform.parent != null || vObject._isAsset || vObject._dontDestroyOnLoad) continue;
                DestroyNow(vObject);
            }
        }
    }
}
