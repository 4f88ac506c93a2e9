using System;

namespace VALRITO.Libraries.Model.Log
{
    /// <summary>
    /// A value of a context key, read from a logged message.
    /// </summary>
    [Serializable]
    public class KeyValue
    {
    }
}
