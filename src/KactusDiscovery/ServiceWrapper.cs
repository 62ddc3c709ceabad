using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp, sin seguridad) hacia el servicio T
    /// publicado en net.tcp://servidor:puerto/{nombre del contrato sin la I inicial}
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="servidor">Nombre del servidor</param>
        /// <param name="puerto">Puerto</param>
        public ServiceWrapper(string servidor, string puerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", servidor, puerto, typeof(T).Name.Substring(1))));
            Channel = factory.CreateChannel();
        }
    }
}
