/*
 * Contract for a file with a Version, a File string and a Filename.
 */
namespace VALRITO.Libraries.Models.Update.Upload
{
  using System;

  public interface IFile
  {
    Version Version { get; set; }

    string File { get; set; }

    string Filename { get; set; }
  }
}
