using UnityEngine;

namespace Brasatro.Game.Stations
{
    /// <summary>A source of flour portions with an outlet position.</summary>
    public interface IFlourSource
    {
        Vector3 Outlet { get; }
        /// <summary>
        /// Portions still available to draw.
        /// </summary>
        int Portions { get; }

        /// <summary>Server only. True if the portions were drawn.</summary>
        bool ServerTryDraw(int portions);
    }
}
