/*
 * Attribute holding a list of child PermissionObjectTypes values. With no arguments, params gives
 * an empty array.
 */
using System;

namespace VALRITO.Libraries.Model.Config.Permissions
{
    public class PermissionChildren : Attribute
    {
        public PermissionObjectTypes[] ChildrenObjectTypes { get; set; } = new PermissionObjectTypes[0];

        public PermissionChildren(params PermissionObjectTypes[] forObjectTypes)
        {
            ChildrenObjectTypes = forObjectTypes;
        }
    }
}
