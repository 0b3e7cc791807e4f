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

        /// <summary>The live progress of the save at <see cref="_savedAt"/>: every Load hands out this one, so
        /// what one part changes and saves keeps what another did (the shift's bank, a moved machine).</summary>
        static BakeryProgress _saved;
        static string _savedAt;

        /// <summary>The saved progress, or a fresh one at level 1; while disabled, the one kept in memory.</summary>
        public static BakeryProgress Load()
        {
            if (!Enabled) return _unsaved ??= new BakeryProgress();
            if (_saved == null || _savedAt != SavePath) { _saved = BakeryProgress.Load(SavePath); _savedAt = SavePath; }
            return _saved;
        }

        /// <summary>Writes nothing while disabled.</summary>
        public static void Save(BakeryProgress progress)
        {
            if (!Enabled) { _unsaved = progress; return; }
            progress.Save(SavePath);
            _saved = progress;
            _savedAt = SavePath;
        }

        /// <summary>Returns whether there was a save to delete.</summary>
        public static bool DeleteSave()
        {
            _saved = null;
            if (!File.Exists(SavePath)) return false;
            File.Delete(SavePath);
            return true;
        }
    }
}
