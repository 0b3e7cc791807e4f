using Brasatro.Game.Player;
using Brasatro.Host;
using Unity.Netcode;
using UnityEngine;

namespace Brasatro.Tests.Player
{
    /// <summary>"Play solo" from the menu, as the player starts it, and the baker it gives.</summary>
    static class Solo
    {
        static string _data;

        public static NetworkObject Start(string name = null)
        {
            Engine.Reset();
            _data = System.IO.Directory.CreateTempSubdirectory("brasatro-player").FullName;
            System.Environment.SetEnvironmentVariable("BRASATRO_DATA", _data);
            Program.Start();
            if (name != null) { Program.Execute("type NameInput " + name); Program.Execute("click NameOk"); }
            Program.Execute("click soloButton");
            Program.Wait(0.2f);
            return NetworkManager.Singleton.LocalClient.PlayerObject;
        }

        /// <summary>After the test: the game goes, and so does its data folder.</summary>
        public static void End()
        {
            Engine.Reset();
            System.IO.Directory.Delete(_data, true);
        }

        /// <summary>Stands the baker here facing +z, looking <paramref name="down"/> degrees below level.</summary>
        public static void Stand(NetworkObject me, Vector3 at, float down)
        {
            me.GetComponent<PlayerMotor>().TeleportTo(at, Quaternion.identity);
            Program.Execute("look 0 " + (-down * 10f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Program.Wait(0.05f);
        }
    }
}
