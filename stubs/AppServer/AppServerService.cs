// Stand-in for the application server: the service, one instance per connection (the contract's
// session). Each reply is made from the request's own values.
using System;
using System.Linq;
using System.ServiceModel;

namespace AppServer
{
    using AppServerClient.ServiceReference;

    public class AppServerService : IAppServerService
    {
        private readonly string[] providers;

        public AppServerService(string[] providers)
        {
            this.providers = providers;
        }

        private void Provider(string ProviderName)
        {
            if (!providers.Contains(ProviderName))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider(ProviderName);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider(ProviderName);
            RecsOut = Count;
            return new object[] { ProviderName, CommandText }.Concat(Params).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider(ProviderName);
            return Data;
        }

        /// <summary>
        /// A string, since this operation declares no known type for object[].
        /// </summary>
        public object AS_GetProviderNames()
        {
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider(ProviderName);
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider(ProviderName);
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
