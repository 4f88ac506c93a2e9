/*
 * A range with a start and an end that tests whether it contains a value or another range.
 */
namespace VALRITO.Models.Generic.Base.Interfances
{
  public interface IRange<T>
  {
    T Start { get; }

    T End { get; }

    bool Includes(T value);
    bool Includes(IRange<T> range);
  }
}
