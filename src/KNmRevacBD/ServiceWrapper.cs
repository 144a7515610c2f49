#region Using Directives

using System.ServiceModel;

#endregion Using Directives
namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal net.tcp hacia el servidor de aplicaciones Kactus: valueA es el host y valueB el puerto.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            string address = string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), address).CreateChannel();
        }
    }
}
