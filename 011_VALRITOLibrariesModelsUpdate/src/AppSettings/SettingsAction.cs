/*
 * Action for a setting: none, create-or-update, or remove.
 */
namespace VALRITO.Libraries.Models.Update.AppSettings
{
  using System;

  [Serializable]
  public enum SettingsAction
  {
    None,
    CreateOrUpdate,
    Remove
  }
}
