#region Using Directives

using System.ServiceModel;

#endregion Using Directives
namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal net.tcp hacia el servidor de aplicaciones Kactus en servidor:puerto.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            string address = string.Format("net.tcp://{0}:{1}/{2}", servidor, puerto, typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), address).CreateChannel();
        }
    }
}
