/*
 * Lists the configuration kinds a parcel can hold, numbered in blocks with gaps: 1–10, 20–22,
 * 30–33, 50–54, 70 and 80–82. No member is 0, so default(ParcelType) matches no named kind.
 */
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Parcels.Types
{
    public enum ParcelType
    {
        // Config - Repository
        Integrations = 1,
        Services = 2,
        MessageTypes = 3,
        EndPoints = 4,
        Systems = 5,
        CustomFields = 6,
        Contracts = 7,
        CustomMetaDatas = 8,
        Articles = 9,
        ArticleTags = 10,

        // Config - Security
        Users = 20,
        Roles = 21,
        ActiveDirectoryGroups = 22,

        // Config - LOG
        LogViews = 30,
        SearchFields = 31,
        LogStatusCodes = 32,
        LogAgents = 33,

        // Config - MONITOR
        MonitorViews = 50,
        MonitorAgents = 51,
        Resources = 52,
        Categories = 53,
        Applications = 54,

        // Config - DASHBOARD
        Stylesheets = 70,
        /// <summary>
        /// DisplayFieldConfigurations opens a second block at 80 under the same DASHBOARD heading
        /// as Stylesheets at 70.
        /// </summary>
        DisplayFieldConfigurations = 80,
        TimeIntervals = 81,
        TimeIntervalConfigurations = 82
    }
}
