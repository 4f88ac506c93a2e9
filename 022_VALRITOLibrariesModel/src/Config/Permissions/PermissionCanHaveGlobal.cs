/*
 * Attribute holding a list of PermissionObjectTypes values. With no arguments, params gives an
 * empty array.
 */
using System;

namespace VALRITO.Libraries.Model.Config.Permissions
{
    public class PermissionCanHaveGlobal : Attribute
    {
        public PermissionObjectTypes[] GlobalObjectTypes { get; set; } = new PermissionObjectTypes[0];

        public PermissionCanHaveGlobal(params PermissionObjectTypes[] forObjectTypes)
        {
            GlobalObjectTypes = forObjectTypes;
        }
    }
}
