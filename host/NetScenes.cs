// The network parts of the scenes: the menu's NetBootstrap with the network-manager prefab, and the
// Bakery scene. Prefabs sit under an inactive "Prefabs" object, so only their copies come alive.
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

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        public static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
