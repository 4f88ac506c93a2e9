/*
 * Attribute holding a list of PermissionObjectTypes values. With no arguments, params gives an
 * empty array.
 */
using System;

namespace VALRITO.Libraries.Model.Config.Permissions
{
    public class PermissionGlobalAttribute : Attribute
    {
        public PermissionObjectTypes[] ForObjectTypes { get; set; } = new PermissionObjectTypes[0];

        public PermissionGlobalAttribute(params PermissionObjectTypes[] forObjectTypes)
        {
            ForObjectTypes = forObjectTypes;
        }
    }
}
