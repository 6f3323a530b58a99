/*
 * Declares the COM-visible contract that AppServerProxy implements for its login, generic,
 * server-date, SQL and related server calls. Set_Appserver must come first, because the other
 * calls go through the channel it creates.
 */
using System;

namespace AppServerClient
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("F9599EEA-00B4-416C-93B2-568E7D34B656")]
    public interface IAppServerProxy
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
