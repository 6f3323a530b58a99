using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the net.tcp channel to one service of the application server. The contract needs a
    /// session, which net.tcp carries; the server runs without transport security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// serverAddress is the server's base address, such as net.tcp://127.0.0.1:8733/, and
        /// serviceName the service's name on it, such as KNmCgrexWCF.
        /// </summary>
        public ServiceWrapper(string serverAddress, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(new Uri(new Uri(serverAddress), serviceName)));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
