/*
 * Serializable abstract base that only holds the raw string for its subclasses.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.Base.Abstract
{
    [Serializable]
    public abstract class BaseProtectedString
    {
        protected string _value;
    }
}
