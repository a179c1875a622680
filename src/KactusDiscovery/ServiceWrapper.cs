using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the channel of contract T to the application server at the given host name and TCP
    /// port. net.tcp gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
