// The network parts of the scenes: the menu's NetBootstrap with the network-manager prefab, and the
// Bakery scene. Prefabs sit under an inactive "Prefabs" object, so only their copies come alive.
using System;
using System.Reflection;
using Brasatro.Core;
using Brasatro.Game.Net;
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
            var player = Prefab("Player", typeof(NetworkObject));
            Set(new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>(), "playerPrefab", player.GetComponent<NetworkObject>());
            new GameObject("NetworkSceneSpawner").AddComponent<NetworkSceneSpawner>();
            PlayerScene.Build();
        }

        /// <summary>
        /// Starts or leaves a session as the menu's buttons do: solo, lan [port], online,
        /// join &lt;ip[:port]&gt;, code &lt;code&gt;, leave. Prints what came of it.
        /// </summary>
        public static async void Session(string what, string arg)
        {
            try
            {
                switch (what)
                {
                    case "solo": GameSession.HostSolo(); break;
                    case "lan": GameSession.HostLocal(arg == null ? (ushort)7777 : ushort.Parse(arg)); break;
                    case "online": Console.WriteLine("session code " + await GameSession.HostAsync()); return;
                    case "join" when LocalAddress.TryParse(arg, out var host, out var port): GameSession.JoinLocal(host, port); break;
                    case "code": await GameSession.JoinAsync(arg ?? ""); break;
                    case "leave": GameSession.Leave(); break;
                    default: Console.WriteLine("session: bad arguments"); return;
                }
                Console.WriteLine("session " + what + " ok, port " + NetworkManager.Singleton.GetComponent<UnityTransport>().BoundPort);
            }
            catch (Exception e) { Console.WriteLine("session failed: " + e.Message); }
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
