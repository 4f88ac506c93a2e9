/*
 * Serializable abstract base that only holds a protected string value for subclasses.
 */
using System;

namespace VALRITO.Models.Generic.Base.Abstract
{
    [Serializable]
    public abstract class BaseProtectedString
    {
        protected string _value;
    }
}
