using Brasatro.Game.Items;
using UnityEngine;

namespace Brasatro.Game.Line
{
    /// <summary>Something that can take products in.</summary>
    public interface IProductPort
    {
        /// <summary>World position where products enter this port.</summary>
        Vector3 InputPoint { get; }

        /// <summary>Asks the port to take an item; true if it was accepted.</summary>
        bool ServerTryAccept(NetworkItem item);
    }
}
