// Stand-in of the Unity engine's Transform: a GameObject's place in the hierarchy, with local and
// world position, rotation and scale computed through its parents.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Transform parentTransform;
        internal readonly List<Transform> ChildList = new List<Transform>();

        // ---- local pose ----

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotationValue.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        // ---- world pose ----

        public Vector3 position
        {
            get => parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return DivideByScale(Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue), localScaleValue);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        private static Vector3 DivideByScale(Vector3 v, Vector3 scale) =>
            new Vector3(scale.x == 0f ? 0f : v.x / scale.x, scale.y == 0f ? 0f : v.y / scale.y, scale.z == 0f ? 0f : v.z / scale.z);

        public void Translate(Vector3 translation) => position += TransformDirection(translation);

        public void Rotate(Vector3 eulers) => localRotation = localRotationValue * Quaternion.Euler(eulers);

        /// <summary>Turns by the angle about the axis given in the Transform's own axes.</summary>
        public void Rotate(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle, TransformDirection(axis)) * rotation;

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion delta = Quaternion.AngleAxis(angle, axis);
            position = point + delta * (position - point);
            rotation = delta * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public int childCount => ChildList.Count;

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => ChildList[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform)
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError($"Cannot make {name} a child of its own child {parent.name}.");
                return;
            }
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            SetParentWithoutActivation(parent, worldPositionStays);
            go.ActiveStateChanged(wasActive);
        }

        internal void SetParentWithoutActivation(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            SceneManager.SceneData scene = root.gameObject.ownScene;
            Detach();
            if (parent != null)
            {
                AttachTo(parent);
            }
            else
            {
                SceneManager.AddRoot(gameObject, scene ?? SceneManager.ActiveSceneData);
            }
            if (worldPositionStays)
            {
                SetWorldPose(worldPosition, worldRotation, worldScale);
            }
        }

        /// <summary>Sets the local pose that gives this world position, rotation and (as near as a local scale can) scale.</summary>
        internal void SetWorldPose(Vector3 worldPosition, Quaternion worldRotation, Vector3 worldScale)
        {
            rotation = worldRotation;
            localScale = DivideByScale(worldScale, parentTransform == null ? Vector3.one : parentTransform.lossyScale);
            position = worldPosition;
        }

        internal void AttachTo(Transform parent)
        {
            parentTransform = parent;
            parent.ChildList.Add(this);
        }

        /// <summary>Leaves the parent's children or the scene's roots.</summary>
        internal void Detach()
        {
            if (parentTransform != null)
            {
                parentTransform.ChildList.Remove(this);
                parentTransform = null;
            }
            else
            {
                SceneManager.RemoveRoot(gameObject);
            }
        }

        internal void CopyLocalPoseFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localRotationValue = other.localRotationValue;
            localScaleValue = other.localScaleValue;
        }

        /// <summary>Takes the place of another Transform of the same GameObject (a RectTransform replacing a Transform).</summary>
        internal void TakeOverFrom(Transform other)
        {
            CopyLocalPoseFrom(other);
            parentTransform = other.parentTransform;
            if (parentTransform != null)
            {
                parentTransform.ChildList[parentTransform.ChildList.IndexOf(other)] = this;
            }
            ChildList.AddRange(other.ChildList);
            foreach (Transform child in ChildList)
            {
                child.parentTransform = this;
            }
            other.ChildList.Clear();
            other.parentTransform = null;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        private List<Transform> Siblings => parentTransform != null ? parentTransform.ChildList : SceneManager.RootTransforms(root.gameObject.ownScene);

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>Finds a descendant by name or by a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.ChildList)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => ChildList.ToArray().GetEnumerator();

        /// <summary>
        /// Unity refuses to destroy a Transform and logs an error; here the component is removed
        /// from its GameObject.
        /// </summary>
        internal override void DestroyNow() => gameObject.RemoveComponent(this);
    }
}
