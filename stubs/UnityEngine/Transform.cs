// Stand-in of Unity's Transform: world position = parent's position + local position; rotation
// (as Euler angles) and scale are kept as plain values.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Vector3 position
        {
            // World position adds the parent's position only, ignoring the parent's rotation and
            // scale that Unity applies.
            get { return parent_ == null ? localPosition : parent_.position + localPosition; }
            set { localPosition = parent_ == null ? value : value - parent_.position; }
        }
        public Vector3 localEulerAngles { get { return eulerAngles; } set { eulerAngles = value; } }
        public Quaternion rotation { get { return new Quaternion(eulerAngles); } set { eulerAngles = value.eulerAngles; } }
        public Transform parent { get { return parent_; } set { SetParent(value); } }
        public Transform root { get { return parent_ == null ? this : parent_.root; } }
        public int childCount { get { return children.Count; } }

        public void SetParent(Transform newParent)
        {
            var world = position;
            parent_?.children.Remove(this);
            parent_ = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        public void SetAsLastSibling()
        {
            if (parent_ == null) return;
            parent_.children.Remove(this);
            parent_.children.Add(this);
        }

        public Transform FindChild(string name) { return children.FirstOrDefault(c => c.gameObject.name == name); }
        public Transform GetChild(int index) { return children[index]; }
        public void Rotate(float x, float y, float z) { eulerAngles += new Vector3(x, y, z); }

        public new T GetComponentInChildren<T>()
        {
            return SelfAndDescendants().Where(t => t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }
    }

    public class RectTransform : Transform { }
}
