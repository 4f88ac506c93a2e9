using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace VALRITO.Libraries.Contracts.Helpers
{
    /// <summary>
    /// Lets every endpoint of the host take its service instance from the given function instead
    /// of the service type's constructor, so one prepared API object answers all requests.
    /// </summary>
    public class ServiceApiBehavior : IServiceBehavior, IInstanceProvider
    {
        private readonly Func<object> _getInstance;

        public ServiceApiBehavior(Func<object> getInstance)
        {
            _getInstance = getInstance;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.InstanceProvider = this;
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return _getInstance();
        }

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return _getInstance();
        }

        /// <summary>
        /// The instance is shared, so it is kept.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
        }
    }
}
