/*
 * Single-column form of CardRowDetailsView, with the same first-column fields and the same
 * defaults: disabled, required, type text, empty min and max.
 */
namespace Gallerel.MonitoringAgent.Deposco.App.Models.ViewModels.SharedModels
{
    public class CardSingleColRowDetailsView
    {
        public string FirstColAttrId { get; set; }
        public string FirstColAttrLabel { get; set; }
        public string FirstColAttrValue { get; set; }
        public string FirstColAttrDescriprion { get; set; }
        public string FirstColIconClass { get; set; }

        public string FirstColDisabled { get; set; } = "Disabled";

        public string FirstColRequired { get; set; } = "required";


        public string FirstColType { get; set; } = "text";
        public string FirstColMin { get; set; } = "";
        public string FirstColMax { get; set; } = "";
    }
}
