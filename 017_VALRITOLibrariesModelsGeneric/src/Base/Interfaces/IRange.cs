/*
 * Generic range contract with start and end bounds and inclusion checks for single values and for
 * whole ranges.
 */
namespace VALRITO.Libraries.Models.Generic.Base.Interfaces
{
	public interface IRange<T>
    {
        T Start { get; }
        T End { get; }

        bool Includes(T value);
        bool Includes(IRange<T> range);
    }
}
