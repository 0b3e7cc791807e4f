// The shift's part of the Bakery scene: the ShiftManager with its board on the HUD, the HUD clock, the
// counter, a shop shelf, and the customer spawner with its path in from the street and its exit
// (no art: boxes, and named objects where a script looks one up).
using Brasatro.Core;
using Brasatro.Game.Customers;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Shift;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Unity.Netcode;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class ShiftScene
    {
        public static readonly Vector3 CounterPosition = new Vector3(1f, 0f, -4f);
        public static readonly Vector3 ShelfPosition = new Vector3(6f, 0f, -8f);
        /// <summary>Where customers come in from the street, walk to and leave by.</summary>
        public static readonly Vector3[] Path = { new Vector3(6f, 0f, -17.5f), new Vector3(6f, 0f, -11f) };
        public static readonly Vector3 Exit = new Vector3(9f, 0f, -17.5f);

        public static void Build()
        {
            var hud = GameObject.Find("HUD").transform;

            var board = UiFactory.Text(hud, "Comanda", "", 28, UiFactory.Green, new Vector2(0f, 1f), new Vector2(260, -90), new Vector2(480, 170), TMPro.TextAlignmentOptions.TopLeft);
            var shift = Prefab("Tura");
            shift.AddComponent<NetworkObject>();
            Set(shift.AddComponent<ShiftManager>(), "board", board);
            Spawn(shift, Vector3.zero);

            var panel = new GameObject("Ceas", typeof(RectTransform));
            UiFactory.Place(panel, hud, new Vector2(0.5f, 1f), new Vector2(0, -40), new Vector2(420, 60));
            var clock = panel.AddComponent<ShiftClockLabel>();
            Set(clock, "label", UiFactory.Text(panel.transform, "Timp", "", 40, UiFactory.Green, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(420, 60)));
            Set(clock, "panel", panel);

            Spawn(Solid<Counter>("Tejghea", new Vector3(1.6f, 1f, 0.6f)).gameObject, CounterPosition);

            var shelf = Solid("Raft magazin", new Vector3(1.2f, 1f, 0.4f));
            Set(shelf.AddComponent<ProductSlots>(), "kind", ContainerKind.Shop);
            Set(shelf.GetComponent<ProductSlots>(), "filter", ProductFilter.GoodGoods);
            shelf.AddComponent<ShopShelf>();
            Spawn(shelf, ShelfPosition);

            var spawner = new GameObject("Clienti").AddComponent<CustomerSpawner>();
            Set(spawner, "customerPrefab", Customer());
            var path = new Transform[Path.Length];
            for (int i = 0; i < Path.Length; i++) path[i] = Child(spawner.transform, "Drum " + (i + 1), Path[i]);
            Set(spawner, "path", path);
            Set(spawner, "exit", Child(spawner.transform, "Iesire", Exit));
        }

        /// <summary>A customer: the body's box on the root, the ragdoll's hips under its model, and
        /// the bread it carries out.</summary>
        static NetworkObject Customer()
        {
            var root = Solid("Client", new Vector3(0.5f, 1.8f, 0.5f));
            var net = root.GetComponent<NetworkObject>();
            var customer = root.AddComponent<Customer>();

            var rig = Child(root.transform, "Corp", Vector3.zero).gameObject;
            var model = Child(rig.transform, "Model", Vector3.zero);
            var hips = Child(model, "Sold", Vector3.up * 0.9f).gameObject;
            var hipsBody = hips.AddComponent<Rigidbody>();
            var hipsBox = hips.AddComponent<BoxCollider>();
            hipsBox.size = new Vector3(0.4f, 0.3f, 0.3f);
            var ragdoll = rig.AddComponent<BakerRagdoll>();
            Set(ragdoll, "animator", rig.AddComponent<Animator>());
            Set(ragdoll, "model", model);
            Set(ragdoll, "bodies", new[] { hipsBody });
            Set(ragdoll, "colliders", new Collider[] { hipsBox });

            Set(customer, "ragdoll", ragdoll);
            Set(customer, "bread", Child(root.transform, "Paine", new Vector3(0.3f, 1f, 0.3f)).gameObject);
            return net;
        }
    }
}
