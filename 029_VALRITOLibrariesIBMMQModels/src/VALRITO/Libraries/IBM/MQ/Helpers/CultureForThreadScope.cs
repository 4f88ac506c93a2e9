using System;
using System.Globalization;
using System.Threading;

namespace VALRITO.Libraries.IBM.MQ.Helpers
{
    /// <summary>
    /// Store culture state within tasks and ensure it is not changed for duration of that task
    /// </summary>
    public class CultureForThreadScope: IDisposable
    {       
        /// <summary>
        /// Culture seen when the scope opened; restored on dispose.
        /// </summary>
        readonly CultureInfo oldCulture;
        /// <summary>
        /// Changes only the current thread, so create and dispose on the same thread; after an
        /// await resuming elsewhere the wrong thread would be restored. Nested scopes must be
        /// disposed in reverse order.
        /// </summary>
        public CultureForThreadScope(CultureInfo culture)
        {
            oldCulture = Thread.CurrentThread.CurrentCulture;   //current value is temporary stored               
            Thread.CurrentThread.CurrentCulture = culture;      //and then culture is set to the value in consuming code            
        }
        public void Dispose()   //when dispose method is executed after using block
        {
            Thread.CurrentThread.CurrentCulture = oldCulture;   //earlier stored values is used to restore culture
        }
    }
}
