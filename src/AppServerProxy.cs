/*
 * Exposes a WCF session channel to COM clients. Set_Appserver builds the IAppServerService channel
 * held in com, and the remaining public calls forward their arguments to the same-named operation
 * on it, turning COM variants such as DBNull into the object arrays the contract expects.
 * ProgramLogin should come next, because it records the login input that InicializaServer replays
 * after rebuilding the channel from the stored address and service name. Most calls report fault,
 * communication, timeout and other exceptions as COMException. Several reconnect and resend once
 * on a CommunicationException, and AS_GetRecords also does so on a timeout.
 */
using System;
using System.ServiceModel;

namespace AppServerClient
{
    using AppServerClient.ServiceReference;
    using KactusDiscovery;

    /// <summary>
    /// The ProgId and Guid fix the COM registration identity. AutoDual generates a class interface,
    /// so COM clients can call the public methods either early-bound or through IDispatch.
    /// </summary>
    [System.Runtime.InteropServices.ProgIdAttribute("KNmCgrexBD.KNmCgrex")]
    [System.Runtime.InteropServices.GuidAttribute("652F7AD1-45ED-4670-80E3-3F332298AE97")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy that Set_Appserver builds and replaces on every reconnect. Calls made
        /// before Set_Appserver hit a null reference inside their try, which the general catch
        /// turns into a COMException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// g_data_in is the last input passed to ProgramLogin, kept so InicializaServer can replay
        /// the same login. g_data_out receives the replayed login's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_Txterror receives the replayed login's error text for the thrown COMException. The
        /// address and service name are kept from Set_Appserver so a reconnect targets the same
        /// endpoint.
        /// </summary>
        private string g_Txterror, g_serverAddress, g_serviceName;
        /// <summary>
        /// Fixed text appended to the exception type name in place of the exception's own message,
        /// used for timeouts and, in some methods, for communication failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel, so Set_Appserver must run before any call.
        /// </summary>
        public AppServerProxy()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint, then replays the stored login input. Only
        /// a return of 1 throws, carrying the server's error text. ProgramLogin returns 0 when the
        /// replay itself hits a communication or timeout error, so that case does not throw here
        /// and the caller's resend goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_serverAddress = valueA;
            g_serviceName = valueB;
            // Abort tears the old channel down at once without the close handshake, which a
            // faulted channel could not complete.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Both values go to ServiceWrapper unchanged, and its Channel becomes the proxy that
            // every later call uses.
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends the delta once. A communication failure reconnects and sends it again, while a
        /// timeout reconnects and then reports an error.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so a COM caller receives a Null
                // variant rather than Empty.
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // The resend runs outside the try, so a second failure reaches the caller as its
                // own exception type, not as a COMException.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException tex)
            {
                // The update may have run on the server, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Example: a NullReferenceException from an unset channel yields
                // "System.NullReferenceException" followed directly by its message, with no
                // separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes a string, so a missing command text is sent as empty.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull parameter becomes an empty string and is wrapped below, so the server
            // receives a one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] parameters;
            // An array is sent as is and any other single value is wrapped, so Params = 5 is sent
            // as { 5 }.
            if (Params is object[])
                parameters = (object[])Params;
            else
            {
                parameters = new object[1];
                parameters[0] = Params;
            }
            try
            {
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                // Params is reset to an empty string on return, so whatever the server wrote back
                // into the parameter array is not handed to the caller. OwnerData is still passed
                // through by reference.
                Params = "";
                return retObj;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return retObj;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here reconnects and resends
                // the request once.
                InicializaServer();
                object retObj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parameters, ref OwnerData);
                Params = "";
                return retObj;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parameters;
            // Any non-DBNull value is cast straight to object[]. The cast sits outside the try, so
            // a non-array value throws InvalidCastException directly instead of a COMException.
            if (!(Data is DBNull))
                parameters = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                parameters = new object[1];
                parameters[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and resends once. AS_GetProviderNames, AS_GetParams and AS_RowRequest
                // follow the same pattern.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parameters);
            }
            catch (TimeoutException tex)
            {
                // A timeout is reported without reconnecting, so the next call still uses the
                // current channel.
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference through the channel, so the value the server
                // sets comes back to the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends once with no reconnect. Every failure, communication errors included, is rethrown
        /// as a COMException, and a communication failure keeps only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's result code, and through the out parameters its output array and
        /// error text. InicializaServer treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failed login's input is what a
                // later reconnect replays.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try, and the general
                // catch turns it into a COMException carrying only the message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int ret = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                // Communication and timeout failures are not thrown. The caller gets 0, a boxed 0
                // as output and the exception's message as error text, so a check for 1 does not
                // see a failure.
                p_data_out = 0;
                p_txtError = comex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards a request array and returns the server's code and output array, with no
        /// reconnect on any failure.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lcIn;
            // DBNull becomes { "" }. Any other value is cast outside the try, so a non-array
            // throws InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                lcIn = new object[1];
                lcIn[0] = "";
            }
            else
                lcIn = (object[])pDataIN;
            try
            {
                object[] lcOut;
                int ret = com.Generic(lcIn, out lcOut);
                pDataOUT = lcOut;
                return ret;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                // Example: an EndpointNotFoundException is reported as
                // "System.ServiceModel.EndpointNotFoundException" followed directly by Message.
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and the next four share one shape: a single attempt, with each failure other
        /// than a fault reported as type name, two spaces, then text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try here, so a non-array argument is reported as a
                // COMException starting with System.InvalidCastException.
                object[] paramPrograma = (object[])pArrPrograma;
                object[] lcOut;
                com.BuscarPathProgramaArreglo(paramPrograma, pStParams, pStTipUsua, pStCodUsua, out lcOut);
                pDataOUT = lcOut;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Unlike Generic, DBNull is not converted here, so a DBNull input fails this cast
                // and is reported as a COMException.
                object[] lcIn = (object[])pDataIN;
                return com.GenerarRMT(lcIn);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lcIn = (object[])pDataIN;
                com.AsignaEmpresa(lcIn);
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException comex)
            {
                throw new System.Runtime.InteropServices.COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A non-array input fails here and goes to the general catch, not to the reconnect
                // path.
                object[] lcIn = (object[])pDataIN;
                object[] lcOut;
                int ret = com.EjecutarSQL(lcIn, out lcOut, out pStError);
                pDataOUT = lcOut;
                return ret;
            }
            catch (FaultException fex)
            {
                throw new System.Runtime.InteropServices.COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the try block's locals are out of scope. A cast
                // failure would already have been caught by the general catch above.
                object[] lcIn = (object[])pDataIN;
                object[] lcOut;
                int ret = com.EjecutarSQL(lcIn, out lcOut, out pStError);
                pDataOUT = lcOut;
                return ret;
            }
            catch (TimeoutException tex)
            {
                // The statement may have run on the server, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Other failures use the two-space separator, unlike the timeout catch in this
                // method.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            // WCF channel proxies implement IClientChannel. A faulted channel is aborted because
            // Close on a faulted channel throws CommunicationObjectFaultedException, and so is one
            // whose Close fails.
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                {
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }

    }
}
