namespace Home.Core.Interfaces
{
    /// <summary>
    /// Typed clone contract, so callers get T back without casting.
    /// </summary>
    public interface ICloneable<T>
    {
        /// <summary>
        /// Clone this instance.
        /// </summary>
        T Clone();
    }
}
