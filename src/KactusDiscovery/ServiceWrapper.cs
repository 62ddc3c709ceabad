using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF (net.tcp, sin seguridad) hacia el servicio T
    /// publicado en net.tcp://valueA:valueB/{nombre del contrato sin la I inicial}
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="valueA">Nombre del servidor</param>
        /// <param name="valueB">Puerto</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name.Substring(1))));
            Channel = factory.CreateChannel();
        }
    }
}
