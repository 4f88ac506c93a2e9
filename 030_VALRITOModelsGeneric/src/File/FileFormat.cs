/*
 * File format choice: raw (0) or zip archive (1).
 */
namespace VALRITO.Models.Generic.File
{
  public enum FileFormat
  {
    RAW,

    ZIP
  }
}
