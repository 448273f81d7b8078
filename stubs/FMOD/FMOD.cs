// Stand-in for FMOD for Unity, a sound device that is not rebuilt: no sound is made. Every event
// started is logged by its path in RuntimeManager.played, bus volumes are kept per path, and banks
// load at once.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public struct ATTRIBUTES_3D
    {
        public Vector3 position;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    /// <summary>A handle; the default one refers to no event and every call on it does nothing.</summary>
    public struct EventInstance
    {
        internal string _path;

        public void start()
        {
            if (_path != null) FMODUnity.RuntimeManager.played.Add(_path);
        }

        public void stop(STOP_MODE pMode) { }

        public void release() { }

        public void set3DAttributes(ATTRIBUTES_3D pAttributes) { }
    }

    public struct Bus
    {
        internal string _path;

        public void setVolume(float pVolume) => FMODUnity.RuntimeManager._volumes[_path] = pVolume;

        public void getVolume(out float pVolume) => pVolume = FMODUnity.RuntimeManager._volumes.TryGetValue(_path, out float vVolume) ? vVolume : 1f;
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class EventRefAttribute : System.Attribute { }

    public static class RuntimeManager
    {
        private static readonly HashSet<string> _banks = new HashSet<string>();
        internal static readonly Dictionary<string, float> _volumes = new Dictionary<string, float>();

        /// <summary>Not FMOD's: the path of every event started, in order.</summary>
        public static readonly List<string> played = new List<string>();

        public static void LoadBank(string pBankName, bool pLoadSamples = false) => _banks.Add(pBankName);

        public static bool HasBanksLoaded => _banks.Count > 0;

        public static EventInstance CreateInstance(string pPath) => new EventInstance { _path = pPath };

        public static void PlayOneShot(string pPath, Vector3 pPosition = default) => played.Add(pPath);

        public static void PlayOneShotAttached(string pPath, GameObject pGameObject) => played.Add(pPath);

        public static Bus GetBus(string pPath) => new Bus { _path = pPath };

        /// <summary>Not FMOD's: the volume kept for a bus path.</summary>
        public static float GetVolume(string pPath)
        {
            GetBus(pPath).getVolume(out float vVolume);
            return vVolume;
        }

        internal static void Reset()
        {
            _banks.Clear();
            _volumes.Clear();
            played.Clear();
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 pPosition) => new FMOD.ATTRIBUTES_3D { position = pPosition };
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event;

        private bool _isPlaying;

        public void Play()
        {
            _isPlaying = true;
            RuntimeManager.played.Add(Event);
        }

        public void Stop() => _isPlaying = false;

        public bool IsPlaying() => _isPlaying;

        /// <summary>No sound is made, so a parameter changes nothing.</summary>
        public void SetParameter(string pName, float pValue) { }
    }
}
