using Brasatro.Core;
using Brasatro.Game.Items;
using Brasatro.Game.Player;
using Unity.Netcode;

namespace Brasatro.Game.Stations
{
    /// <summary>
    /// Base for every shop station. Stations are fixed, interactable workplaces
    /// placed in a scene: the player walks up, gets a hint, and presses the use key.
    /// What the key does (start kneading, grab a tray, act on the held item) is up
    /// to the station. State lives in NetworkVariables on the subclass.
    ///
    /// Contract: <see cref="Hint"/> runs on every client for the station it looks at;
    /// <see cref="ServerUse"/> runs only on the server: once with held=false when the use key
    /// goes down, and, on a <see cref="WantsHold"/> station, with held=true every frame while
    /// the key stays down. Nothing is sent on release.
    /// </summary>
    public abstract class Station : NetworkBehaviour
    {
        /// <summary>true: after the press, holding the use key keeps calling <see cref="ServerUse"/>
        /// with held=true (dt per frame); the station times out a hold that stops being reported.
        /// false: one call per tap with held=false.</summary>
        public virtual bool WantsHold => false;

        /// <summary>True if this station accepts a water jug placed on its counter.</summary>
        public virtual bool AcceptsJug => false;

        /// <summary>True if this station accepts a baking tray placed on its counter (not a table).</summary>
        public virtual bool AcceptsTray => false;

        /// <summary>True if this station accepts a product held above its lower shelves (fridge).</summary>
        public virtual bool AcceptsItem(NetworkItem held) => false;

        /// <summary>Hint for the activate prompt; held is the held dough state (null if empty).</summary>
        public abstract string Hint(PlayerHands hands, DoughState? held);

        /// <summary>Server-side. Interpret hands.ActiveItem / taking items via the PlayerHands API.</summary>
        public abstract void ServerUse(PlayerHands hands, bool held, float dt);
    }
}
