/*
 * Extends a message view into a monitor view that starts active and links alarms, agents,
 * applications, categories, resources and excluded resources, with its current status and when
 * that last changed. MonitorViewComparer treats two views as equal when their message view ids
 * match.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Interfaces;
using VALRITO.Libraries.Model.Config.Types;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    public class MonitorView : MessageView
    {
		public MonitorView()
			: base()
		{
			this.IsActive = true;
		}

        /// <summary>
        /// Stores nothing itself; the getter and setter pass through to the inherited
        /// MessageViewId, which MonitorViewComparer compares.
        /// </summary>
        public int? MonitorViewId
        {
            get { return base.MessageViewId; }
            set { this.MessageViewId = value; }
        }

        public List<Alarm> Alarms { get; set; }

        public List<MonitorAgent> MonitorAgents { get; set; }
        public List<Application> Applications { get; set; }
        public List<Category> Categories { get; set; }
        public List<Resource> Resources { get; set; }
		public List<ResourceExcluded> ExcludedResources { get; set; }

        public MonitorStatusCode? StatusCode { get; set; }
        public DateTime? LastStatusCodeChange { get; set; }

        public override int? GetItemId()
        {
            return this.MonitorViewId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MonitorView;
        }
    }



    public class MonitorViewComparer : IEqualityComparer<MonitorView>
    {
        public bool Equals(MonitorView x, MonitorView y)
        {
            if (object.ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.MessageViewId == y.MessageViewId;
        }

        public int GetHashCode(MonitorView obj)
        {
            // A null id hashes to 0, so unsaved views share a bucket and, by Equals above, compare
            // equal to one another.
            return obj.MessageViewId.GetHashCode();
        }
    }
}
