/*
 * Application pool pipeline mode; integrated is 0, classic is 1.
 */
namespace VALRITO.Libraries.Models.Update.IISAdministration
{
  using System;

  [Serializable]
  public enum ManagedPipelineMode
  {
    Integrated = 0,
    Classic = 1
  }
}
