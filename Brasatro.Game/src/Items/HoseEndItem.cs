using UnityEngine;

namespace Brasatro.Game.Items
{
    /// <summary>Marks the tanker pump's hose end: a silo inlet takes it.</summary>
    public sealed class HoseEndItem : MonoBehaviour { }
}
