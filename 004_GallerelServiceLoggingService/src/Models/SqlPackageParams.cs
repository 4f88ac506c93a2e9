/*
 * Holds encryption and certificate-trust options for the source and target connections. Both sides
 * encrypt by default, but only the source trusts the server certificate by default.
 */
#nullable enable
namespace Gallerel.Service.LoggingService.Models
{
    public class SqlPackageParams
    {
        public bool TargetEncryptConnection { get; set; } = true;
        public bool SourceEncryptConnection { get; set; } = true;
        
        public bool SourceTrustServerCertificate { get; set; } = true;
                
        public bool TargetTrustServerCertificate { get; set; } = false;
    }
}
