/*
 * Defines three WCF contracts for the same LogEvent call; they differ only in session mode and in
 * whether a LogReceipt comes back.
 */
using System.ServiceModel;
using WCFExtras.Wsdl.Documentation;
using VALRITO.Libraries.Contracts.LogApi.Data;

namespace VALRITO.Libraries.Contracts.LogApi
{
    #region Service contracts

    /// <summary>
    /// Allowed lets this contract run on bindings with or without sessions.
    /// </summary>
    [ServiceContract(
        Namespace = "http://schemas.product.example/LogApi/2012/1",
        SessionMode = SessionMode.Allowed)]
    [XmlComments]
    public interface ILogApiService
    {
        [OperationContract]
        LogReceipt LogEvent(Event e, int logAgentId);
    }

    /// <summary>
    /// Required makes WCF refuse bindings that cannot carry a session.
    /// </summary>
    [ServiceContract(
        Namespace = "http://schemas.product.example/LogApi/2012/1",
        SessionMode = SessionMode.Required)]
    [XmlComments]
    public interface ILogApiServiceSessionful
    {
        [OperationContract]
        LogReceipt LogEvent(Event e, int logAgentId);
    }

    [ServiceContract(
        Namespace = "http://schemas.product.example/LogApi/2012/1",
        SessionMode = SessionMode.NotAllowed)]
    [XmlComments]
    public interface ILogApiServiceOneWay
    {
        /// <summary>
        /// One-way calls send no reply, so the caller gets no receipt and service faults never
        /// reach it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LogEvent(Event e, int logAgentId);
    }

    #endregion

}
