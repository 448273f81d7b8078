// Stand-in for Unity's physics, kept plain: box colliders as axis-aligned boxes (rotation ignored),
// ray and sphere casts, rigidbodies moved by their velocity and pushed out of solid colliders, and
// OnTriggerEnter / OnTriggerExit when a collider with a rigidbody meets a trigger.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;
        public bool isTrigger;

        public bool enabled { get => _enabled; set => _enabled = value; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform vTransform = transform; vTransform != null; vTransform = vTransform.parent)
                {
                    Rigidbody vBody = vTransform.GetComponent<Rigidbody>();
                    if (vBody != null) return vBody;
                }
                return null;
            }
        }

        /// <summary>
        /// Any collider that does not override this is a point at its position with no size, unlike
        /// Unity colliders, whose bounds always cover their shape.
        /// </summary>
        internal virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal bool IsLive => _enabled && !_destroyed && Engine.InScene(gameObject) && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds bounds
        {
            get
            {
                Vector3 vScale = transform.lossyScale;
                Vector3 vSize = Vector3.Scale(new Vector3(Mathf.Abs(vScale.x), Mathf.Abs(vScale.y), Mathf.Abs(vScale.z)), size);
                return new Bounds(transform.position + Vector3.Scale(vScale, center), vSize);
            }
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 pCenter, Vector3 pSize)
        {
            center = pCenter;
            extents = pSize * 0.5f;
        }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Intersects(Bounds pOther) =>
            min.x < pOther.max.x && max.x > pOther.min.x && min.y < pOther.max.y && max.y > pOther.min.y && min.z < pOther.max.z && max.z > pOther.min.z;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public float mass = 1f;
        private Vector3 _force;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MoveRotation(Quaternion pRotation) => transform.rotation = pRotation;

        /// <summary>A continuous force, applied over the next physics step.</summary>
        public void AddForce(Vector3 pForce) => _force += pForce;

        internal void Integrate(float pDeltaTime)
        {
            if (useGravity) velocity += Physics.gravity * pDeltaTime;
            velocity += _force / mass * pDeltaTime;
            _force = Vector3.zero;
            // The position moves by the already updated velocity. Unlike Unity's Rigidbody, there
            // is no drag, angular motion or sleeping.
            transform.position += velocity * pDeltaTime;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask pMask) => pMask.value;

        public static implicit operator LayerMask(int pValue) => new LayerMask { value = pValue };
    }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts = new ContactPoint[0];
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        private static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => _touching.Clear();

        public static bool Raycast(Vector3 pOrigin, Vector3 pDirection, float pMaxDistance, int pLayerMask) =>
            Raycast(pOrigin, pDirection, out RaycastHit _, pMaxDistance, pLayerMask);

        public static bool Raycast(Vector3 pOrigin, Vector3 pDirection, out RaycastHit pHit, float pMaxDistance = float.PositiveInfinity, int pLayerMask = DefaultRaycastLayers) =>
            Cast(pOrigin, 0f, pDirection, out pHit, pMaxDistance, pLayerMask);

        public static bool SphereCast(Vector3 pOrigin, float pRadius, Vector3 pDirection, out RaycastHit pHit, float pMaxDistance = float.PositiveInfinity, int pLayerMask = DefaultRaycastLayers) =>
            Cast(pOrigin, pRadius, pDirection, out pHit, pMaxDistance, pLayerMask);

        /// <summary>The nearest box along the ray, each box grown by pRadius; boxes holding the origin are skipped.</summary>
        private static bool Cast(Vector3 pOrigin, float pRadius, Vector3 pDirection, out RaycastHit pHit, float pMaxDistance, int pLayerMask)
        {
            pHit = default;
            Vector3 vDirection = pDirection.normalized;
            if (vDirection == Vector3.zero) return false;
            float vBest = pMaxDistance;
            bool vFound = false;
            foreach (Collider vCollider in Colliders())
            {
                if ((pLayerMask & (1 << vCollider.gameObject.layer)) == 0) continue;
                Bounds vBounds = vCollider.bounds;
                // Growing the box by the radius on every axis sweeps a cube rather than a sphere.
                // Near a box's edges and corners a SphereCast therefore hits sooner than Unity's
                // would.
                vBounds.extents += Vector3.one * pRadius;
                if (!Slab(pOrigin, vDirection, vBounds, out float vDistance, out Vector3 vNormal) || vDistance > vBest) continue;
                vBest = vDistance;
                vFound = true;
                pHit = new RaycastHit { point = pOrigin + vDirection * vDistance - vNormal * pRadius, normal = vNormal, distance = vDistance, collider = vCollider };
            }
            return vFound;
        }

        private static bool Slab(Vector3 pOrigin, Vector3 pDirection, Bounds pBounds, out float pDistance, out Vector3 pNormal)
        {
            float vEnter = float.NegativeInfinity;
            float vExit = float.PositiveInfinity;
            pNormal = Vector3.zero;
            pDistance = 0f;
            float[] vOrigin = { pOrigin.x, pOrigin.y, pOrigin.z };
            float[] vDirection = { pDirection.x, pDirection.y, pDirection.z };
            float[] vMin = { pBounds.min.x, pBounds.min.y, pBounds.min.z };
            float[] vMax = { pBounds.max.x, pBounds.max.y, pBounds.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(vDirection[i]) < 1E-08f)
                {
                    if (vOrigin[i] < vMin[i] || vOrigin[i] > vMax[i]) return false;
                    continue;
                }
                float vNear = (vMin[i] - vOrigin[i]) / vDirection[i];
                float vFar = (vMax[i] - vOrigin[i]) / vDirection[i];
                float vSide = -1f;
                if (vNear > vFar)
                {
                    (vNear, vFar) = (vFar, vNear);
                    vSide = 1f;
                }
                if (vNear > vEnter)
                {
                    vEnter = vNear;
                    pNormal = Vector3.zero;
                    if (i == 0) pNormal.x = vSide;
                    else if (i == 1) pNormal.y = vSide;
                    else pNormal.z = vSide;
                }
                if (vFar < vExit) vExit = vFar;
            }
            // An origin within float error of a face counts as on it, so a body resting on a box sees it.
            if (vEnter > vExit || vEnter < -0.0001f) return false;
            pDistance = Mathf.Max(vEnter, 0f);
            return true;
        }

        private static List<Collider> Colliders()
        {
            List<Collider> vColliders = new List<Collider>();
            foreach (GameObject vObject in Engine.Objects())
            {
                foreach (Component vComponent in vObject._components)
                {
                    if (vComponent is Collider vCollider && vCollider.IsLive) vColliders.Add(vCollider);
                }
            }
            return vColliders;
        }

        internal static void Simulate(float pDeltaTime)
        {
            List<Collider> vColliders = Colliders();
            foreach (GameObject vObject in Engine.Objects())
            {
                Rigidbody vBody = vObject.GetComponent<Rigidbody>();
                if (vBody == null) continue;
                vBody.Integrate(pDeltaTime);
                foreach (Collider vOwn in vColliders)
                {
                    if (vOwn.isTrigger || vOwn.attachedRigidbody != vBody) continue;
                    foreach (Collider vOther in vColliders)
                    {
                        if (!vOther.isTrigger && vOther.attachedRigidbody != vBody) PushOut(vBody, vOwn, vOther);
                    }
                }
            }
            // Only trigger enter and exit messages come from a step. Unlike Unity, no
            // OnTriggerStay and no OnCollisionEnter, Stay or Exit are ever sent.
            UpdateTriggers(vColliders);
        }

        /// <summary>Moves the body out along the axis of least overlap and drops its velocity into the surface.</summary>
        private static void PushOut(Rigidbody pBody, Collider pOwn, Collider pOther)
        {
            Bounds vA = pOwn.bounds;
            Bounds vB = pOther.bounds;
            if (!vA.Intersects(vB)) return;
            Vector3 vPush = Vector3.zero;
            float vBest = float.PositiveInfinity;
            float[] vUp = { vB.max.x - vA.min.x, vB.max.y - vA.min.y, vB.max.z - vA.min.z };
            float[] vDown = { vA.max.x - vB.min.x, vA.max.y - vB.min.y, vA.max.z - vB.min.z };
            for (int i = 0; i < 3; i++)
            {
                if (vUp[i] < vBest)
                {
                    vBest = vUp[i];
                    vPush = Axis(i) * vUp[i];
                }
                if (vDown[i] < vBest)
                {
                    vBest = vDown[i];
                    vPush = Axis(i) * -vDown[i];
                }
            }
            pBody.transform.position += vPush;
            Vector3 vNormal = vPush.normalized;
            float vInto = Vector3.Dot(pBody.velocity, vNormal);
            // Only the velocity into the surface is removed, so a body slides along it at full
            // speed. Unlike Unity's default physic material, there is no friction or bounce.
            if (vInto < 0f) pBody.velocity -= vNormal * vInto;
        }

        private static Vector3 Axis(int pIndex) => pIndex == 0 ? Vector3.right : pIndex == 1 ? Vector3.up : Vector3.forward;

        private static void UpdateTriggers(List<Collider> pColliders)
        {
            HashSet<(Collider, Collider)> vNow = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < pColliders.Count; i++)
            {
                for (int j = i + 1; j < pColliders.Count; j++)
                {
                    Collider vA = pColliders[i];
                    Collider vB = pColliders[j];
                    if (!vA.isTrigger && !vB.isTrigger) continue;
                    Rigidbody vBodyA = vA.attachedRigidbody;
                    Rigidbody vBodyB = vB.attachedRigidbody;
                    if (vBodyA == null && vBodyB == null || vBodyA == vBodyB) continue;
                    if (vA.bounds.Intersects(vB.bounds)) vNow.Add((vA, vB));
                }
            }
            foreach ((Collider vA, Collider vB) in vNow)
            {
                if (_touching.Contains((vA, vB))) continue;
                vA.gameObject.SendMessage("OnTriggerEnter", vB);
                vB.gameObject.SendMessage("OnTriggerEnter", vA);
            }
            foreach ((Collider vA, Collider vB) in _touching)
            {
                // A pair that ended because a collider was disabled or removed sends nothing.
                if (vNow.Contains((vA, vB)) || !vA.IsLive || !vB.IsLive) continue;
                vA.gameObject.SendMessage("OnTriggerExit", vB);
                vB.gameObject.SendMessage("OnTriggerExit", vA);
            }
            _touching.Clear();
            _touching.UnionWith(vNow);
        }
    }
}
