// Stand-in for UnityEngine.Transform and RectTransform: a parent/child hierarchy with local
// position, rotation and scale, and the world values derived from them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();

        internal Transform() { }

        internal void CopyLocal(Transform pSource)
        {
            _localPosition = pSource._localPosition;
            _localRotation = pSource._localRotation;
            _localScale = pSource._localScale;
        }

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;

        public int childCount => _children.Count;

        public Transform GetChild(int pIndex) => _children[pIndex];

        /// <summary>
        /// A root always gives 0 in this stub; Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetParent(Transform pParent) => SetParent(pParent, true);

        public void SetParent(Transform pParent, bool pWorldPositionStays)
        {
            Vector3 vPosition = position;
            Quaternion vRotation = rotation;
            bool vWasActive = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = pParent;
            _parent?._children.Add(this);
            // Only position and rotation are kept here; Unity's SetParent also adjusts localScale
            // to keep the world scale.
            if (pWorldPositionStays)
            {
                position = vPosition;
                rotation = vRotation;
            }
            if (vWasActive != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, gameObject.activeInHierarchy);
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }

        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, _localPosition);
            set
            {
                if (_parent == null)
                {
                    _localPosition = value;
                    return;
                }
                Vector3 vLocal = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                Vector3 vScale = _parent.lossyScale;
                _localPosition = new Vector3(vLocal.x / vScale.x, vLocal.y / vScale.y, vLocal.z / vScale.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 up => rotation * Vector3.up;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        /// <summary>Moves in the transform's own space, Unity's default.</summary>
        public void Translate(Vector3 pTranslation) => position += rotation * pTranslation;

        public Vector3 TransformDirection(Vector3 pDirection) => rotation * pDirection;

        public Vector3 TransformDirection(float pX, float pY, float pZ) => TransformDirection(new Vector3(pX, pY, pZ));

        public Vector3 InverseTransformDirection(Vector3 pDirection) => Quaternion.Inverse(rotation) * pDirection;

        public void LookAt(Vector3 pWorldPosition)
        {
            Vector3 vDirection = pWorldPosition - position;
            if (vDirection != Vector3.zero) rotation = Quaternion.LookRotation(vDirection, Vector3.up);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;

        internal RectTransform() { }
    }
}
