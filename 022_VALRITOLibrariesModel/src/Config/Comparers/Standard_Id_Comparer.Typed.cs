using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Comparers
{
    /// <summary>
    /// Standard_Id_Comparer that also compares <typeparamref name="T"/> items, so Except and
    /// Contains on a list of T keep T as the element type.
    /// </summary>
    public class Standard_Id_Comparer<T> : Standard_Id_Comparer, IEqualityComparer<T> where T : IConfigItem
    {
        bool IEqualityComparer<T>.Equals(T x, T y)
        {
            return Equals(x, y);
        }

        int IEqualityComparer<T>.GetHashCode(T obj)
        {
            return GetHashCode(obj);
        }
    }
}
