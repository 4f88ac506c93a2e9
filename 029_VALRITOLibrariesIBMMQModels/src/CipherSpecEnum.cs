/*
 * Cipher suite names for TLS connections, numbered in two separate blocks.
 */
namespace VALRITO.Libraries.IBM.MQ.Models
{
    public enum CipherSpecEnum
    {
        /// <summary>
        /// The first fourteen members take the implicit values 0 to 13.
        /// </summary>
        ECDHE_ECDSA_3DES_EDE_CBC_SHA256, 
        ECDHE_ECDSA_AES_128_CBC_SHA256, 
        ECDHE_ECDSA_AES_128_GCM_SHA256, 
        ECDHE_ECDSA_AES_256_CBC_SHA384, 
        ECDHE_ECDSA_AES_256_GCM_SHA384, 
        ECDHE_ECDSA_NULL_SHA256, 
        ECDHE_ECDSA_RC4_128_SHA256, 
        ECDHE_RSA_3DES_EDE_CBC_SHA256, 
        ECDHE_RSA_AES_128_CBC_SHA256, 
        ECDHE_RSA_AES_128_GCM_SHA256, 
        ECDHE_RSA_AES_256_CBC_SHA384, 
        ECDHE_RSA_AES_256_GCM_SHA384, 
        ECDHE_RSA_NULL_SHA256, 
        ECDHE_RSA_RC4_128_SHA256, 
        /// <summary>
        /// Explicitly set to 100, so each member after it counts up from there, ending at 111 with
        /// TLS_AES_128_CCM_8_SHA256.
        /// </summary>
        TLS_RSA_WITH_AES_128_CBC_SHA256 = 100, 
        TLS_RSA_WITH_AES_128_GCM_SHA256, 
        TLS_RSA_WITH_AES_256_CBC_SHA256, 
        TLS_RSA_WITH_AES_256_GCM_SHA384, 
        TLS_RSA_WITH_DES_CBC_SHA, 
        TLS_RSA_WITH_NULL_SHA256, 
        TLS_RSA_WITH_RC4_128_SHA256, 
        TLS_AES_128_GCM_SHA256, 
        TLS_AES_256_GCM_SHA384, 
        TLS_CHACHA20_POLY1305_SHA256, 
        TLS_AES_128_CCM_SHA256, 
        TLS_AES_128_CCM_8_SHA256
    }
}
