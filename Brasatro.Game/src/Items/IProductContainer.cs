using Brasatro.Core;

namespace Brasatro.Game.Items
{
    /// <summary>
    /// The shared rules for anything that holds products: what it accepts
    /// (its <see cref="ProductFilter"/>), how full it is, and how it announces
    /// what it is.
    /// </summary>
    public interface IProductContainer
    {
        ContainerTexts Texts { get; }
        ProductFilter Filter { get; }

        int Count { get; }
        int Capacity { get; }

        /// <summary>
        /// Same arguments as ServerPut; lets callers test acceptance against Filter and Capacity
        /// without changing the container.
        /// </summary>
        bool CanPut(DoughState s, bool reject);

        /// <summary>True if the product was put in.</summary>
        bool ServerPut(DoughState s, bool reject);

        /// <summary>True if one of the wanted kind was taken out.</summary>
        bool ServerTake(out DoughState s, out bool reject);
    }

    /// <summary>
    /// Type tag of a product container.
    /// </summary>
    public enum ContainerKind { Tray, Cart, Shop }
}
