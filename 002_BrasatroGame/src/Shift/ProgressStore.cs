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

        /// <summary>While disabled the progress is kept here instead, so it still goes along to the next building.</summary>
        static BakeryProgress _unsaved;

        /// <summary>The saved progress, or a fresh one at level 1; while disabled, the one kept in memory.</summary>
        public static BakeryProgress Load() => Enabled ? BakeryProgress.Load(SavePath) : _unsaved ?? new BakeryProgress();

        /// <summary>Writes nothing while disabled.</summary>
        public static void Save(BakeryProgress progress)
        {
            if (Enabled) progress.Save(SavePath);
            else _unsaved = progress;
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
