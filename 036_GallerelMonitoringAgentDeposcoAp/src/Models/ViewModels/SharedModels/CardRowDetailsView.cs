/*
 * Describes one two-column row of a card form. Each column has its own id, label, value,
 * description, icon class, title and input attribute strings.
 */
namespace Gallerel.MonitoringAgent.Deposco.App.Models.ViewModels.SharedModels
{
    public class CardRowDetailsView
    {

        public string FirstColAttrId { get; set; }
        public string FirstColAttrLabel { get; set; }
        public string FirstColAttrValue { get; set; }
        public string FirstColAttrDescriprion { get; set; }
        public string FirstColIconClass { get; set; }

        /// <summary>
        /// With these defaults, each field starts disabled, required and of type text, with empty
        /// min and max, until a caller overrides them.
        /// </summary>
        public string FirstColDisabled { get; set; } = "Disabled";

        public string FirstColType { get; set; } = "text";
        public string FirstColMin { get; set; } = "";
        public string FirstColMax { get; set; } = "";
        public string FirstColRequired { get; set; } = "required";

        public string FirstColTitle { get; set; }

        public string SecondColAttrId { get; set; }
        public string SecondColAttrLabel { get; set; }
        public string SecondColAttrValue { get; set; }
        public string SecondColAttrDescriprion { get; set; }
        public string SecondColIconClass { get; set; }

        public string SecondColDisabled { get; set; } = "Disabled";

        /// <summary>
        /// The second column's defaults match the first column's, so a row is uniform unless one
        /// column is overridden.
        /// </summary>
        public string SecondColType { get; set; } = "text";
        public string SecondColMin { get; set; } = "";
        public string SecondColMax { get; set; } = "";
        public string SecondColRequired { get; set; } = "required";

        public string SecondColTitle { get; set; }
    }
}
