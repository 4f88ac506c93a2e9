/*
 * Base for page models. It inherits a warning and error threshold pair and adds a modal title and
 * a pagination model. Both constructors create Pagination, so derived views never start with it
 * null; the parameterless one uses an empty title.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.Deposco.App.Models.Settings;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.ViewModels
{
    public class BaseViewModels : TimeSpanThreshold
    {
        public BaseViewModels()
        {
            ModalPageTitle = "";
            Pagination = new PaginationViewModel();
        }

        public BaseViewModels(string modalTitle)
        {
            ModalPageTitle = modalTitle;
            Pagination = new PaginationViewModel();
        }


        public string ModalPageTitle { get; set; }
        public PaginationViewModel Pagination { get; set; }


    }
}
