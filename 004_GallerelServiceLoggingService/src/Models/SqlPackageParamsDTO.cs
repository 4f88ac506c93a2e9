/*
 * Carries encryption and certificate-trust flags for a source and a target connection.
 */
namespace Gallerel.Service.LoggingService.Models
{
    public class SqlPackageParamsDTO
    {
        /// <summary>
        /// Unlike the source, the target defaults to not trusting the server certificate.
        /// </summary>
        public bool TargetTrustServerCertificate { get; set; } = false;
        public bool TargetEncryptConnection { get; set; } = true;
        public bool SourceEncryptConnection { get; set; } = true;
        public bool SourceTrustServerCertificate { get; set; } = true;
    }
}
