using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string servicio)
        {
            // The server's binding must also use SecurityMode.None, or the channel can't open.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + "/" + servicio);
            Channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }
    }
}
