/*
 * Draws a see-through copy of a held item's meshes at a given pose, tinted by whether the spot is
 * free. Show rebuilds the copy only when the item id or its state signature changes; otherwise it
 * just moves the copy and re-tints it when the free flag flips. The copy is one root object with a
 * child renderer per source mesh, all sharing the given material and recolored through a single
 * property block. Hide deactivates the root, and Destroy removes it.
 */
using Brasatro.Game.Items;
using UnityEngine;

namespace Brasatro.Game.Player
{
    /// <summary>
    /// The see-through copy of a held piece shown at the place-ray's endpoint, tinted by whether
    /// the spot is free.
    /// </summary>
    public sealed class PlaceGhost
    {
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

        private readonly float _alpha;
        private readonly Material _material;
        private GameObject _root;
        /// <summary>
        /// Null means no tint has been applied yet, so the first Show after a rebuild always sets
        /// the color.
        /// </summary>
        private bool? _free;
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();
        private Renderer[] _parts = new Renderer[0];
        /// <summary>
        /// Starting values that no real item is expected to match, so the first Show rebuilds.
        /// </summary>
        private ulong _forItem = ulong.MaxValue;
        private int _forState = -1;

        private static readonly Color Free = new Color(0.45f, 1f, 0.45f, 0.45f);
        private static readonly Color Blocked = new Color(1f, 0.35f, 0.3f, 0.45f);

        public PlaceGhost(Material material, float alpha = 0.45f)
        {
            _material = material;
            _alpha = alpha;
        }

        public bool Visible => _root != null && _root.activeSelf;
        public Vector3 Position => _root == null ? default : _root.transform.position;

        /// <summary>
        /// Build (or reuse) the mesh pack of <paramref name="item"/> and park it at the place-ray's
        /// endpoint; tinted by whether that spot is clear. The signature covers everything the pack
        /// draws, so a tray with different contents gets rebuilt rather than showing the old pile.
        /// </summary>
        public void Show(NetworkItem item, Vector3 position, Quaternion rotation, bool free)
        {
            Show(item.transform, item.Meshes, item.NetworkObjectId, Signature(item), position, rotation, free);
        }

        /// <summary>
        /// The shared body, on a plain source transform + mesh set rather than on the NetworkBehaviour
        /// itself.
        /// </summary>
        public void Show(Transform source, MeshFilter[] meshes, ulong id, int state, Vector3 position, Quaternion rotation, bool free)
        {
            // A new item or a changed signature, such as a tray gaining a piece, discards the old
            // pieces and rebuilds.
            if (_root == null || id != _forItem || state != _forState)
                Rebuild(source, meshes, id, state);

            _root.transform.SetPositionAndRotation(position, rotation);
            if (!_root.activeSelf) _root.SetActive(true);

            // The property block is pushed to the renderers only when the free flag changes, not
            // on every frame.
            if (_free != free)
            {
                _free = free;
                var color = free ? Free : Blocked;
                // The constructor's alpha replaces the alpha stored in the color constants.
                color.a = _alpha;
                _block.SetColor(BaseColor, color);
                foreach (var r in _parts) r.SetPropertyBlock(_block);
            }
        }

        public void Hide()
        {
            if (_root != null && _root.activeSelf) _root.SetActive(false);
        }

        public void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root);
        }

        private static int Signature(NetworkItem item)
        {
            // A dough value of 2 with water on a tray holding 3 pieces, not rejected, gives 2000 +
            // 100 + 3 = 2103.
            return (int)item.Dough.Value * 1000
                 + (item.Water.Value ? 100 : 0)
                 + (item.IsTray ? item.Contents.Count : 0)
                 + (item.Reject.Value ? 10 : 0);
        }

        private void Rebuild(Transform source, MeshFilter[] meshes, ulong id, int state)
        {
            if (_root == null) _root = new GameObject("Fantoma (pus)");
            // Object.Destroy is deferred to the end of the frame, so the old children still exist
            // briefly alongside the new ones.
            for (int i = _root.transform.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(_root.transform.GetChild(i).gameObject);

            _forItem = id;
            _forState = state;
            // The new renderers have no tint yet, so the next Show must apply one.
            _free = null;

            // Each mesh's world transform is expressed relative to the item's root, so the copy
            // keeps the item's layout wherever the item currently is.
            var toLocal = source.worldToLocalMatrix;
            var list = new System.Collections.Generic.List<Renderer>();

            foreach (var mf in meshes)
            {
                // Missing meshes and inactive parts are skipped, so hidden pieces don't show in
                // the ghost.
                if (mf == null || mf.sharedMesh == null || !mf.gameObject.activeInHierarchy) continue;

                var m = toLocal * mf.transform.localToWorldMatrix;
                var go = new GameObject(mf.name, typeof(MeshFilter), typeof(MeshRenderer));
                go.transform.SetParent(_root.transform, false);
                go.transform.localPosition = m.GetPosition();
                go.transform.localRotation = m.rotation;
                go.transform.localScale = m.lossyScale;

                go.GetComponent<MeshFilter>().sharedMesh = mf.sharedMesh;

                var r = go.GetComponent<MeshRenderer>();
                // Every submesh slot gets the ghost material, so no part is drawn with its own
                // material.
                var mats = new Material[mf.sharedMesh.subMeshCount];
                for (int i = 0; i < mats.Length; i++) mats[i] = _material;
                r.sharedMaterials = mats;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                list.Add(r);
            }

            _parts = list.ToArray();
        }
    }
}
