/*
 * Keeps the old SearchFieldsManager name as a subclass of SearchFieldManager that adds no
 * behaviour of its own.
 */
using System;
using VALRITO.Libraries.DAL;
using VALRITO.Libraries.Common;

namespace VALRITO.Libraries.Core
{
    /// <summary>
    /// Passing true makes any reference to this type a compile error rather than a warning.
    /// </summary>
    [Obsolete("Use SearchFieldManager instead", true)]
    public class SearchFieldsManager : SearchFieldManager
	{
        public SearchFieldsManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }
    }
}
