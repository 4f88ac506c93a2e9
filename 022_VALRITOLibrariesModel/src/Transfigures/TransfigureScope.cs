/*
 * Scope flag bits; Auditing is Changes | Audit = 9, so HasFlag(Auditing) needs both bits.
 */
using System;

namespace VALRITO.Libraries.Model.Transfigures
{
    [Flags]
    public enum TransfigureScope
    {
        None = 0,
        Changes = 1,
        Simple = 2,
        Complete = 4,
        Audit = 8,
        Auditing = Changes | Audit
    }
}
