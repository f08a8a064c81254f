using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF channel to the application server at net.tcp://valueA:valueB/KNmCescpWCF, where
    /// valueA is the host name and valueB the port. Each instance makes a new channel, and so a new
    /// session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmCescpWCF");
            Channel = new ChannelFactory<T>(new NetTcpBinding(), address).CreateChannel();
        }
    }
}
