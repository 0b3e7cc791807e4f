// Stand-in for the engine (UnityEngine.Transform, RectTransform): the hierarchy and its real maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each transform's parent link and child list and gets world poses by chaining TRS
    /// matrices up the parent chain; RectTransform and the screen-point helper below lay out UI
    /// rects from the screen downward.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        Vector3 _lp, _ls = Vector3.one;
        Quaternion _lr = Quaternion.identity;
        Transform _parent;
        internal List<Transform> _children = new();

        internal void TakeOver(Transform old)
        {
            _lp = old._lp; _lr = old._lr; _ls = old._ls; _parent = old._parent; _children = old._children;
            foreach (var c in _children) c._parent = this;
            if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
            old._children = new List<Transform>();
            old._destroyed = true;
        }

        public Vector3 localPosition { get => _lp; set => _lp = value; }
        public Quaternion localRotation { get => _lr; set => _lr = value.normalized; }
        public Vector3 localScale { get => _ls; set => _ls = value; }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int i) => _children[i];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Matrix4x4 localToWorldMatrix =>
            _parent == null ? Matrix4x4.TRS(_lp, _lr, _ls) : _parent.localToWorldMatrix * Matrix4x4.TRS(_lp, _lr, _ls);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => _parent == null ? _lp : _parent.TransformPoint(_lp);
            set => _lp = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _lr : _parent.rotation * _lr;
            set => _lr = (_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value).normalized;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                rotation = wr; position = wp;
                var ps = p == null ? Vector3.one : p.lossyScale;
                _ls = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            if (was != gameObject.activeInHierarchy) Engine.HierarchyActivityChanged(gameObject, !was);
        }

        internal void SetParentQuiet(Transform p) { _parent?._children.Remove(this); _parent = p; p?._children.Add(this); }

        public void SetAsLastSibling() { if (_parent == null) return; _parent._children.Remove(this); _parent._children.Add(this); }

        /// <summary>A direct child by name, or a path of names below this one.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t._children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in _children.ToArray())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        public new T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var t in SelfAndDescendants())
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public new T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (var t in SelfAndDescendants())
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        public new T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = this; t != null; t = t._parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        /// <summary>
        /// Width and height come from sizeDelta alone here. In the engine, sizeDelta is the size
        /// only when the anchors meet; with spread anchors, the parent's size between them is
        /// added.
        /// </summary>
        public Rect rect => new(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>Screen points in a rect's own space, for screen-space overlay canvases: the rects are laid out
    /// from the canvas (the screen at its scaler's scale) down, by their anchors, pivots and sizes.</summary>
    public static class RectTransformUtility
    {
        /// <summary>
        /// The cam argument is ignored, and every canvas is laid out as a screen-space overlay. The
        /// engine projects through the camera for camera-space and world-space canvases.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var canvas = rect.GetComponentInParent<Canvas>();
            var scaler = canvas != null ? canvas.GetComponent<UI.CanvasScaler>() : null;
            float scale = 1f;
            // Only scale-with-screen-size scalers change the scale here, and always by the
            // logarithmic width/height blend. The engine also applies scaleFactor in
            // constant-pixel-size mode and has expand and shrink match modes.
            if (scaler != null && scaler.uiScaleMode == UI.CanvasScaler.ScaleMode.ScaleWithScreenSize)
                scale = System.MathF.Pow(2f, Mathf.Lerp(System.MathF.Log2(Screen.width / scaler.referenceResolution.x),
                                                        System.MathF.Log2(Screen.height / scaler.referenceResolution.y), scaler.matchWidthOrHeight));
            localPoint = screenPoint / scale - Layout(rect, canvas, new Vector2(Screen.width, Screen.height) / scale, out _, out _);
            return true;
        }

        /// <summary>The rect's pivot, its lower-left corner and size, in canvas units from the screen's lower left.</summary>
        static Vector2 Layout(RectTransform rt, Canvas canvas, Vector2 screen, out Vector2 min, out Vector2 size)
        {
            if (canvas == null || rt == canvas.transform || rt.parent is not RectTransform parent)
            {
                min = Vector2.zero;
                size = screen;
                return Vector2.Scale(screen, rt.pivot);
            }
            Layout(parent, canvas, screen, out var pMin, out var pSize);
            var a = pMin + Vector2.Scale(pSize, rt.anchorMin);
            var b = pMin + Vector2.Scale(pSize, rt.anchorMax);
            size = b - a + rt.sizeDelta;
            var pivot = a + Vector2.Scale(b - a, rt.pivot) + rt.anchoredPosition;
            min = pivot - Vector2.Scale(size, rt.pivot);
            return pivot;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new(width, height);
        public Vector2 center => new(x + width / 2f, y + height / 2f);
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }
}
