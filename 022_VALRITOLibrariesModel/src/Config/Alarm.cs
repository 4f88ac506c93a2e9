/*
 * Defines the Alarm config item and its supporting types. These identify the alarm's plugin by
 * GUID and version, group an alarm with monitor views and resources, and record when it was last
 * sent for a message view. AlarmRecurrence holds a time interval for each monitor status, along
 * with the last send time and status. Alarm starts with an empty AlarmAssembly, and AlarmGroup
 * starts with an empty Alarm and empty lists, so these members are non-null on fresh objects.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Config.Comparers;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [global::System.Data.Services.Common.DataServiceKey("AlarmId")]
    public class Alarm : ConfigDeletedItem
    {
        public Alarm()
        {
            // Assembly is Required, so it is created here; a new alarm never holds a null
            // Assembly.
            Assembly = new AlarmAssembly();
        }

        public int? AlarmId { get; set; }
        [Required]
        public AlarmAssembly Assembly { get; set; }
        [Required]
        [StringLength(256)]
        public string Name { get; set; }
        public string Description { get; set; }
        [Display(Name = "Web Site")]
        [StringLength(1024)]
        public string WebSite { get; set; }
        public string Settings { get; set; }
        /// <summary>
        /// Both attributes keep the schema out of Json.NET and data-contract serialization, so it
        /// is neither written nor read with the alarm.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public string SettingsSchema { get; set; }
        public bool UsingStylesheet { get; set; }
        public Stylesheet Stylesheet { get; set; }
        public AlarmTriggerTypes AlarmTriggerType { get; set; }

        //Used when alarms are triggered on monitoring and not logging events. Note: Current only the SmtpAlarm uses this property.
        public bool AllowRecurrence { get; set; }
        //this is stored as a json value in the database
        public AlarmRecurrence Recurrence { get; set; }

        //This is used to stored data that is specific to a resource and will override the settings in Settings property
        public string SpecificOptions { get; set; }
        public string SpecificOptionsSchema { get; set; }
        public Stylesheet SpecificStylesheet { get; set; }
        /// <summary>
        /// The id is stored beside the SpecificStylesheet object; nothing here keeps the two in
        /// step.
        /// </summary>
        public int? SpecificStylesheetId { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Alarm;
        }

        public override int? GetItemId()
        {
            return AlarmId;
        }
    }

    /// <summary>
    /// Passing true to Obsolete turns any use of this type into a compile error.
    /// </summary>
    [Obsolete("Use Alarm_Id_Comparer instead", true)]
    public class AlarmComparer : Alarm_Id_Comparer
    {

    }


    [Serializable]
    public class AlarmAssembly
    {
        [Required]
        public Guid PluginGUID { get; set; }
        public string Version { get; set; }
    }

    public class AlarmGroup
    {
        public AlarmGroup()
        {
            // All three members start non-null, so callers can add to the lists without a null
            // check.
            this.Alarm = new Alarm();
            this.MonitorViews = new global::System.Collections.Generic.List<MonitorView>();
            this.Resources = new global::System.Collections.Generic.List<Resource>();
        }
        public Alarm Alarm { get; set; }
        public global::System.Collections.Generic.List<MonitorView> MonitorViews { get; set; }
        public global::System.Collections.Generic.List<Resource> Resources { get; set; }
    }

    [Serializable]
    public class AlarmInMessageView
    {
        public int MessageViewId { get; set; }
        public int AlarmId { get; set; }
        /// <summary>
        /// Nullable, unlike AlarmRecurrence.LastSent, so an unset time can be told apart from a
        /// real one.
        /// </summary>
        public DateTime? LastSent { get; set; }
        public MonitorStatusCode LastSentStatusCode { get; set; }
    }

    [Serializable]
    public class AlarmRecurrence
    {
        /// <summary>
        /// TemporarilyDisableRecurrence starts false and LastSent starts at DateTime.MinValue.
        /// </summary>
        public AlarmRecurrence()
        {

        }
        public bool TemporarilyDisableRecurrence { get; set; }
        //These options are for when the current Resources Status Code is Ok(0)
        public TimeInterval OkTimeInterval { get; set; }
        public TimeInterval WarningTimeInterval { get; set; }
        public TimeInterval ErrorTimeInterval { get; set; }
        public TimeInterval UnavailableTimeInterval { get; set; }
        public TimeInterval ConnectionErrorTimeInterval { get; set; }

        /// <summary>
        /// Not nullable, so a recurrence that was never sent reads as DateTime.MinValue unless set.
        /// </summary>
        public DateTime LastSent { get; set; }
        public MonitorStatusCode LastSentStatusCode { get; set; }
    }
}
