// The hand stations' part of the Bakery scene: the flour sack, the sifter, the mixer, the oven, the
// proofer, the reject bin, the water hose's reel (its nozzle comes with the upgrade) and a silo. No
// art: each is a box to look at and use, with its look script on it.
using System;
using Brasatro.Game.Items;
using Brasatro.Game.Stations;
using UnityEngine;
using static Brasatro.Host.NetScenes;

namespace Brasatro.Host
{
    public static class StationsScene
    {
        public static readonly Vector3 SackPosition = new Vector3(-6f, 0f, 3f);
        public static readonly Vector3 SifterPosition = new Vector3(-8f, 0f, 3f);
        public static readonly Vector3 MixerPosition = new Vector3(-10f, 0f, 3f);
        public static readonly Vector3 OvenPosition = new Vector3(-12f, 0f, 3f);
        public static readonly Vector3 ProoferPosition = new Vector3(-12f, 0f, 7f);
        public static readonly Vector3 BinPosition = new Vector3(-9f, 0f, 7f);
        public static readonly Vector3 HosePosition = new Vector3(-6f, 0f, 7f);
        public static readonly Vector3 SiloPosition = new Vector3(11f, 0f, 9f);

        public static void Build()
        {
            var unit = Vector3.one;
            Station<FlourSack>("Sac de faina", SackPosition, unit, typeof(FlourSackAnim));
            Station<Sifter>("Cernator", SifterPosition, unit, typeof(SifterAnim));
            Station<KneadTable>("Malaxor", MixerPosition, unit);
            Station<Oven>("Cuptor", OvenPosition, unit, typeof(OvenAnim), typeof(MovableStation));
            Station<Proofer>("Dospitor", ProoferPosition, unit);
            // The bin's lid: bread dropped or thrown in goes.
            var lid = Station<RejectBin>("Cos de rebuturi", BinPosition, unit).gameObject.AddComponent<BoxCollider>();
            lid.isTrigger = true;
            lid.center = new Vector3(0f, 1.1f, 0f);
            lid.size = new Vector3(0.8f, 0.2f, 0.8f);
            var hose = Station<WaterHose>("Furtun de apa", HosePosition, unit);
            Set(hose, "nozzlePrefab", PlayerScene.Item("Furtun", NetworkItem.Kind.Other, new Vector3(0.1f, 0.1f, 0.3f)));
            Station<Silo>("Siloz", SiloPosition, new Vector3(1.8f, 3f, 1.8f));
        }

        /// <summary>A station prefab (a box standing on the pivot) spawned at the position.</summary>
        static T Station<T>(string name, Vector3 position, Vector3 size, params Type[] looks) where T : Station
        {
            var station = Solid<T>(name, size);
            foreach (var look in looks) station.gameObject.AddComponent(look);
            Spawn(station.gameObject, position);
            return station;
        }
    }
}
