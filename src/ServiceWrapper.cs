using System.ServiceModel;

namespace KactusDiscovery
{
        /// <summary>
        /// Opens the channel of contract T to the application server at net.tcp://HOST:PORT/.
        /// net.tcp gives the session that the contract requires.
        /// </summary>
        public class ServiceWrapper<T>
        {
                public T Channel { get; private set; }

                public ServiceWrapper(string host, string port)
                {
                        ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                                new EndpointAddress("net.tcp://" + host + ":" + port + "/"));
                        Channel = factory.CreateChannel();
                }
        }
}
