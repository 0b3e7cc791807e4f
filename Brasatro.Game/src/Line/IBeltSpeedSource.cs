namespace Brasatro.Game.Line
{
    /// <summary>Something that can tell the dough belt how fast to move.</summary>
    public interface IBeltSpeedSource
    {
        /// <summary>
        /// Read by the belt when it moves; units follow whatever the belt multiplies by.
        /// </summary>
        float CurrentBeltSpeed { get; }
    }
}
