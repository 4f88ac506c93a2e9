/*
 * Color choices with explicit codes: the IM_ group uses 1 to 6, and the plain colors use 20 to 26.
 */
namespace VALRITO.Models.Generic.Metrics.Colors
{
  public enum DefaultColor
  {
    IM_Blue = 1,

    IM_Yellow = 2,

    IM_Red = 3,

    IM_LightGray = 4,

    IM_Gray = 5,

    IM_Green = 6,

    Red = 20,

    Blue = 21,

    Yellow = 22,

    Green = 23,

    Purple = 24,

    Orange = 25,

    Gray = 26
  }
}
