// The world pieces of the Bakery scene: the shop's street door on the customers' way in, and in the
// back corner a wall with a ladder, a sash window and the wall clock, and a pool of water (no art:
// boxes, and the named children the scripts turn).
using Brasatro.Game.World;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class WorldScene
    {
        /// <summary>The street door, on the customers' path in from the street.</summary>
        public static readonly Vector3 DoorPosition = new Vector3(6f, 0f, -16f);
        public static readonly Vector3 WindowPosition = new Vector3(-16f, 1.5f, 17.45f);
        public static readonly Vector3 ClockPosition = new Vector3(-16f, 2.8f, 17.45f);
        public static readonly Vector3 LadderPosition = new Vector3(-17.4f, 2f, 17.2f);
        public static readonly Vector3 PoolPosition = new Vector3(-16.5f, 1f, 13.5f);

        public static void Build()
        {
            // The leaf turns on its hinge at the door's left edge; while nearly shut it blocks the way.
            var door = new GameObject("Usa strada").AddComponent<ProximityDoor>();
            door.transform.position = DoorPosition;
            var leaf = Child(door.transform, "anim_door", new Vector3(-0.5f, 0f, 0f));
            var panel = Child(leaf, "Canat", new Vector3(0.5f, 1f, 0f)).gameObject.AddComponent<BoxCollider>();
            panel.size = new Vector3(1f, 2f, 0.05f);
            Set(door, "blockers", new Collider[] { panel });

            Box("Perete", new Vector3(-16.5f, 2f, 17.75f), new Vector3(3f, 4f, 0.5f));

            var ladder = Box("Scara", LadderPosition, new Vector3(1f, 4f, 0.6f));
            ladder.GetComponent<BoxCollider>().isTrigger = true;
            ladder.AddComponent<Ladder>();

            var window = Box("Fereastra", WindowPosition, new Vector3(1.2f, 1.2f, 0.1f)).AddComponent<WindowSash>();
            Child(window.transform, "anim_sashL", new Vector3(-0.6f, 0f, 0f));
            Child(window.transform, "anim_sashR", new Vector3(0.6f, 0f, 0f));

            var clock = new GameObject("Ceas de perete").AddComponent<WallClockAnim>();
            clock.transform.position = ClockPosition;
            foreach (var hand in new[] { "anim_hour", "anim_minute", "anim_second" }) Child(clock.transform, hand, Vector3.zero);

            var pool = Box("Bazin", PoolPosition, new Vector3(3f, 2f, 3f));
            pool.GetComponent<BoxCollider>().isTrigger = true;
            pool.AddComponent<WaterVolume>();
        }
    }
}
