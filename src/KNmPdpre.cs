/*
 * Exposes a remote application service to COM clients: the COM-visible KNmPdpre class implements
 * IKNmPdpre and Midas.IAppServer and forwards each call to one WCF channel of type IKNmPdpreWCF
 * held in a field. Set_Appserver must run first to build that channel from two endpoint values,
 * and ProgramLogin records its input so that InicializaServer can later rebuild the channel and
 * log in again with it. Most failures reach the caller as COMException. On a
 * CommunicationException, AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams, AS_RowRequest and EjecutarSQL reconnect and retry once, while the other methods
 * only report. Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;
using KNmPdpreBD.ServiceReference;

namespace KNmPdpreBD
{
    /// <summary>
    /// COM-facing contract: every structured argument is typed object so it can travel as a
    /// variant, and the implementation casts it to object[] before calling the service.
    /// </summary>
    [Guid("7C7F1BB0-CC0E-4BC0-9D87-F2B8EE04F078")]
    [ComVisible(true)]
    public interface IKNmPdpre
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
        int DiviPol(object pDataIn, out object pDataOut, out string pStError);
    }
    /// <summary>
    /// AutoDual gives COM clients a dual class interface over all public members, so the
    /// Midas.IAppServer methods and Dispose are reachable alongside the IKNmPdpre ones.
    /// </summary>
    [Guid("6335E0D2-580E-4316-8313-108B8C178FCE")]
    [ProgId("KNmPdpreBD.KNmPdpre")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmPdpre : IKNmPdpre, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended after an exception's type name when a timeout or some communication errors
        /// are reported to the COM caller.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current service channel; null until Set_Appserver runs, so any call before that fails
        /// with a NullReferenceException wrapped as COMException.
        /// </summary>
        private IKNmPdpreWCF com;
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; nothing reads it afterwards.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Receives the error text of the replayed login, used as the COMException message when
        /// that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint values saved by Set_Appserver for InicializaServer.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Reconnect-and-relogin step used by the retrying catch blocks: it builds a fresh channel
        /// from the saved endpoint values, then replays the saved login input, so ProgramLogin must
        /// have run once before a retry can restore the session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a return of 1 counts as failure. ProgramLogin itself returns 0 on communication
            // or timeout errors, so in that case no exception is raised here and the caller goes
            // on to retry on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        public void Set_Appserver(string valueA, string valueB)
        {
            //Establece conexión con el servidor de aplicaciones
            g_valueA = valueA;
            g_valueB = valueB;
            // The endpoint values are kept above so InicializaServer can build an equivalent
            // channel after a connection failure. The channel it replaces is aborted.
            if (com != null)
            {
                (com as IClientChannel).Abort();
            }
            com = new ServiceWrapper<IKNmPdpreWCF>(valueA, valueB).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Forwards a delta to the service and passes ErrorCount and OwnerData back through the out
        /// and ref parameters.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName,
                                       object Delta,
                                       int MaxErrors,
                                       out int ErrorCount,
                                       ref object OwnerData)
        {
            object lbo;
            try
            {
                lbo = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one.
                if (lbo == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lbo;
                }
            }
            catch (FaultException fe)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one; faults reported by the service end here and never trigger
                // a reconnect.
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and one retry; an exception from InicializaServer or from the
                // retried call is thrown inside a catch block, so it leaves the method as is
                // instead of being converted by the clauses below.
                InicializaServer();
                lbo = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lbo == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return lbo;
                }
            }
            catch (TimeoutException t)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // The type's full name and the message are joined with no separator, so the caller
                // sees them run together.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes COM inputs before calling the service: a null CommandText becomes "", a
        /// DBNull Params becomes "", and any non-array Params is wrapped, so Params = 5 is sent as
        /// a one-element array {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] lboPar;
            if (Params is object[])
            {
                lboPar = (object[])Params;
            }
            else
            {
                lboPar = new object[1];
                lboPar[0] = Params;
            }
            object lbo;
            try
            {
                // The contract takes Params by ref as object[], hence the local lboPar; whatever
                // the service writes back into it is dropped.
                lbo = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lboPar, ref OwnerData);
                // The caller's Params is reset to "" after a successful call rather than receiving
                // the returned array.
                Params = "";
                return lbo;
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                lbo = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lboPar, ref OwnerData);
                Params = "";
                return lbo;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, a timeout here also reconnects and retries, repeating
                // the read once on a fresh channel.
                InicializaServer();
                lbo = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lboPar, ref OwnerData);
                Params = "";
                return lbo;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A DBNull Data is sent as {""}; anything else is cast to object[] before the try block,
        /// so a non-array value raises InvalidCastException directly to the caller without
        /// conversion.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Datos;

            if (!(Data is DBNull))
            {
                Datos = (object[])Data;
            }
            else
            {
                Datos = new object[1];
                Datos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Datos);

            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the request once; a second failure propagates
                // unconverted.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Datos);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }


        }

        /// <summary>
        /// Returns the service's provider names, with the same reconnect-once rule on communication
        /// errors.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Forwards the request and returns OwnerData as updated by the service; a communication
        /// error triggers one reconnect and retry.
        /// </summary>
        public object AS_GetParams(string ProviderName,
                                    ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Same forwarding and reconnect-once pattern as AS_GetParams, with Row and RequestType
        /// passed through untouched.
        /// </summary>
        public object AS_RowRequest(string ProviderName,
                                     object Row,
                                     int RequestType,
                                     ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// No reconnect here: a communication error is reported with its own message, and Params
        /// and OwnerData carry back whatever the service set.
        /// </summary>
        public void AS_Execute(string ProviderName,
                                string CommandText,
                                ref object Params,
                                ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Logs in through the current channel. The input is saved before the call so
        /// InicializaServer can replay it, even when the call itself fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] lboPar;
                // The cast to object[] sits inside the try, so a non-array input ends in the last
                // clause as a COMException carrying only the message.
                int retorno = com.ProgramLogin((object[])p_data_in, out lboPar, out p_txtError);
                p_data_out = lboPar;
                //Se le envía el resultado
                return retorno;

            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                // Communication and timeout errors are not thrown; the caller gets 0, a boxed 0 as
                // output and the error text, which InicializaServer treats as a successful login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 0;

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }
        /// <summary>
        /// A DBNull input is sent as {""}; other values are cast to object[] outside the try, so a
        /// wrong type escapes as InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Datos;
            if (pDataIN is DBNull)
            {
                Datos = new object[1];
                Datos[0] = "";
            }
            else
            {
                Datos = (object[])pDataIN;
            }
            try
            {
                object[] lboPar;
                int j = com.Generic(Datos, out lboPar);
                pDataOUT = lboPar;
                return (j);
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect: a communication error is reported with the type name followed by
                // the timeout text, not the exception's own message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. Errors are reported as type name, two spaces, and
        /// text, with no retry.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the program code to the service; any failure is converted to COMException with
        /// no reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Casts the program array inside the try, so a wrong type becomes a COMException, and
        /// hands back the service's output array through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(
                        object pArrPrograma,
                        string pStParams,
          string pStTipUsua,
          string pStCodUsua,
                        out object pDataOUT)
        {
            try
            {
                object[] lboPar;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lboPar);
                pDataOUT = lboPar;
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result for the given array; errors are converted without
        /// retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the array to the service with no result; errors are converted without retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Runs through the service; on a communication error it reconnects and resends the same
        /// input once, and a second failure propagates unconverted.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] lboPar;
            int j;

            try
            {
                j = com.EjecutarSQL((object[])pDataIN, out lboPar, out pStError);
                pDataOUT = lboPar;
                return (j);
            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                j = com.EjecutarSQL((object[])pDataIN, out lboPar, out pStError);
                pDataOUT = lboPar;
                return (j);
            }
            catch (TimeoutException t)
            {
                // The server may have run the statement already, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Passes back the service's output array and error text; unlike EjecutarSQL it never
        /// reconnects, so any transport failure ends in a COMException.
        /// </summary>
        public int DiviPol(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] lboPar;
                int retorno = com.DiviPol((object[])pDataIn, out lboPar, out pStError);
                pDataOut = lboPar;
                //Se le envía el resultado
                return retorno;

            }
            catch (FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// A channel in the Faulted state cannot be closed gracefully, since Close would throw, so
        /// it is aborted; otherwise Close ends the session normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if ((com as IClientChannel).State == CommunicationState.Faulted)
                {
                    (com as IClientChannel).Abort();
                }
                else
                {
                    (com as IClientChannel).Close();
                }
            }
        }
    }
}
