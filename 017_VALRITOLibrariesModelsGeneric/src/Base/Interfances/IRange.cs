namespace VALRITO.Libraries.Models.Generic.Base.Interfances
{
    /// <summary>
    /// Both Includes overloads treat Start and End as bounds, so implementations decide whether the
    /// ends count as inside; T needs an ordering for the checks to mean anything.
    /// </summary>
    public interface IRange<T>
    {
        /// <summary>
        /// Gets the starting value for the range.
        /// </summary>
        T Start { get; }

        /// <summary>
        /// Gets the last value for the range.
        /// </summary>
        T End { get; }

        /// <summary>
        /// Gets a value indicating whether the current range includes the specified value.
        /// </summary>
        /// <param name="value">The value whose inclusion in the range is being tested.</param>
        /// <returns>true if value is between the Start and End values; otherwise, false.</returns>
        bool Includes(T value);

        /// <summary>
        /// Gets a value indicating whether the current range includes the specified range.
        /// </summary>
        /// <param name="range">An object that implements the <see cref="IRange<T>"/> interface.</param>
        /// <returns>true if the range represented by the range object is within the Lower and Upper range of the current object; false if the range represented by the range parameter is outside the range of the current object.</returns>
        bool Includes(IRange<T> range);
    }
}
