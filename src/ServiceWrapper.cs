using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF channel to the application server at net.tcp://host:port/KNmCescpWCF.
    /// Each instance makes a new channel, and so a new session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmCescpWCF");
            Channel = new ChannelFactory<T>(new NetTcpBinding(), address).CreateChannel();
        }
    }
}
