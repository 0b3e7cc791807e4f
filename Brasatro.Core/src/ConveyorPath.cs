using UnityEngine;

namespace Brasatro.Core
{
    /// <summary>
    /// A belt piece's path in its own space: along (metres from the entry) and
    /// lateral (metres off the middle line). A piece is either a straight or a
    /// quarter-circle curve to the left or right.
    /// </summary>
    public readonly struct ConveyorPath
    {
        /// <summary>The height of the surface a lump rests on.</summary>
        public const float Surface = 0.9f;

        public const float HalfWidth = 0.4f;    // half of the 0.8 m belt
        public const float Above = 0.6f;        // off the belt by more than this, there's no catching it

        /// <summary>The default radius of a curve's middle line.</summary>
        public const float CurveRadius = 1.0667f;

        public readonly ConveyorShape Shape;
        public readonly float StraightLength, Radius;

        public ConveyorPath(ConveyorShape shape, float straightLength = 2f, float radius = CurveRadius)
        { Shape = shape; StraightLength = straightLength; Radius = radius; }

        public float Length => Shape == ConveyorShape.Straight ? StraightLength : Radius * Mathf.PI / 2f;

        /// <summary>+1 for a right curve, -1 for a left one.</summary>
        float Side => Shape == ConveyorShape.CurveLeft ? -1f : 1f;

        /// <summary>Where the path starts, on its middle line.</summary>
        public Vector3 Entry => Shape == ConveyorShape.Straight
            ? new Vector3(0f, Surface, -StraightLength / 2f)
            : new Vector3(0f, Surface, 0f);

        /// <summary>Where the far end opens, at the middle of its edge.</summary>
        public Vector3 Exit => Shape == ConveyorShape.Straight
            ? new Vector3(0f, Surface, StraightLength / 2f)
            : new Vector3(Side * Radius, Surface, Radius);

        /// <summary>The direction of travel at the exit.</summary>
        public Vector3 ExitDirection => Shape == ConveyorShape.Straight ? Vector3.forward : new Vector3(Side, 0f, 0f);

        /// <summary>Radians past the entry, and the distance from the bend's centre, of a point on a curve.</summary>
        void Polar(Vector3 p, out float theta, out float r)
        {
            // Moves the origin to the bend's centre at (Side·Radius, 0) and mirrors left curves,
            // so theta runs 0 at the entry to π/2 at the exit for both sides.
            float x = Side * (Side * Radius - p.x);
            float z = p.z;
            r = Mathf.Sqrt(x * x + z * z);
            theta = Mathf.Atan2(z, x);
        }

        /// <summary>Metres along: 0 at the entry, growing to the exit.</summary>
        public float Along(Vector3 p)
        {
            if (Shape == ConveyorShape.Straight) return p.z + StraightLength / 2f;
            Polar(p, out float theta, out _);
            // Arc length on the middle line's radius, not the point's own radius, so along runs
            // 0..Length across the belt's width.
            return theta * Radius;
        }

        /// <summary>Metres off the middle line, positive toward the outer edge: the centre line for a straight, the arc of the path's own radius for a curve.</summary>
        public float Lateral(Vector3 p)
        {
            if (Shape == ConveyorShape.Straight) return p.x;
            Polar(p, out _, out float r);
            return r - Radius;
        }

        /// <summary>Whether a point is over the belt: 0.75..1.5 up, within half a width of the middle line, and between the path's ends.</summary>
        public bool Contains(Vector3 p)
        {
            if (p.y < 0.75f || p.y > 1.5f) return false;
            if (Mathf.Abs(Lateral(p)) > HalfWidth) return false;
            float along = Along(p);
            // Excludes points behind the entry that Atan2 would put at negative angles.
            if (Shape != ConveyorShape.Straight && p.z < -0.01f) return false;
            // The small tolerance keeps a lump set exactly at the entry from falling out to float
            // error.
            return along >= -0.01f && along < Length;
        }

        /// <summary>The unit direction of travel at a point: the curve's tangent, or always straight ahead for a straight.</summary>
        public Vector3 Direction(Vector3 p)
        {
            if (Shape == ConveyorShape.Straight) return Vector3.forward;
            Polar(p, out float theta, out _);
            return new Vector3(Side * Mathf.Sin(theta), 0f, Mathf.Cos(theta));
        }

        /// <summary>Where a point goes when it moves d metres along the path, its heading change in degrees around the vertical axis (always 0 on a straight), and how far past the end it would have gone.</summary>
        public Vector3 Advance(Vector3 p, float d, out float yawDegrees, out float overshoot)
        {
            yawDegrees = 0f;
            overshoot = 0f;
            if (Shape == ConveyorShape.Straight)
            {
                float z = p.z + d;
                float far = StraightLength / 2f;
                if (z > far)
                {
                    overshoot = z - far;
                    z = far;
                }
                return new Vector3(p.x, p.y, z);
            }
            Polar(p, out float theta, out float r);
            // A floor on the radius stops d / r from blowing up for a point near the bend's
            // centre.
            r = Mathf.Max(r, 0.2f);
            float end = theta + d / r;
            if (end > Mathf.PI / 2f)
            {
                // Converted back to metres at the point's own radius, so the next piece can go on
                // with the leftover distance.
                overshoot = (end - Mathf.PI / 2f) * r;
                end = Mathf.PI / 2f;
            }
            yawDegrees = Side * (end - theta) * Mathf.Rad2Deg;
            float x = r * Mathf.Cos(end);
            float z2 = r * Mathf.Sin(end);
            // Undoes the Polar mapping; height is carried through unchanged.
            return new Vector3(Side * Radius - Side * x, p.y, z2);
        }
    }

    /// <summary>
    /// How lumps on a conveyor move and keep their distance. Engine-free on purpose:
    /// a lump is a position and a heading.
    /// </summary>
    public static class ConveyorRules
    {
        /// <summary>Metres per second a belt carries its lumps at.</summary>
        public const float Speed = 0.4f;

        /// <summary>The belt's speed with its upgrade.</summary>
        public const float FastSpeed = 0.6f;

        /// <summary>The belt's speed with or without its upgrade.</summary>
        public static float SpeedFor(int upgradeMask) => Upgrades.Has(upgradeMask, UpgradeId.FastBelts) ? FastSpeed : Speed;

        public const float Spacing = 0.42f;       // the gap a lump is held at behind the one ahead
        public const float LinkDistance = 0.35f;

        /// <summary>Whether `other` must stop `current` short of its next position `next`: it has to be ahead along the direction of travel, and closer to `next` than the spacing.</summary>
        public static bool Blocked(Vector3 next, Vector3 current, Vector3 direction, Vector3 other)
        {
            Vector3 ahead = other - current;
            ahead.y = 0f;
            // Only lumps ahead count; the small margin stops side-by-side lumps from blocking each
            // other.
            if (Vector3.Dot(ahead, direction) <= 0.01f) return false;
            Vector3 gap = other - next;
            gap.y = 0f;
            // Height is ignored on both vectors, so a lump lifted above the one behind still
            // blocks it.
            return gap.magnitude < Spacing;
        }
    }
}
