using System.IO;
using Brasatro.Core;
using UnityEngine;

namespace Brasatro.Game.Shift
{
    /// <summary>
    /// Salvarea brutariei: un fisier in Application.persistentDataPath.
    /// </summary>
    public static class ProgressStore
    {
        /// <summary>
        /// Scripted test runs turn it off, so they never save over the real progress.
        /// </summary>
        public static bool Enabled { get; set; } = true;

        static string SavePath => Path.Combine(Application.persistentDataPath, "progress.json");

        /// <summary>The saved progress, or a fresh one at level 1.</summary>
        public static BakeryProgress Load() => BakeryProgress.Load(SavePath);

        /// <summary>Writes nothing while disabled.</summary>
        public static void Save(BakeryProgress progress)
        {
            if (Enabled) progress.Save(SavePath);
        }

        /// <summary>Returns whether there was a save to delete.</summary>
        public static bool DeleteSave()
        {
            if (!File.Exists(SavePath)) return false;
            File.Delete(SavePath);
            return true;
        }
    }
}
