/*
 * Extends the created-item contract with who last changed an item and when, stored as a
 * DateTimeOffset.
 */
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Log.Types;
using System;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Log.Interfaces
{
    public interface ILogCreatedChangedItem : ILogCreatedItem
    {
        string ChangedBy { get; set; }

        DateTimeOffset Changed { get; set; }
    }
}
