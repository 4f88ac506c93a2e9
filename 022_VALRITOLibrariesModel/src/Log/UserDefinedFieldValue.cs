using System;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// A value of a user defined field, extracted from a logged message.
    /// </summary>
    [Serializable]
    public class UserDefinedFieldValue
    {
    }
}
