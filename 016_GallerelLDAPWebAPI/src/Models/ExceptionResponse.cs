/*
 * Carries a single Message string as a response body shape.
 */
using Gallerel.LDAP.Libraries.Models;

namespace Gallerel.LDAP.WebAPI.Models
{
    public class ExceptionResponse
    {
        public string Message { get; set; }        
    }
}
