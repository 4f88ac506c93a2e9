/*
 * Adds the creator, the creation time and a byte-array Timestamp to the ILogItem contract.
 */
using VALRITO.Libraries.Model.Log.Types;
using System;

namespace VALRITO.Libraries.Model.Log.Interfaces
{
    public interface ILogCreatedItem : ILogItem
    {
        string CreatedBy { get; set; }

        DateTimeOffset Created { get; set; }

        byte[] Timestamp { get; set; }
    }
}
