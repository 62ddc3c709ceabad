// Stand-in del servidor de aplicaciones Kactus: publica KNmRcondWCF en
// net.tcp://localhost:{puerto}/KNmRcondWCF (puerto 8523 si no se indica) hasta que lo maten.
using System;
using System.ServiceModel;
using System.Threading;
using KNmRcondBD.ServiceReference;

namespace KNmRcondWCF
{
    class Program
    {
        static void Main(string[] args)
        {
            string puerto = args.Length > 0 ? args[0] : "8523";
            var host = new ServiceHost(typeof(KNmRcondWCF));
            host.AddServiceEndpoint(typeof(IKNmRcondWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KNmRcondWCF");
            host.Open();
            Console.WriteLine("KNmRcondWCF escuchando en el puerto " + puerto);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
