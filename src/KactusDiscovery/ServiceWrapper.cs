using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the channel of contract T to the application server: valueA is its host name and
    /// valueB its TCP port. net.tcp gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
