// dotnet run --project example -- <server address> <service name> <user> <password>
// does what a COM caller does: connects, logs in, asks for the server's date, the providers and
// the first provider's records.
using System;
using System.Runtime.InteropServices;
using AppServerClient;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Expects four arguments in order: server address, service name, user and password. With
        /// fewer, IndexOutOfRangeException is raised, and the catch below does not take it.
        /// </summary>
        public static void Main(string[] args)
        {
            // The using block disposes the proxy on the way out, whether the calls finish or
            // throw.
            using (AppServerProxy proxy = new AppServerProxy())
            {
                try
                {
                    proxy.Set_Appserver(args[0], args[1]);
                    object dataOut;
                    string error;
                    int result = proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                    Console.WriteLine("ProgramLogin: " + result + " " + Format(dataOut) + " " + error);
                    Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
                    string providers = (string)proxy.AS_GetProviderNames();
                    Console.WriteLine("AS_GetProviderNames: " + providers);
                    int recsOut;
                    object parameters = DBNull.Value;
                    object ownerData = null;
                    // Asks for the first provider in the comma-separated list, so
                    // "Clientes,Pedidos" gives "Clientes". Parameters start as DBNull and owner
                    // data as null, and both go by ref.
                    object records = proxy.AS_GetRecords(providers.Split(',')[0], -1, out recsOut, 0, null, ref parameters, ref ownerData);
                    Console.WriteLine("AS_GetRecords: " + Format(records));
                }
                catch (COMException ex)
                {
                    Console.WriteLine("COMException: " + ex.Message);
                }
            }
        }

        private static string Format(object value)
        {
            object[] items = value as object[];
            // Formats nested arrays recursively. For example, { 1, { "a", null } } prints as [1,
            // [a, ]], since Convert.ToString turns null into an empty string.
            return items == null ? Convert.ToString(value) : "[" + string.Join(", ", Array.ConvertAll(items, Format)) + "]";
        }
    }
}
