/*
 * Base record of the fields shared by Key Vault keys and secrets: ids, name, version, state flags,
 * validity and timestamps, and recovery settings.
 */
using System;

namespace VALRITO.Libraries.Azure.Models.KeyVault
{
    public class KeyVaultKeySecretBase
    {
        public Uri Id { get; set; }
        public Uri VaultUri { get; set; }
        public string Name { get; set; }
        public object Version { get; set; }
        public bool Managed { get; set; }
        /// <summary>
        /// Nullable flags, dates and day counts stay null when a value is unknown, rather than
        /// taking false, zero or a default date.
        /// </summary>
        public bool? Enabled { get; set; }
        public DateTimeOffset? NotBefore { get; set; }
        public DateTimeOffset? ExpiresOn { get; set; }
        public DateTimeOffset? CreatedOn { get; set; }
        public DateTimeOffset? UpdatedOn { get; set; }
        public int? RecoverableDays { get; set; }
        public string RecoveryLevel { get; set; }
        /// <summary>
        /// The internal setter means only code in this assembly can set Exportable.
        /// </summary>
        public bool? Exportable { get; internal set; }
    }
}
