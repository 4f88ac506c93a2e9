/*
 * Exception type with the three usual constructors, each passing its arguments straight to
 * Exception.
 */
using System;

namespace VALRITO.Libraries.Model.Config.Permissions
{
    public class PermissionMissingObjectIdException : Exception
    {
        public PermissionMissingObjectIdException()
        {
        }

        public PermissionMissingObjectIdException(string message) : base(message)
        {
        }

        public PermissionMissingObjectIdException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
