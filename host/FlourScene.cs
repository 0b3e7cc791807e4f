// The flour orders' part of the Bakery scene: the order terminal with its screen and beacon, the
// delivery van with its pallet (it drives in from the street behind it), the tanker pump with its
// hose end, and the flour-sack item the van unloads (no art: boxes, and named objects where a script
// looks one up).
using Brasatro.Game.Items;
using Brasatro.Game.Stations;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class FlourScene
    {
        public static readonly Vector3 TerminalPosition = new Vector3(9.5f, 0f, 5f);
        public static readonly Vector3 PumpPosition = new Vector3(14f, 0f, 6f);
        /// <summary>Where the van stands, facing the bakery (-z); the street is behind it.</summary>
        public static readonly Vector3 VanPosition = new Vector3(16f, 0f, 14f);
        /// <summary>The top of the pallet beside the van.</summary>
        public static readonly Vector3 PalletTop = new Vector3(13.5f, 0.15f, 14f);

        public static void Build()
        {
            var terminal = Solid<OrderTerminal>("Terminal comenzi", new Vector3(0.6f, 1.2f, 0.4f));
            var canvas = new GameObject("Ecran", typeof(RectTransform), typeof(Canvas));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            canvas.transform.SetParent(terminal.transform, false);
            canvas.transform.localPosition = new Vector3(0f, 1f, -0.21f);
            canvas.transform.localScale = Vector3.one * 0.001f;
            var screen = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            screen.transform.SetParent(canvas.transform, false);
            Set(terminal, "screen", screen.GetComponent<TMP_Text>());
            Child(terminal.transform, "fx_beacon", new Vector3(0f, 1.3f, 0f));
            Spawn(terminal.gameObject, TerminalPosition);

            var van = Prefab("Duba faina");
            van.AddComponent<NetworkObject>();
            var delivery = van.AddComponent<DeliveryVan>();
            Set(delivery, "body", Child(van.transform, "Duba", Vector3.zero));
            var pallet = Child(van.transform, "Palet", new Vector3(2.5f, PalletTop.y, 0f));
            var palletBox = pallet.gameObject.AddComponent<BoxCollider>();
            palletBox.center = new Vector3(0f, -0.075f, 0f);
            palletBox.size = new Vector3(1.2f, 0.15f, 1f);
            Set(delivery, "pallet", pallet);
            var sack = PlayerScene.Item("Sac de faina", NetworkItem.Kind.Other, new Vector3(0.45f, 0.28f, 0.35f));
            sack.gameObject.AddComponent<FlourBagItem>();
            Set(delivery, "sackPrefab", sack);
            Spawn(van, VanPosition, new Vector3(0f, 180f, 0f));

            var pump = Solid<TankerPump>("Pompa", new Vector3(0.8f, 1f, 0.6f));
            var hose = PlayerScene.Item("Capat furtun", NetworkItem.Kind.Other, new Vector3(0.15f, 0.15f, 0.3f));
            hose.gameObject.AddComponent<HoseEndItem>();
            Set(pump, "hosePrefab", hose);
            Set(pump, "hook", new Vector3(0.55f, 0.8f, 0f));
            Spawn(pump.gameObject, PumpPosition);
        }
    }
}
