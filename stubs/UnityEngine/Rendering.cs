// Stand-in for Unity's rendering-side components and assets. Nothing is drawn: they keep the values
// the game sets (materials, colours, animator parameters, particle settings) so they can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Sprite : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Texture mainTexture;

        public Material() { }

        public Material(Material pSource)
        {
            name = pSource.name;
            mainTexture = pSource.mainTexture;
            foreach (KeyValuePair<string, Color> vPair in pSource._colors) _colors[vPair.Key] = vPair.Value;
            foreach (KeyValuePair<string, float> vPair in pSource._floats) _floats[vPair.Key] = vPair.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string pName, Color pColor) => _colors[pName] = pColor;

        public Color GetColor(string pName) => _colors.TryGetValue(pName, out Color vColor) ? vColor : Color.white;

        public void SetFloat(string pName, float pValue) => _floats[pName] = pValue;

        public float GetFloat(string pName) => _floats.TryGetValue(pName, out float vValue) ? vValue : 0f;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        private bool _ownsMaterials;

        /// <summary>As in Unity, the first read makes the renderer its own copies of the shared materials.</summary>
        public Material[] materials
        {
            get
            {
                if (!_ownsMaterials)
                {
                    for (int i = 0; i < sharedMaterials.Length; i++) sharedMaterials[i] = new Material(sharedMaterials[i]);
                    _ownsMaterials = true;
                }
                return sharedMaterials;
            }
        }

        public Material material
        {
            get => materials[0];
            set
            {
                if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
                _ownsMaterials = true;
            }
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Any parameter name is stored, where Unity only sets parameters defined in the
        /// controller. A trigger stays set until SetBool clears it, unlike Unity, which resets it
        /// once a transition uses it.
        /// </summary>
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public float speed = 1f;

        /// <summary>A trigger reads back as a true bool, as Unity's GetBool does.</summary>
        public void SetTrigger(string pName) => _parameters[pName] = true;

        public void SetBool(string pName, bool pValue) => _parameters[pName] = pValue;

        public void SetFloat(string pName, float pValue) => _parameters[pName] = pValue;

        public bool GetBool(string pName) => _parameters.TryGetValue(pName, out object vValue) && vValue is bool vBool && vBool;

        public float GetFloat(string pName) => _parameters.TryGetValue(pName, out object vValue) && vValue is float vFloat ? vFloat : 0f;
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private float _startSpeed = 5f;
        [SerializeField] private float _rateOverTime = 10f;
        [SerializeField] private float _rateOverTimeMultiplier = 1f;
        /// <summary>
        /// Starts false and changes only through Play and Stop: there is no play-on-awake and no
        /// end of duration, unlike Unity.
        /// </summary>
        private bool _isPlaying;

        public bool isPlaying => _isPlaying;

        public void Play() => _isPlaying = true;

        public void Stop() => _isPlaying = false;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public struct MinMaxCurve
        {
            /// <summary>
            /// Only a constant is held; Unity's curve and random-between-two modes are absent.
            /// </summary>
            public float constant;

            public static implicit operator MinMaxCurve(float pValue) => new MinMaxCurve { constant = pValue };
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem pSystem)
            {
                _system = pSystem;
            }

            public MinMaxCurve startSpeed
            {
                get => _system._startSpeed;
                set => _system._startSpeed = value.constant;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem pSystem)
            {
                _system = pSystem;
            }

            public MinMaxCurve rateOverTime
            {
                get => _system._rateOverTime;
                set => _system._rateOverTime = value.constant;
            }

            public float rateOverTimeMultiplier
            {
                get => _system._rateOverTimeMultiplier;
                set => _system._rateOverTimeMultiplier = value;
            }
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float pTime, float pValue)
        {
            time = pTime;
            value = pValue;
        }
    }

    /// <summary>Evaluated by straight lines between keys, and held flat outside them.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] pKeys)
        {
            keys = pKeys;
        }

        public float Evaluate(float pTime)
        {
            if (keys.Length == 0) return 0f;
            if (pTime <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (pTime <= keys[i].time)
                {
                    Keyframe vFrom = keys[i - 1];
                    Keyframe vTo = keys[i];
                    return Mathf.Lerp(vFrom.value, vTo.value, (pTime - vFrom.time) / (vTo.time - vFrom.time));
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class Camera : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 pScreenPoint, Camera pEventCamera);
    }

    public static class RenderSettings
    {
        public static Material skybox;
        public static Color ambientLight;
        public static Color fogColor;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>SonicController imports this namespace; nothing in it is used.</summary>
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
