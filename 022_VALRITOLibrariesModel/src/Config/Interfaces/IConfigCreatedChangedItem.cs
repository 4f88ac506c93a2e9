/*
 * Config item audit fields: who created and changed it, when, and a timestamp byte array.
 */
using System;

namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IConfigCreatedChangedItem : IConfigItem
    {
        string CreatedBy { get; set; }
        DateTime Created { get; set; }
        string ChangedBy { get; set; }
        DateTime Changed { get; set; }
        byte[] Timestamp { get; set; }
    }
}
