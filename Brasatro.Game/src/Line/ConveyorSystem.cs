using System.Collections.Generic;
using Brasatro.Core;
using Brasatro.Game.Items;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>
    /// Carries the items that are on a belt. The belt is described by its shape,
    /// in local space, and everything found on it is moved along that
    /// description; the items are dough on a Rigidbody like anywhere else.
    ///
    /// It runs once per simulation tick, for every belt at once.
    /// </summary>
    public static class ConveyorSystem
    {
        /// <summary>
        /// Multiplied by mass below, so every item leaves the end at the same speed whatever it
        /// weighs.
        /// </summary>
        public const float FallOffSpeed = 0.9f;

        // One step per tick, however many belts ask for it.
        private static float _lastStep = -1f;

        /// <summary>One tick of every belt, in fixed time.</summary>
        public static void Step(float time, float dt)
        {
            // Collapses the calls of every belt into one pass per fixed time.
            if (Mathf.Approximately(time, _lastStep))
            {
                return;
            }

            _lastStep = time;
            Gather();

            foreach (NetworkItem item in Order)
            {
                if (item == null || !item.IsSpawned || item.IsHeld)
                {
                    continue;
                }

                // Owner always has an entry here, because Gather adds to Owner and Order together.
                Move(item, Owner[item], dt);
            }
        }

        /// <summary>
        /// Every item is credited to at most one belt: one that is on two of them
        /// goes to the first.
        /// </summary>
        private static void Gather()
        {
            Owner.Clear();
            Order.Clear();
            // Belts are taken in the order of All, so on an overlap the earlier-registered belt
            // wins.
            List<Conveyor> belts = Conveyor.All;

            for (int b = 0; b < belts.Count; b++)
            {
                belts[b].Items.Clear();
                ConveyorPath path = belts[b].Path;
                Transform t = belts[b].transform;

                Vector3 c = t.TransformPoint(BoxCenter(path));
                var half = BoxHalf(path);
                // The box is a broad test; at most 64 hits per belt are seen, and any further ones
                // are skipped for that tick.
                int n = Physics.OverlapBoxNonAlloc(c, half, Hits, t.rotation, ~0, QueryTriggerInteraction.Ignore);

                for (int h = 0; h < n; h++)
                {
                    var rb = Hits[h].attachedRigidbody;
                    if (rb == null
                        || !rb.TryGetComponent(out NetworkItem item)
                        || item.IsHeld
                        || Owner.ContainsKey(item))
                    {
                        continue;
                    }

                    if (!path.Contains(t.InverseTransformPoint(item.transform.position)))
                    {
                        continue; // in the box, but off the belt
                    }

                    Owner[item] = belts[b];
                    Order.Add(item);
                    belts[b].Items.Add(item);
                }
            }
        }

        private static Vector3 BoxCenter(ConveyorPath path)
        {
            if (path.Shape == ConveyorShape.Straight)
            {
                return new Vector3(0f, 1.1f, 0f);
            }

            float side = path.Shape == ConveyorShape.CurveLeft ? -1f : 1f;
            // Centred over the curved quarter, shifted left or right by half the radius.
            return new Vector3(side * (path.Radius / 2f), 1.1f, (path.Radius + ConveyorPath.HalfWidth) / 2f);
        }

        private static Vector3 BoxHalf(ConveyorPath path)
        {
            if (path.Shape == ConveyorShape.Straight)
            {
                // Half a metre wide and tall, with 0.05 m of margin at each end of the straight
                // run.
                return new Vector3(0.5f, 0.5f, path.StraightLength / 2f + 0.05f);
            }

            return new Vector3(
                path.Radius / 2f + ConveyorPath.HalfWidth + 0.1f,
                0.5f,
                (path.Radius + ConveyorPath.HalfWidth) / 2f + 0.1f);
        }

        private static void Move(NetworkItem item, Conveyor c, float dt)
        {
            var rb = item.GetComponent<Rigidbody>();
            Transform t = c.transform;
            float speed = c.Speed;

            // Not placed yet: once it has come to rest low enough, it is.
            if (!item.IsPlaced)
            {
                // A dropped item is left to physics until it is slow and low, and is only then
                // handed over to the belt.
                if (rb.linearVelocity.magnitude < 0.6f
                    && item.transform.position.y < 1.25f)
                {
                    item.ServerPlace(
                        item.transform.position,
                        Quaternion.Euler(0f, item.transform.eulerAngles.y, 0f));
                }

                return;
            }

            // A stopped belt leaves placed items where they are, so they do not slide.
            if (speed <= 0f)
            {
                return;
            }

            ConveyorPath path = c.Path;
            Vector3 sLocal = t.InverseTransformPoint(item.transform.position);

            Vector3 sLocalNext = path.Advance(sLocal, speed * dt, out float heading, out float overshoot);

            // Taken at the current position, not the next one, so the blocking test looks ahead
            // along the direction of travel.
            Vector3 direction = t.TransformDirection(path.Direction(sLocal));
            Vector3 position = t.TransformPoint(sLocalNext);
            // What runs past the end of the path goes on along the exit direction.
            if (overshoot > 0f)
            {
                position += t.TransformDirection(path.ExitDirection) * overshoot;
            }

            // Held back by whatever is ahead of it.
            foreach (NetworkItem other in Order)
            {
                if (other == item || other == null || other.IsHeld)
                {
                    continue;
                }

                // One blocker freezes the item for this tick, so queues form behind the front
                // piece.
                if (ConveyorRules.Blocked(position, item.transform.position, direction, other.transform.position))
                {
                    return;
                }
            }

            Quaternion rot = Quaternion.AngleAxis(heading, Vector3.up) * item.transform.rotation;

            // Past the belt's exit: a machine there takes it, another belt carries
            // it on, or else it drops off.
            if (overshoot > 0f)
            {
                // A port near the exit takes the item; if it refuses, the item stays where it is
                // and tries again on the next tick.
                var port = ProductPorts.Near(c.WorldExit);
                if (port != null)
                {
                    port.ServerTryAccept(item);
                    return;
                }

                bool onBelt = false;
                foreach (Conveyor other in Conveyor.All)
                {
                    // Another belt under the overshoot point takes over on the next Gather.
                    if (other != c && other.ContainsWorld(position))
                    {
                        onBelt = true;
                        break;
                    }
                }

                if (!onBelt)
                {
                    Vector3 exitDirection = t.TransformDirection(path.ExitDirection);
                    SetPose(item, rb, position, rot);
                    // Posed first and then pushed, so that physics carries it off the end.
                    item.ServerKnock(exitDirection * (FallOffSpeed * rb.mass));
                    return;
                }
            }

            SetPose(item, rb, position, rot);
        }

        private static void SetPose(NetworkItem item, Rigidbody rb, Vector3 position, Quaternion rotation)
        {
            // Setting the transform as well makes the new pose visible straight away to the other
            // belts' checks within this tick.
            rb.MovePosition(position);
            rb.MoveRotation(rotation);
            item.transform.SetPositionAndRotation(position, rotation);
        }

        private static readonly Collider[] Hits = new Collider[64];

        private static readonly Dictionary<NetworkItem, Conveyor> Owner = new Dictionary<NetworkItem, Conveyor>();
        private static readonly List<NetworkItem> Order = new List<NetworkItem>();
    }
}
