using System.Collections.Generic;

namespace VALRITO.Models.Generic.DynamicValues.Control
{
    /// <summary>
    /// Identity shared by every resource named in a control request.
    /// </summary>
    public abstract class BaseResource
    {
        public int ResourceId { get; set; }

        public string Name { get; set; }
    } // END public class BaseResource

    /// <summary>
    /// Action is free text; no values are checked in these models.
    /// </summary>
    public class ControlApplication
    {
        public string Name { get; set; }

        public string Action { get; set; }

        public List<ControlApplicationResource>? Resources { get; set; }
    } // END public class ControlApplication

    /// <summary>
    /// Under an application each resource names its category; under a category each names its
    /// application.
    /// </summary>
    public class ControlApplicationResource : BaseResource
    {
        public string? CategoryName { get; set; }
    } // END public class ControlApplicationResource

    public class ControlCategory
    {
        public string Name { get; set; }

        public string Action { get; set; }

        public List<ControlCategoryResource>? Resources { get; set; }
    } // END public class ControlCategory

    public class ControlCategoryResource : BaseResource
    {
        public string? ApplicationName { get; set; }
    } // END public class ControlCategoryResource

    /// <summary>
    /// A single resource carries its own Action and both parent names.
    /// </summary>
    public class ControlResource : BaseResource
    {
        public string Action { get; set; }

        public string CategoryName { get; set; }

        public string ApplicationName { get; set; }
    } // END public class ControlResource

    /// <summary>
    /// Requests at three levels: single resources, whole categories and whole applications. A null
    /// list means that level is not used.
    /// </summary>
    public class DynamicValueAction
    {
        public List<ControlResource>? Resources { get; set; }

        public List<ControlCategory>? Categories { get; set; }

        public List<ControlApplication>? Applications { get; set; }
    } // END public class DynamicValueAction
}//END namespace VALRITO.Models.Generic.DynamicValues.Control
