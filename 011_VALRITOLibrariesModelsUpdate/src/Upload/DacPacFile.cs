/*
 * An UploadFile subtype that adds no members of its own.
 */
namespace VALRITO.Libraries.Models.Update.Upload
{
  public class DacPacFile : UploadFile
  {
  }
}
