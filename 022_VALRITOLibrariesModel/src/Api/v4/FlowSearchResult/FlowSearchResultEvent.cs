/*
 * A logged event as returned by flow search: the base Event plus its source log database, its
 * search field values and their counts, its configuration objects and its comments. The aliases
 * bind short names to the Config and Log model types. Config's System type is renamed ConfigSystem
 * so that it does not collide with the System namespace.
 */
using System.Collections.Generic;
using Contract = VALRITO.Libraries.Model.Config.Contract;
using EndPoint = VALRITO.Libraries.Model.Config.EndPoint;
using Integration = VALRITO.Libraries.Model.Config.Integration;
using LogAgent = VALRITO.Libraries.Model.Config.LogAgent;
using MessageType = VALRITO.Libraries.Model.Config.MessageType;
using Service = VALRITO.Libraries.Model.Config.Service;
using ConfigSystem = VALRITO.Libraries.Model.Config.System;
using SearchFieldValue = VALRITO.Libraries.Model.Log.SearchFieldValue;
using Event = VALRITO.Libraries.Model.Log.Event;
using Comment = VALRITO.Libraries.Model.Log.Comment;

namespace VALRITO.Libraries.Model.Api.v4.FlowSearchResult
{
	public class FlowSearchResultEvent : Event
	{
		public int LogDatabaseId { get; set; }
		public List<FlowSearchResultSearchFieldValuesCount> SearchFieldValuesCount { get; set; }
		public List<SearchFieldValue> SearchFieldValues { get; set; }
		public MessageType MessageType { get; set; }
		public EndPoint EndPoint { get; set; }
		public LogAgent LogAgent { get; set; }
		public List<Integration> Integrations { get; set; }
		public List<Service> Services { get; set; }
		public List<ConfigSystem> Systems { get; set; }
		public List<Contract> Contracts { get; set; }
		public List<Comment> Comments { get; set; }
	}
}
