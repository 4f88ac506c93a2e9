/*
 * Describes the shape of a monitoring agent's source report. Resources are a flat list that refers
 * to the categories and applications by integer id rather than nesting under them, so a reader
 * joins Resource.CategoryId and Resource.ApplicationId against the Categories and Applications
 * lists. Extensions is a flags value, so one agent can announce several capabilities at once.
 */
using System;
using System.Collections.Generic;
using VALRITO.Libraries.Model.Config;

namespace VALRITO.Libraries.Contracts.DataContracts
{
    /// <summary>
    /// What a monitoring agent reports at {url}/source: its categories, applications and the
    /// resources with their status, each resource pointing at a category and an application by id.
    /// </summary>
    public class Source
    {
        public string Version { get; set; }
        public string Server { get; set; }
        public string Environment { get; set; }
        public string AgentType { get; set; }
        public SourceExtensions Extensions { get; set; }
        public List<Category> Categories { get; set; }
        public List<Application> Applications { get; set; }
        public List<Resource> Resources { get; set; }
    }

    public class Category
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Application
    {
        public int ApplicationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Resource
    {
        /// <summary>
        /// Refers to an entry of Source.Categories by its CategoryId; ApplicationId refers to
        /// Source.Applications in the same way.
        /// </summary>
        public int CategoryId { get; set; }
        public int ApplicationId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LogText { get; set; }
        public MonitorStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// The values are powers of two so they can combine: 3 means both metrics and dynamic values,
    /// and None (0) means neither.
    /// </summary>
    [Flags]
    public enum SourceExtensions
    {
        None = 0,
        IsSupportingMetrics = 1,
        IsSupportingDynamicValues = 2
    }
}
