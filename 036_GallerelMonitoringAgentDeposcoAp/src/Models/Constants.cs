/*
 * Shared constants: a paging size, a cache lifetime in seconds, and description and label texts
 * for the warning and error time-span settings.
 */
namespace Gallerel.MonitoringAgent.Deposco.App.Models
{
    public static class Constants
    {
        public const int NumberOfItemsPerPage = 25;

        /// <summary>
        /// Seconds; SourceController adds it to the current time as the absolute expiry of its
        /// cached Source.
        /// </summary>
        public const double DefaultCacheTime = 10;

        /// <summary>
        /// The format shown is days.hours:minutes:seconds, so 7.12:30:59 is 7 days, 12 hours, 30
        /// minutes and 59 seconds.
        /// </summary>
        public const string WarningTimeSpanDescription = "The longest allowed time span for a new Sales order to stay unhandled after its has been created before a warning arises. (days.hours: minutes: seconds e.g. 7.12: 30: 59)";
        public const string ErrorTimeSpanDescription = "The longest allowed time span for a new Sales order to stay unhandled after its has been created before an error arises. (days.hours: minutes: seconds e.g. 7.12: 30: 59)";

        public const string WarningTimeSpanDescription_Specific = "The longest allowed time span for a specific new Sales order to stay unhandled after its has been created before a warning arises. (days.hours: minutes: seconds e.g. 7.12: 30: 59)";
        public const string ErrorTimeSpanDescription_Specific = "The longest allowed time span for a specific new Sales order to stay unhandled after its has been created before an error arises. (days.hours: minutes: seconds e.g. 7.12: 30: 59)";

        /// <summary>
        /// Both start with a space, so appending one to another string needs no separator.
        /// </summary>
        public const string WARNINGTIMESPAN = " Warning time span";
        public const string ERRORTIMESPAN = " Error time span";

        public const string FontAwesome_CaretDown = "fa-caret-down";        
    }
}
