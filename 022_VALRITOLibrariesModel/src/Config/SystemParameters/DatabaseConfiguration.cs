/*
 * Plain settings holder. Every string defaults to null and Order to zero. The encryption and
 * certificate-trust settings are stored as strings, not booleans.
 */
namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    public class DatabaseConfiguration
    {
        public int Order { get; set; }
        public string DefaultPath { get; set; }
        public string DefaultPathLog { get; set; }
        public string CustomPathData { get; set; }
        public string CustomPathImagedata { get; set; }
        public string CustomPathIndex { get; set; }
        public string SourceEncryptConnection { get; set; }
        public string TargetEncryptConnection { get; set; }
        public string SourceTrustServerCertificate { get; set; }
        public string TargetTrustServerCertificate { get; set; }
    }
}
