/*
 * Exposes a remote application server to COM clients by forwarding each remote operation to a WCF
 * channel with matching operations and turning failures into COMException. Set_Appserver must run
 * first to build the channel and record server and port. ProgramLogin then records its login
 * input, and InicializaServer reuses both to rebuild the channel and log in again. Most data
 * operations resend once after such a reconnection when the channel reports a communication error,
 * and AS_ApplyUpdates, AS_GetRecords and EjecutarSQL also resend after some timeouts. Dispose
 * closes the channel, or aborts it when it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using System.Diagnostics;

namespace KNmRcondBD
{
    /// <summary>
    /// Registers the class for COM under a fixed GUID and ProgId. AutoDual also generates a class
    /// interface over the public members, including Set_Appserver and Dispose, for both early and
    /// late binding.
    /// </summary>
    [ComVisible(true)]
    [Guid("269B825F-3701-4F96-8F38-28E677766025")]
    [ProgId("KNmRcondBD.KNmRcond")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KNmRcond : IKNmRcond, IAppServer, IDisposable
    {
        /// <summary>
        /// Inactivity text placed after the exception type name when a timeout, or in some methods
        /// a communication error, is turned into a COMException. It asks the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
               
        /// <summary>
        /// WCF channel built by Set_Appserver and null until then. An operation called earlier
        /// fails inside its try block and surfaces as a COMException.
        /// </summary>
        ServiceReference.IKNmRcondWCF com;
        /// <summary>
        /// Login input kept by ProgramLogin so InicializaServer can repeat the same login on a new
        /// channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output of the last login repeated by InicializaServer, overwritten on each reconnection.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text of the last repeated login; it becomes the COMException message when that
        /// login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and port kept by Set_Appserver so InicializaServer can rebuild the channel for
        /// the same address.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Leaves the channel unset: Set_Appserver must be called before any remote operation, and
        /// ProgramLogin before a reconnection can log in again.
        /// </summary>
        public KNmRcond()
        {
        }

        #region IAppServer Members
        /// <summary>
        /// Sends the delta to the server and returns its result, with null replaced by DBNull.Value
        /// so the COM caller receives a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Timed from before the first send so the timeout handler can tell whether the whole
            // operation timeout has run out.
            var inicio = Stopwatch.StartNew();
            try
            {
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? DBNull.Value : result;
            }
            catch (FaultException Ex)
            {
                // Server-side faults pass through with only their message, while the other
                // handlers prepend the exception type name.
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                // Rebuilds the channel, logs in again with the stored input, then resends once. An
                // exception from this second call is not caught by the sibling handlers and leaves
                // the method unwrapped.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? DBNull.Value : result;
            }
            catch (TimeoutException te)
            {
                // Vencido el tiempo de la operacion el servidor pudo haberla aplicado: no se reenvia
                if (inicio.Elapsed >= ((IContextChannel)com).OperationTimeout)
                    throw new COMException((te.GetType().FullName + Message));
                // A timeout raised before the operation timeout elapsed is retried once after
                // reconnecting. With a 60 second OperationTimeout, a timeout after 5 seconds
                // resends, while one at 60 seconds throws.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (result == null) ? DBNull.Value : result;
            }
            catch (Exception Ex)
            {
                // Any other failure is reported with its full type name joined directly to its
                // message, with no separator.
                throw new COMException((Ex.GetType().FullName + Ex.Message));
            }
        }
        /// <summary>
        /// Fetches records for a provider. The caller's Params is first normalized into an object[]
        /// because the WCF contract takes an array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes an empty string, which the else branch then wraps, so DBNull is sent
            // as a one-element array holding "". An existing object[] is passed through as is, and
            // any other value is wrapped alone.
            if (Params is DBNull)
                Params = "";
            object[] parametros;
            if (Params is object[])
                parametros = (object[])Params;
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }
            try
            {
                object Datar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The parameters returned by the server in parametros are dropped, so on success
                // the caller's Params comes back as an empty string.
                Params = "";
                return Datar;
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }catch (CommunicationException ce)
            {
                // Communication errors reconnect, log in again and resend once, reusing the
                // already normalized parametros.
                InicializaServer();
                var Datar =  com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return Datar;
            }
            catch (TimeoutException te)
            {
                // Unlike AS_ApplyUpdates, every timeout here is retried after reconnecting,
                // without checking elapsed time.
                InicializaServer();
                var Datar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return Datar;
            }
            catch (Exception Ex)
            {
                throw new COMException((Ex.GetType().FullName + Ex.Message));
            }
        }
        /// <summary>
        /// Sends a free-form request to a provider. Data is expected as an object[] or DBNull,
        /// because the cast runs before the try; a null Data is passed on as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Parametros;
            if (!(Data is DBNull))
                Parametros = (object[])Data;
            else
            {
                // DBNull is replaced by a one-element array holding an empty string.
                Parametros = new object[1];
                Parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                // Reconnects and resends once on a communication error. Timeouts are not retried
                // and report the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Parametros);
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + Message));
            }
            catch (Exception Ex)
            {
                throw new COMException((Ex.GetType().FullName + Ex.Message));
            }
        }
        /// <summary>
        /// Returns the server's provider names, reconnecting and asking again once after a
        /// communication error; timeouts are reported, not retried.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + Message));
            }
            catch (Exception Ex)
            {
                throw new COMException((Ex.GetType().FullName + Ex.Message));
            }
        }
        /// <summary>
        /// Returns a provider's parameters. OwnerData travels both ways through the ref argument,
        /// including on the single resend after reconnection.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + Message));
            }
            catch (Exception Ex)
            {
                throw new COMException((Ex.GetType().FullName + Ex.Message));
            }
        }

        /// <summary>
        /// Forwards a row request with the same reconnect-once handling as AS_GetParams, and
        /// OwnerData is updated by whichever call succeeds.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + Message));
            }
            catch (Exception Ex)
            {
                throw new COMException((Ex.GetType().FullName + Ex.Message));
            }
        }
        /// <summary>
        /// Runs a command on the provider with no resend. Communication errors become a
        /// COMException carrying only the original message, and timeouts report the inactivity
        /// text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                throw new COMException((ce.Message));
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + Message));
            }
            catch (Exception Ex)
            {
                throw new COMException((Ex.GetType().FullName + Ex.Message));
            }
        }
        #endregion


        /// <summary>
        /// Este procedimiento realiza el login del programa en el servidor
        /// y guarda los datos de entrada para poder reconectar la sesion
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so the input survives even a failed login and is reused
                // by InicializaServer.
                g_data_in = p_data_in;
                // The input is expected as an object[]. A failed cast is caught by the general
                // handler below and reported as a COMException.
                object[] Parametros = (object[])p_data_in;
                object[] Parametros_out;
                var retorno = com.ProgramLogin(Parametros, out Parametros_out, out p_txtError);
                p_data_out = Parametros_out;
                return retorno;
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                // Connection failures and timeouts are reported through the return value 1 and the
                // error text instead of an exception, with p_data_out set to 0. InicializaServer
                // relies on this to turn a failed re-login into a COMException carrying that text.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 1;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Other failures keep only their message, without the type name used by the other
                // methods.
                throw new COMException((ex.Message));
            }
        }

        /// <summary>
        /// Este procedimiento es publico para invocar funciones en el servidor
        /// que no tiene una funcionalidad definida
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Parametros;
            // DBNull is sent as a one-element array holding an empty string. Any other value must
            // be an object[], and this cast sits outside the try.
            if (pDataIN is DBNull)
            {
                Parametros = new object[1];
                Parametros[0] = "";
            }
            else
                Parametros = (object[])pDataIN;
            try
            {
                object[] Parametros_out;
                var retorno = com.Generic(Parametros, out Parametros_out);
                pDataOUT = Parametros_out;
                return retorno;
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                // No reconnection here: communication errors and timeouts both report the
                // inactivity text after the exception type name.
                throw new COMException((ce.GetType().FullName + this.Message));
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + this.Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + ex.Message));
            }
        }

        /// <summary>
        /// Este procedimiento retorna la Fecha y hora en el 
        /// servidor del Sistema
        /// </summary>
        /// <returns>Fecha y Hora del servidor</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's clock is returned as is. Each failure is wrapped without a resend,
                // with two spaces between type name and text.
                return com.BuscarFechaServidor();
            }catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                throw new COMException((ce.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + "  " + this.Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Esta funcion solicita al servidor actualizar las salidas del programa
        /// </summary>
        /// <param name="pStCodProg"></param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends the program code to the server. Failures are wrapped as in
                // BuscarFechaServidor and never resent.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                throw new COMException((ce.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + "  " + this.Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Este procedimiento devuelve los path adecuados para lanzar los procedimientos
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma is expected as an object[], and the array filled by the server is
                // handed back through pDataOUT as an object.
                object[] Parametros = (object[])pArrPrograma;
                object[] ParametroR;
                com.BuscarPathProgramaArreglo(Parametros, pStParams, pStTipUsua, pStCodUsua, out ParametroR);
                pDataOUT = ParametroR;
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                throw new COMException((ce.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + "  " + this.Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
            
        }

        // Genera archivo *RMT en el servidor
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The input is expected as an object[]; the server's integer result is returned
                // unchanged.
                object[] Parametros = (object[])pDataIN;
                return com.GenerarRMT(Parametros);
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                throw new COMException((ce.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + "  " + this.Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Este procedimiento define la empresa actual para utilizar el servidor
        /// como tal
        /// </summary>
        /// <param name="pDataIN"></param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Sends the company data as an object[] with no reconnection. A failed cast is
                // reported through the general handler.
                object[] Parametros = (object[])pDataIN;
                com.AsignaEmpresa(Parametros);
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                throw new COMException((ce.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException te)
            {
                throw new COMException((te.GetType().FullName + "  " + this.Message));
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }

        /// <summary>
        /// Este procedimiento recibe un arreglo de objetos, lo envia al servidor
        /// para su ejecucion y devuelve el resultado y el error, reintentando
        /// una vez si se pierde la conexion
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Timed from before the first send, as in AS_ApplyUpdates, so a timeout can be classed
            // as expired or early.
            var inicio = Stopwatch.StartNew();
            try
            {
                // pDataIN is expected as an object[]. A failed cast is caught by the general
                // handler and reported with its type name.
                object[] Parametros = (object[])pDataIN;
                object[] ParametroR;
                var ret = com.EjecutarSQL(Parametros, out ParametroR, out pStError);
                pDataOUT = ParametroR;
                return ret;
            }
            catch (FaultException Ex)
            {
                throw new COMException((Ex.Message));
            }
            catch (CommunicationException ce)
            {
                // Reconnects and logs in again, then repeats the cast and the call once; pStError
                // and pDataOUT come from this second call.
                InicializaServer();
                object[] Parametros = (object[])pDataIN;
                object[] ParametroR;
                var ret = com.EjecutarSQL(Parametros, out ParametroR, out pStError);
                pDataOUT = ParametroR;
                return ret;
            }
            catch (TimeoutException te)
            {
                // Vencido el tiempo de la operacion el servidor pudo haberla ejecutado: no se reenvia
                if (inicio.Elapsed >= ((IContextChannel)com).OperationTimeout)
                    throw new COMException((te.GetType().FullName + "  " + this.Message));
                // An early timeout, below the channel's OperationTimeout, is resent once after
                // reconnecting, in the same way as a communication error.
                InicializaServer();
                object[] Parametros = (object[])pDataIN;
                object[] ParametroR;
                var ret = com.EjecutarSQL(Parametros, out ParametroR, out pStError);
                pDataOUT = ParametroR;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException((ex.GetType().FullName + "  " + ex.Message));
            }
        }


        /// <summary>
        /// Rebuilds the channel from the stored server and port and repeats the stored login.
        /// Because ProgramLogin returns 1 on connection errors and timeouts, a failed re-login
        /// surfaces here as a COMException with its error text, so the caller never resends.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Records server and port for later reconnection, then replaces the channel with the
        /// Channel of a new ServiceWrapper built from them.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmRcondWCF>(pStServidor, pStPuerto).Channel;
        }

	    void OnChannelFaulted(object sender, EventArgs e)
	    {
           
	    }

        /// <summary>
        /// Releases the channel and does nothing when none was built. A faulted WCF channel is
        /// aborted because Close on it would throw; any other state gets an orderly Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
    #region :: Cabecera de la classe para expoxt :: 
    /// <summary>
    /// COM interface for the members beyond IAppServer, under its own fixed GUID. Its declaration
    /// order sets the vtable layout that early-bound COM clients depend on, so new members belong
    /// at the end.
    /// </summary>
    [ComVisible(true)]
    [Guid("56529417-2F66-4B6B-BC8A-31B605BF0FA1")]
    public interface IKNmRcond
    {

        /// <summary>
        /// Establece la comunicacion con el servidor
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);

        /// <summary>
        /// Este procedimiento realiza el login del programa en el servidor
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Este procedimiento es publico para invocar funciones en el servidor
        /// que no tiene una funcionalidad definida
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Este procedimiento retorna la Fecha y hora en el 
        /// servidor del Sistema
        /// </summary>
        /// <returns>Fecha y Hora del servidor</returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Esta funcion solicita al servidor actualizar las salidas del programa
        /// </summary>
        /// <param name="pStCodProg"></param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Este procedimiento devuelve los path adecuados para lanzar los procedimientos
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Genera archivo *RMT en el servidor
        /// </summary>
        /// <param name="pDataIN"></param>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Este procedimiento define la empresa actual para utilizar el servidor
        /// como tal
        /// </summary>
        /// <param name="pDataIN"></param>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Este procedimiento recibe un arreglo de objetos, lo envia al servidor
        /// para su ejecucion y devuelve el resultado y el error
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }




    #endregion
}
