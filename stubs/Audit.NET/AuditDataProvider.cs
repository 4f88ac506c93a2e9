// Stand-in for Audit.NET's AuditDataProvider (the Audit.NET package is not served); written from
// VALRITO.Libraries.DAL's GallerelLogAuditsDataProvider.
namespace Audit.Core
{
    /// <summary>Stores audit events; returns an id for the stored event.</summary>
    public abstract class AuditDataProvider
    {
        public abstract object InsertEvent(AuditEvent auditEvent);
    }
}
