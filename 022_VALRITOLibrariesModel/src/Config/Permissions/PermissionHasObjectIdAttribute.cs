/*
 * Attribute with no data; only its presence on a target matters.
 */
using System;

namespace VALRITO.Libraries.Model.Config.Permissions
{
    public class PermissionHasObjectIdAttribute : Attribute
    {
        public PermissionHasObjectIdAttribute()
        {
        }
    }
}
