using UnityEngine;

namespace Brasatro.Game.Items
{
    /// <summary>Where an item's pivot goes so that it stands on a surface point.</summary>
    public static class PlaceMath
    {
        /// <summary>The pivot position that rests the item's bottom on <paramref name="surfacePoint"/>;
        /// the item turns about the vertical only, so its height below the pivot stays.</summary>
        public static Vector3 RestPosition(NetworkItem item, Vector3 surfacePoint, Quaternion rotation)
        {
            float below = 0f;
            foreach (var c in item.Colliders)
                below = Mathf.Max(below, item.transform.position.y - c.bounds.min.y);
            return surfacePoint + Vector3.up * below;
        }
    }
}
