// Stand-in for Audit.NET's AuditScope and AuditScopeOptions (the Audit.NET package is not served); written from
// VALRITO.Libraries.DAL's DynamicDataAccess: the scope collects comments and custom fields and hands the event to
// its data provider once, when it is disposed.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Audit.Core
{
    /// <summary>What a new <see cref="AuditScope"/> audits and where it is stored.</summary>
    public class AuditScopeOptions
    {
        public AuditEvent AuditEvent { get; set; }
        public AuditDataProvider DataProvider { get; set; }
    }

    /// <summary>Times an operation and saves its <see cref="Event"/> through the data provider on dispose.</summary>
    public class AuditScope : IDisposable
    {
        private readonly AuditDataProvider _dataProvider;
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private bool _saved;

        private AuditScope(AuditScopeOptions options)
        {
            Event = options.AuditEvent ?? new AuditEvent();
            Event.StartDate = DateTime.UtcNow;
            _dataProvider = options.DataProvider;
        }

        public AuditEvent Event { get; }

        public static AuditScope Create(AuditScopeOptions options) => new AuditScope(options);

        public void Comment(string text)
        {
            (Event.Comments ??= new List<string>()).Add(text);
        }

        public void SetCustomField(string fieldName, object value)
        {
            (Event.CustomFields ??= new Dictionary<string, object>())[fieldName] = value;
        }

        public void Dispose()
        {
            if (_saved)
                return;
            _saved = true;
            Event.Duration = (int)_watch.ElapsedMilliseconds;
            _dataProvider?.InsertEvent(Event);
        }
    }
}
