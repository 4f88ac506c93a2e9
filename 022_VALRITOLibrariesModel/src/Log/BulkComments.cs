using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// One comment text to add to many events, spread over several log databases.
    /// </summary>
    [Serializable]
    public class BulkComments
    {
        public List<DatabaseAndEventIds> DatabaseEventIds { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Event ids in one log database; Database is looked up from LogDatabaseId when not given.
    /// </summary>
    [Serializable]
    public class DatabaseAndEventIds
    {
        public int LogDatabaseId { get; set; }
        public LogDatabase Database { get; set; }
        public List<Guid> EventIds { get; set; }
    }
}
