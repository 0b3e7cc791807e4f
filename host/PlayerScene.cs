// The baker's part of the Bakery scene, standing in for the player prefab, the item prefabs and the
// level's floor, work table and spawn pads (no art: boxes, and named objects where a script looks one up).
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Brasatro.Game.Stations;
using Brasatro.Game.UI;
using Unity.Netcode;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class PlayerScene
    {
        /// <summary>The work table AutoPlay looks up by name; its top is at <see cref="TableTop"/>.</summary>
        public const string Table = "Masa de lucru (decor)";
        public const float TableTop = 0.9f;
        public static readonly Vector3 TablePosition = new Vector3(4f, 0f, 3f);
        public static readonly Vector3 SinkPosition = new Vector3(-4f, 0f, 3f);

        /// <summary>Adds the item prefabs (a jug and a tray spawned on the table), a sink, the floor,
        /// the table, the spawn pads, and the HUD's crosshair with the key hint below it.</summary>
        public static void Build()
        {
            var registry = new GameObject("Obiecte").AddComponent<ItemRegistry>();
            Set(registry, "doughPrefab", Item("Aluat", NetworkItem.Kind.Dough, new Vector3(0.4f, 0.1f, 0.15f)));
            var jug = Item("Cana", NetworkItem.Kind.Jug, new Vector3(0.15f, 0.25f, 0.15f));
            var tray = Item("Tava", NetworkItem.Kind.Tray, new Vector3(0.6f, 0.04f, 0.4f));
            tray.gameObject.AddComponent<ProductSlots>();
            foreach (var (item, x) in new[] { (jug, -0.5f), (tray, 0.3f) })
                Spawn(item.gameObject, TablePosition + new Vector3(x, TableTop, 0f));
            Spawn(Solid<Sink>("Chiuveta", Vector3.one).gameObject, SinkPosition);

            Box("Podea", new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 40f));
            Box(Table, TablePosition + Vector3.up * (TableTop / 2f), new Vector3(1.6f, TableTop, 0.8f));

            var pads = new GameObject("SpawnPoints").AddComponent<SpawnPoints>();
            for (int i = 0; i < 4; i++)
                Child(pads.transform, "Start " + (i + 1), new Vector3(i * 1.5f - 2.25f, 0f, 0f));

            var hud = GameObject.Find("HUD");
            var centre = new Vector2(0.5f, 0.5f);
            var hint = hud.AddComponent<CrosshairHint>();
            Set(hint, "crosshair", UiFactory.Box(hud.transform, "Tinta", Color.white, centre, Vector2.zero, new Vector2(8, 8)));
            Set(hint, "label", UiFactory.Text(hud.transform, "Indiciu", "", 30, Color.white, centre, new Vector2(0, -80), new Vector2(900, 50)));
        }

        /// <summary>The player: controller, movement, hands, input and name on the root, the camera
        /// at the eyes and the body with its anchors; its ragdoll, machine carrier and fists.</summary>
        public static NetworkObject Player()
        {
            var root = Prefab("Brutar");
            var net = root.AddComponent<NetworkObject>();
            var cc = root.AddComponent<CharacterController>();
            cc.center = new Vector3(0f, 0.9f, 0f);
            cc.height = 1.8f;
            cc.radius = 0.3f;
            var input = root.AddComponent<PlayerInputReader>();
            var motor = root.AddComponent<PlayerMotor>();
            var hands = root.AddComponent<PlayerHands>();
            root.AddComponent<PlayerName>();
            root.AddComponent<Brasatro.Game.Audio.Footsteps>();

            var cam = Child(root.transform, "Camera", new Vector3(0f, 1.65f, 0f)).gameObject.AddComponent<Camera>();
            var body = Child(root.transform, "Corp", Vector3.zero).gameObject.AddComponent<BakerAvatar>();
            Set(body, "headAnchor", Child(body.transform, "Cap", new Vector3(0f, 1.6f, 0f)));
            Set(body, "handAnchor", Child(body.transform, "Mana", new Vector3(0.3f, 1.1f, 0.3f)));
            Set(body, "mouth", Child(body.transform, "Gura", new Vector3(0f, 1.5f, 0.12f)));
            Set(body, "bodyRenderers", new Renderer[0]);

            Set(motor, "input", input);
            Set(motor, "playerCamera", cam);
            Set(motor, "avatar", body);
            Set(hands, "input", input);
            Set(hands, "motor", motor);
            var ghost = new Material(Shader.Find("Ghost")) { name = "Fantoma" };
            Set(hands, "ghostMaterial", ghost);

            // The body: a ragdoll of one body at the hips that falls on its own; moving machines and
            // the cart; slaps and punches.
            var ragdoll = body.gameObject.AddComponent<BakerRagdoll>();
            var hips = Child(Child(body.transform, "Model", Vector3.zero), "Solduri", new Vector3(0f, 0.9f, 0f)).gameObject;
            Set(ragdoll, "animator", body.gameObject.AddComponent<Animator>());
            Set(ragdoll, "model", hips.transform.parent);
            Set(ragdoll, "bodies", new[] { hips.AddComponent<Rigidbody>() });
            var hipsBox = hips.AddComponent<BoxCollider>();
            hipsBox.size = new Vector3(0.4f, 0.4f, 0.3f);
            Set(ragdoll, "colliders", new Collider[] { hipsBox });
            Set(root.AddComponent<PlayerRagdoll>(), "ragdoll", ragdoll);
            var carrier = root.AddComponent<StationCarrier>();
            Set(carrier, "input", input);
            Set(carrier, "motor", motor);
            Set(carrier, "ghostMaterial", ghost);
            Set(carrier, "truck", Child(root.transform, "Diabla", Vector3.zero));
            root.AddComponent<Brasatro.Game.Combat.PlayerBrawl>();

            // Voice chat, the others' voices at their heads, and the head under water.
            var voice = root.AddComponent<Brasatro.Game.Voice.PlayerVoice>();
            Set(voice, "motor", motor);
            Set(voice, "input", input);
            return net;
        }

        /// <summary>An item: a box collider resting on the pivot and one mesh to draw.</summary>
        public static NetworkItem Item(string name, NetworkItem.Kind kind, Vector3 size)
        {
            var go = Prefab(name);
            go.AddComponent<NetworkObject>();
            go.AddComponent<Rigidbody>();
            var box = go.AddComponent<BoxCollider>();
            box.center = Vector3.up * (size.y / 2f);
            box.size = size;
            var item = go.AddComponent<NetworkItem>();
            Set(item, "kind", kind);
            var model = Child(go.transform, "Model", box.center).gameObject;
            model.transform.localScale = size;
            model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
            model.AddComponent<MeshRenderer>();
            return item;
        }
    }
}
