/*
 * Threshold edit form model; AddOrUpdateSpecificSalesOrders copies its WarningTimeSpan and
 * ErrorTimeSpan into a partner override.
 */
namespace Gallerel.MonitoringAgent.Deposco.App.Models.ViewModels
{
    public class EditViewModel : BaseViewModels
    {
        public EditViewModel()
        {
        }

        public EditViewModel(string modalTitle): base(modalTitle)
        {
        }

        public bool IsNew { get; set; }
    }
}
