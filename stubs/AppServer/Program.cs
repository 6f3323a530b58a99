// Stand-in for the application server: dotnet run --project stubs/AppServer -- <port> <provider>...
// serves IAppServerService on 127.0.0.1 and logs each call, until Ctrl+C.
using System;
using System.Linq;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
            string[] providers = args.Length > 1 ? args.Skip(1).ToArray() : new[] { "Clientes", "Pedidos" };
            AppServerHost host = new AppServerHost(port, providers, Console.Out);
            Console.WriteLine("Servidor: net.tcp://127.0.0.1:" + host.Port + "/ KNmCgrexWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
