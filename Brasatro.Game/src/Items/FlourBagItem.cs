using UnityEngine;

namespace Brasatro.Game.Items
{
    /// <summary>Marks a delivered flour sack: the flour sack station takes it as a refill.</summary>
    public sealed class FlourBagItem : MonoBehaviour { }
}
