/*
 * Carries an error message back to clients. The parameterless constructor lets XmlSerializer
 * create the object.
 */
namespace Gallerel.LDAP.WebAPI.Models
{
    public class ExceptionResponse
    {
        public ExceptionResponse() { }
        public ExceptionResponse(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
