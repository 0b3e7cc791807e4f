// The production line's part of the Bakery scene: the console, the line mixer beside its flour sack,
// the belts (straight and curved), the divider, a proofer with its line port, the conveyor oven with
// its panel and the packer; and the rotary oven with its own panel, which the equipment terminal spawns
// once bought. No art: boxes, and named objects where a script moves, lights or writes one.
using Brasatro.Core;
using Brasatro.Game.Audio;
using Brasatro.Game.Items;
using Brasatro.Game.Line;
using Brasatro.Game.Stations;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class LineScene
    {
        public static readonly Vector3 ConsolePosition = new Vector3(-13f, 0f, -14f);
        public static readonly Vector3 SackPosition = new Vector3(-17.5f, 0f, -17f);
        public static readonly Vector3 MixerPosition = new Vector3(-16f, 0f, -17f);
        public static readonly Vector3 DividerPosition = new Vector3(-16f, 0f, -13.95f);
        public static readonly Vector3 ProoferPosition = new Vector3(-16f, 0f, -10.7f);
        /// <summary>The conveyor oven runs along +x; its belt starts where the curve ends.</summary>
        public static readonly Vector3 OvenPosition = new Vector3(-13.44f, 0f, -8.883f);
        public static readonly Vector3 PackerPosition = new Vector3(-11.29f, 0f, -8.883f);
        /// <summary>The conveyor oven's controls, in the order they sit along its panel.</summary>
        public static readonly OvenControlKind[] OvenControls =
            { OvenControlKind.Power, OvenControlKind.TempDown, OvenControlKind.TempUp, OvenControlKind.Speed, OvenControlKind.Intake };

        public static void Build()
        {
            var console = Station<LineController>("Consola linie", ConsolePosition, 0f, new Vector3(1f, 1.1f, 0.6f));
            Set(console, "screen", Screen(console.transform, new Vector3(0f, 1.4f, 0f)));
            Set(console, "startButton", Child(console.transform, "Buton start", new Vector3(-0.2f, 1.1f, -0.15f)));
            Set(console, "stopButton", Child(console.transform, "Buton stop", new Vector3(0.2f, 1.1f, -0.15f)));
            Set(console, "lightGreen", Lamp(console.transform, "Bec verde", new Vector3(-0.3f, 1.8f, 0f)));
            Set(console, "lightYellow", Lamp(console.transform, "Bec galben", new Vector3(0f, 1.8f, 0f)));
            Set(console, "lightRed", Lamp(console.transform, "Bec rosu", new Vector3(0.3f, 1.8f, 0f)));

            Station<FlourSack>("Sac de faina linie", SackPosition, 0f, Vector3.one);
            var mixer = Machine<LineMixer>("Malaxor linie", "Line mixer", MixerPosition, 0f, new Vector3(1f, 0.9f, 1f));
            Set(mixer, "bowl", Child(mixer.transform, "Cuva", new Vector3(0f, 0.9f, 0f)));
            Set(mixer, "hook", Child(mixer.transform, "Carlig", new Vector3(0f, 1.3f, 0f)));

            Belt("Banda 1", ConveyorShape.Straight, 2f, new Vector3(-16f, 0f, -15.4f), 0f);
            var divider = Machine<Divider>("Divizor", "Divider", DividerPosition, 0f, new Vector3(0.8f, 0.9f, 0.8f));
            Set(divider, "press", Child(divider.transform, "Presa", new Vector3(0f, 1.3f, 0f)));
            Belt("Banda 2", ConveyorShape.Straight, 2f, new Vector3(-16f, 0f, -12.25f), 0f);

            // The proofer's door faces the belt: its port takes in along its local +x.
            var proofer = Station<Proofer>("Dospitor linie", ProoferPosition, 270f, Vector3.one);
            proofer.gameObject.AddComponent<ProoferLinePort>();
            Belt("Banda curba", ConveyorShape.CurveRight, 2f, new Vector3(-16f, 0f, -9.95f), 0f);

            var oven = Machine<LineOven>("Cuptor cu banda", "Conveyor oven", OvenPosition, 90f, new Vector3(1f, 1.5f, 3f));
            Set(oven.GetComponent<Conveyor>(), "length", 3f);
            Slats(oven.transform, 3f);
            var panel = Panel(oven.transform, new Vector3(0.62f, 1.3f, 0f));
            for (int i = 0; i < OvenControls.Length; i++)
                Control(panel, OvenControls[i], new Vector3(0f, -0.3f, (i - 2) * 0.4f));

            var packer = Machine<Packer>("Ambalator", "Packer", PackerPosition, 90f, new Vector3(0.9f, 0.9f, 1.2f));
            var box = PlayerScene.Item("Cutie", NetworkItem.Kind.Other, new Vector3(0.4f, 0.25f, 0.3f));
            box.gameObject.AddComponent<PackedBox>();
            Set(packer, "boxPrefab", box.GetComponent<NetworkObject>());
            Set(packer, "jawL", Child(packer.transform, "Falca stanga", new Vector3(-0.3f, 1.1f, 0f)));
            Set(packer, "jawR", Child(packer.transform, "Falca dreapta", new Vector3(0.3f, 1.1f, 0f)));
            Set(packer, "roll", Child(packer.transform, "Rola", new Vector3(0f, 0.8f, 0.5f)));
            Set(packer, "lightGreen", Lamp(packer.transform, "Bec verde", new Vector3(-0.2f, 1.4f, 0.5f)));
            Set(packer, "lightYellow", Lamp(packer.transform, "Bec galben", new Vector3(0.2f, 1.4f, 0.5f)));
        }

        /// <summary>The rotary oven, the rotary-oven upgrade's reward that the equipment terminal spawns:
        /// its rack and door, and a panel with the one temperature button. It can be moved.</summary>
        public static NetworkObject RotaryOven()
        {
            var rotary = Solid<RotaryOven>("Cuptor rotativ", new Vector3(1.2f, 2f, 1.2f));
            Set(rotary, "rack", Child(rotary.transform, "Rastel", new Vector3(0f, 1f, 0f)));
            Set(rotary, "door", Child(rotary.transform, "Usa", new Vector3(-0.6f, 1f, -0.6f)));
            Control(Panel(rotary.transform, new Vector3(0.62f, 1.3f, -0.3f)), OvenControlKind.TempUp, new Vector3(0f, -0.3f, 0f));
            rotary.gameObject.AddComponent<MovableStation>();
            return rotary.GetComponent<NetworkObject>();
        }

        /// <summary>A station prefab spawned at the position, turned to the yaw.</summary>
        static T Station<T>(string name, Vector3 position, float yaw, Vector3 size) where T : Component
        {
            var station = Solid<T>(name, size);
            Spawn(station.gameObject, position, new Vector3(0f, yaw, 0f));
            return station;
        }

        /// <summary>A line machine with its board name, the smoke it puts out when broken, the lamp that
        /// blinks on a fault and the model that shakes when it jams.</summary>
        static T Machine<T>(string name, string boardName, Vector3 position, float yaw, Vector3 size) where T : LineMachine
        {
            var machine = Station<T>(name, position, yaw, size);
            Set(machine, "boardName", boardName);
            var smoke = Child(machine.transform, "Fum", new Vector3(0f, size.y + 0.3f, 0f));
            smoke.gameObject.SetActive(false);
            Set(machine, "smoke", smoke.gameObject);
            Set(machine, "faultLamp", Lamp(machine.transform, "Bec defect", new Vector3(0f, size.y + 0.1f, 0f)));
            Set(machine, "shakeRoot", Child(machine.transform, "Model", Vector3.zero));
            return machine;
        }

        /// <summary>A belt: its path, and the slats and a roller it scrolls.</summary>
        static void Belt(string name, ConveyorShape shape, float length, Vector3 position, float yaw)
        {
            var belt = Station<Conveyor>(name, position, yaw, Vector3.zero);
            Set(belt, "shape", shape);
            Set(belt, "length", length);
            // The frame under the belt's surface; a curve's is the box round its quarter.
            var frame = belt.GetComponent<BoxCollider>();
            float r = ConveyorPath.CurveRadius;
            frame.center = shape == ConveyorShape.Straight ? new Vector3(0f, 0.45f, 0f)
                : new Vector3((shape == ConveyorShape.CurveLeft ? -r : r) / 2f, 0.45f, (r + 0.4f) / 2f);
            frame.size = shape == ConveyorShape.Straight ? new Vector3(0.8f, 0.9f, length) : new Vector3(r + 0.8f, 0.9f, r + 0.4f);
            Slats(belt.transform, shape == ConveyorShape.Straight ? length : 0f);
            if (shape == ConveyorShape.Straight) return;
            Set(belt, "slatAxis", Vector3.up);
            Set(belt, "slatPitch", 10f);
        }

        static void Slats(Transform belt, float length)
        {
            var slats = new Transform[4];
            for (int i = 0; i < slats.Length; i++)
                slats[i] = Child(belt, "Lamela " + (i + 1), new Vector3(0f, 0.88f, (i - 1.5f) * length / 4f));
            Set(belt.GetComponent<Conveyor>(), "slats", slats);
            Set(belt.GetComponent<Conveyor>(), "rollers", new[] { Child(belt, "Rola", new Vector3(0f, 0.85f, 0f)) });
        }

        /// <summary>An oven's panel, facing the oven's local +x: the knobs, the needle, the display, a
        /// glow and a light for the heat, the hum and the on lamp.</summary>
        static Transform Panel(Transform oven, Vector3 localPosition)
        {
            var panel = Child(oven, "Panou", localPosition);
            var anim = panel.gameObject.AddComponent<OvenPanelAnim>();
            var glow = Child(oven, "Jar", new Vector3(0f, 0.9f, 0f)).gameObject;
            glow.SetActive(false);
            var hum = Child(panel, "Bazait", Vector3.zero).gameObject.AddComponent<SfxLoop>();
            hum.Init(SfxLoopId.OvenHum, 0.6f);
            anim.Configure(Vector3.right, Child(panel, "Buton pornire", new Vector3(0f, 0f, -0.3f)),
                Child(panel, "Buton temperatura", new Vector3(0f, 0f, 0.3f)), Child(panel, "Ac", new Vector3(0f, 0.2f, 0f)),
                Screen(panel, new Vector3(0f, 0.35f, 0f)), new[] { glow },
                new[] { Child(oven, "Lumina", new Vector3(0f, 1.2f, 0f)).gameObject.AddComponent<Light>() },
                hum, Lamp(panel, "Bec pornit", new Vector3(0f, 0.5f, 0f)));
            return panel;
        }

        /// <summary>A button on a panel: a small box to look at and press.</summary>
        static void Control(Transform panel, OvenControlKind kind, Vector3 localPosition)
        {
            var button = Child(panel, kind.ToString(), localPosition);
            button.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.15f;
            button.gameObject.AddComponent<OvenControl>().Configure(kind, button, -Vector3.right);
        }

        /// <summary>A screen's text in the world.</summary>
        static TMP_Text Screen(Transform parent, Vector3 localPosition)
        {
            var go = new GameObject("Ecran", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go.AddComponent<TextMeshProUGUI>();
        }

        static Lamp Lamp(Transform parent, string name, Vector3 localPosition)
        {
            var lamp = Child(parent, name, localPosition);
            lamp.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Lit")) { name = name };
            return lamp.gameObject.AddComponent<Lamp>();
        }
    }
}
