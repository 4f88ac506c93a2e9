/*
 * Reads two retention settings from the system parameter store and returns them as integers
 * through out parameters, throwing ArgumentException when either is absent or not an integer; no
 * default is substituted.
 */
using System;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Core;
using VALRITO.Libraries.Model;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.DAL;
using System.Xml.XPath;
using VALRITO.Libraries.Service;
using VALRITO.Libraries.Utils;

using Gallerel.Service.LoggingService;

namespace Gallerel.Service.LoggingService.Helpers
{
    class CleanHelper
    {
        internal static void GetSystemParameters(SystemParameterManager systemParameterManager, out Int32 missingEventsDays, out Int32 daysToKeepLogAudits)
        {
            SystemParameter missingEventsDaysParameter = systemParameterManager.GetByKey(SystemParameterKeys.MissingEventsDays);
            SystemParameter daysToKeepLogAuditsParameter = systemParameterManager.GetByKey(SystemParameterKeys.DaysToKeepLogAudits);
            // The null check short-circuits before Value is read; Int32.TryParse accepts "30" but
            // rejects "30.5" or an empty value, so either case throws.
            if (missingEventsDaysParameter == null || !Int32.TryParse(missingEventsDaysParameter.Value, out missingEventsDays))
            {
                throw new ArgumentException("Gallerel Logging Service: MissingEventsDays is not of a valid integer data type");
            }
            // Validated only after MissingEventsDays passes, so when both are bad the error names
            // MissingEventsDays alone.
            if (daysToKeepLogAuditsParameter == null || !Int32.TryParse(daysToKeepLogAuditsParameter.Value, out daysToKeepLogAudits))
            {
                throw new ArgumentException("Gallerel Logging Service: DaysToKeepLogAudits is not of a valid integer data type");
            }
        }
    }
}
