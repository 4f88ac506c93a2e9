/*
 * Run state of an IIS object, from 0 Starting to 4 Unknown.
 */
namespace VALRITO.Libraries.Models.Update.IISAdministration
{
  using System;

  [Serializable]
  public enum ObjectState
  {
    Starting = 0,
    Started = 1,
    Stopping = 2,
    Stopped = 3,
    Unknown = 4,
  }
}
