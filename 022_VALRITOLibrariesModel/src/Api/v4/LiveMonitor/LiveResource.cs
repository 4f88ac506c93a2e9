/*
 * A monitored resource extended with dynamic values, their counts, actions and metrics; the second
 * constructor builds one from an existing Resource.
 */
using System.Collections.Generic;
using Resource = VALRITO.Libraries.Model.Config.Resource;

namespace VALRITO.Libraries.Model.Api.v4.LiveMonitor
{
	public class LiveResource : Resource
	{
		public LiveResource()
		{
		}

		/// <summary>
		/// Resource's parameterless constructor runs first, then each listed base property is taken
		/// from the source. A null argument throws NullReferenceException on the first read. The
		/// four added lists are not set here, so they stay null under both constructors until
		/// assigned.
		/// </summary>
		public LiveResource(Resource resource)
		{
			ResourceId = resource.ResourceId;
			Name = resource.Name;
			ArtifactRenaming = resource.ArtifactRenaming;
			Description = resource.Description;
			ErrorCode = resource.ErrorCode;
			StatusCode = resource.StatusCode;
			PreviousStatusCode = resource.PreviousStatusCode;
			LogText = resource.LogText;
			WebSite = resource.WebSite;
			IsDeleted = resource.IsDeleted;
			ExpectedOkStatusCode = resource.ExpectedOkStatusCode;
			ExpectedWarningStatusCode = resource.ExpectedWarningStatusCode;
			ExpectedErrorStatusCode = resource.ExpectedErrorStatusCode;
			ExpectedUnavailableStatusCode = resource.ExpectedUnavailableStatusCode;
			CreatedBy = resource.CreatedBy;
			Created = resource.Created;
			ChangedBy = resource.ChangedBy;
			Changed = resource.Changed;
			AutoHealings = resource.AutoHealings;
			ArticleCount = resource.ArticleCount;
			Articles = resource.Articles;
			MonitorAgent = resource.MonitorAgent;
			Category = resource.Category;
			Application = resource.Application;
			CustomMetaDatas = resource.CustomMetaDatas;
		}

		public List<LiveDynamicValuesCount> DynamicValuesCount { get; set; }

		public List<LiveDynamicValue> DynamicValues { get; set; }

		/// <summary>
		/// Actions and Metrics are typed as object lists, so any element type fits and readers must
		/// cast.
		/// </summary>
		public List<object> Actions { get; set; }

		public List<object> Metrics { get; set; }
	}
}
