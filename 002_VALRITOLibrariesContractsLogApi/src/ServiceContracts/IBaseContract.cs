using System.ServiceModel;
using System.ServiceModel.Web;
using VALRITO.Libraries.Models.Generic.Api.Collection_Json;

namespace VALRITO.Libraries.Contracts.ServiceContracts
{
    /// <summary>
    /// Operations every service API offers. With no UriTemplate each operation is served at
    /// {endpointAddress}/{OperationName}; GET parameters are read from the query string.
    /// </summary>
    [ServiceContract]
    public interface IBaseContract
    {
        [OperationContract]
        [WebGet]
        ApiCollection Actions(string filter);

        [OperationContract]
        [WebGet]
        ApiCollection Configuration();

        [OperationContract]
        [WebInvoke(Method = "POST")]
        ApiCollection SaveConfiguration(string configuration);

        [OperationContract]
        [WebGet]
        bool IsAlive();

        [OperationContract]
        [WebGet]
        ApiCollection Information();

        [OperationContract]
        [WebGet]
        ApiCollection DiagnosticsDownload();

        [OperationContract]
        [WebGet]
        ApiCollection DiagnosticsSearch(int page, int numberOfItems, int level, string fromDate, string toDate, string filter);
    }
}
