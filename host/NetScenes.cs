// The network parts of the scenes: the menu's NetBootstrap with the network-manager prefab, and the
// Bakery scene, with the helpers its scene files share. Prefabs sit under an inactive "Prefabs" object,
// so only their copies come alive.
using System;
using System.Reflection;
using Brasatro.Game.Net;
using Brasatro.Game.UI;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Brasatro.Host
{
    public static class NetScenes
    {
        public const string Bakery = "Bakery";

        /// <summary>The menu's NetBootstrap, holding the prefab with NetworkManager and UnityTransport.</summary>
        public static void AddToMenu()
        {
            var prefab = Prefab("NetworkManager", typeof(NetworkManager), typeof(UnityTransport));
            Set(new GameObject("NetBootstrap").AddComponent<NetBootstrap>(), "networkManagerPrefab", prefab.GetComponent<NetworkManager>());
        }

        public static void BuildBakery()
        {
            new GameObject("Main Camera");
            Set(new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>(), "playerPrefab", PlayerScene.Player());
            new GameObject("NetworkSceneSpawner").AddComponent<NetworkSceneSpawner>();
            var hud = UiFactory.Canvas("HUD").transform;
            var code = UiFactory.Text(hud, "SessionCode", "", 26, UiFactory.Green, new Vector2(1f, 1f), new Vector2(-200, -40), new Vector2(360, 40));
            Set(code.gameObject.AddComponent<SessionCodeLabel>(), "label", code);
            PlayerScene.Build();
            ShiftScene.Build();
            StationsScene.Build();
            VoiceScene.Build();
            OfficeScene.Build();
            CartScene.Build();
            FlourScene.Build();
            LineScene.Build();
            WorldScene.Build();
        }

        static GameObject _prefabs;

        /// <summary>An inactive stand-in for a prefab asset of the scene being built, to be copied with Instantiate.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            if (_prefabs == null) { _prefabs = new GameObject("Prefabs"); _prefabs.SetActive(false); }
            var go = new GameObject(name, components);
            go.transform.SetParent(_prefabs.transform, false);
            return go;
        }

        /// <summary>A networked prefab with a box of the given size standing on its pivot.</summary>
        public static GameObject Solid(string name, Vector3 size)
        {
            var go = Prefab(name);
            go.AddComponent<NetworkObject>();
            var box = go.AddComponent<BoxCollider>();
            box.center = Vector3.up * (size.y / 2f);
            box.size = size;
            return go;
        }

        /// <summary>A <see cref="Solid(string, Vector3)"/> with its script.</summary>
        public static T Solid<T>(string name, Vector3 size) where T : Component => Solid(name, size).AddComponent<T>();

        /// <summary>Has the scene's NetworkSceneSpawner spawn the prefab at the position, turned to the angles.</summary>
        public static void Spawn(GameObject prefab, Vector3 position, Vector3 eulerAngles = default) =>
            UnityEngine.Object.FindFirstObjectByType<NetworkSceneSpawner>().Entries.Add(new NetworkSceneSpawner.Entry
            { prefab = prefab.GetComponent<NetworkObject>(), position = position, eulerAngles = eulerAngles });

        /// <summary>A plain box collider object centred on the point.</summary>
        public static GameObject Box(string name, Vector3 center, Vector3 size)
        {
            var go = new GameObject(name);
            go.transform.position = center;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        /// <summary>A named child object at the local position.</summary>
        public static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go.transform;
        }

        /// <summary>Sets a serialized field, as the scene file would; the field may be a base class's.</summary>
        public static void Set(object target, string field, object value)
        {
            var type = target.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null) type = type.BaseType;
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
