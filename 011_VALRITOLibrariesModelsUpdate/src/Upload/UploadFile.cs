/*
 * Abstract IFile implementation with plain properties, shared by the upload file subtypes.
 */
namespace VALRITO.Libraries.Models.Update.Upload
{
  using System;

  public abstract class UploadFile : IFile
  {
    public Version Version { get; set; }

    public string Filename { get; set; }

    public string File { get; set; }
  }
}
