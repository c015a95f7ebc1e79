/*
 * A COM-visible client that forwards each call from COM code to a sessionful WCF service channel,
 * turning variant-style arguments (DBNull, single values) into the object[] arrays the contract
 * expects and turning failures into COMException. Set_Appserver must run first because it creates
 * the channel. ProgramLogin keeps its input so that InicializaServer can build a new channel and
 * log in again. The AS_* provider calls and EjecutarSQL react to a CommunicationException by
 * reconnecting and retrying once. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL do the same for a
 * TimeoutException. The other methods just report the failure. Dispose closes or aborts the
 * channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

using KactusDiscovery;
using Microsoft.Win32;

namespace KFdTcapaBD
{
    [Guid("EE2CB42E-A383-4C1C-9FA9-AECE9C919CE0")]
    [ProgId("KFdTcapaBD.KFdTcapa")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KFdTcapa : IKFdTcapa, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a timeout or communication failure is
        /// reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. A call made before then throws NullReferenceException,
        /// which the general catch turns into a COMException.
        /// </summary>
        private ServiceReference.IKFdTcapaWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer. g_data_out and
        /// g_Txterror only receive that replay's results.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept so that InicializaServer can rebuild the channel without the
        /// caller.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        #region METODOS
                public KFdTcapa()
        {
        }

        /// <summary>
        /// Reconnects by creating a fresh channel, which is a new session, and replaying the stored
        /// login. ProgramLogin returns 1 both for a server-reported failure and for a communication
        /// or timeout failure, so either case becomes a COMException that carries the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) { throw new COMException(g_Txterror); }
        }

        public void Set_Appserver(string servidor, string servicio)
        {
            
            g_servidor = servidor;
            g_servicio = servicio;
            // Each call replaces the channel, and every later forwarding call uses the new one.
            com = new ServiceWrapper<ServiceReference.IKFdTcapaWCF>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// A FaultException keeps the server's message unchanged. Transport and timeout failures
        /// get one reconnect and retry. Any other exception becomes a COMException whose text is
        /// the exception type name followed by the message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            
            object dato;
            try
            {
                dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // COM callers receive DBNull.Value instead of null.
                if (dato == null) return DBNull.Value;
                return dato;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                // If the retry itself throws, that exception leaves the method unconverted,
                // because sibling catch clauses do not handle exceptions thrown inside a catch
                // block.
                InicializaServer();
                dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (dato == null) return DBNull.Value;
                return dato;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (dato == null) return DBNull.Value;
                return dato;
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Normalizes its arguments for the contract. A null CommandText becomes "". For Params,
        /// DBNull becomes "", which is wrapped as {""}; an object[] passes through unchanged; any
        /// other value, for example 5, is wrapped as {5}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
       
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] param_com;
            if (Params is object[] && (!(Params is DBNull))) param_com = (object[])Params;
            else { param_com = new object[1] { Params}; }
            
            object retorno;
            try
            {
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param_com, ref OwnerData);
                // Params is reset to "" on return, so the caller never sees the array the service
                // may have changed through param_com.
                Params = "";
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param_com, ref OwnerData);
                Params = "";
                return retorno;
                
            }
            catch (TimeoutException)
            {
                InicializaServer();
                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param_com, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Data must be DBNull or object[]. Any other value makes the cast throw
        /// InvalidCastException before the try, so that exception is not converted to a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            
            object[] parametros;
            if (!(Data is DBNull))
                parametros = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding "".
                parametros = new object[1]{""};
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) 
            {
                // Only communication failures are retried here. A timeout is reported with the
                // inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException ex) {  throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Takes no arguments. Same shape as AS_DataRequest: one retry after a communication
        /// failure, while a timeout is reported.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) 
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// OwnerData travels by ref to the service and back, on the retry as well.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Row is forwarded as it is, with no array conversion, unlike Data in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            
            try 
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) 
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Never retries. A communication failure passes on only its own message, while other
        /// failures are prefixed with the exception type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the service's code. Communication and timeout failures are reported through the
        /// return value 1 and p_txtError instead of being thrown, and InicializaServer relies on
        /// that. Other failures, including a non-array input, throw a COMException with the bare
        /// message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            
            try
            {
                // Stored before the cast and the call, so even a failed login replaces the input
                // that later reconnects replay.
                g_data_in = p_data_in;
                object[] entrada = (object[])p_data_in;
                object[] salida;
                int retorno = com.ProgramLogin(entrada, out salida, out p_txtError);
                p_data_out = salida;
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) 
            {
                // The out values must be assigned on this path: p_data_out becomes the integer 0
                // instead of an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex) 
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

        /// <summary>
        /// A DBNull input is sent as {""}. A non-array input fails in the cast before the try and
        /// is not converted. Failures are never retried, so a dropped connection surfaces as a
        /// COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            
            object[] param;
            if (pDataIN is DBNull)
            {
                param = new object[1]{""};
            }
            else
            {
                param = (object[])pDataIN;
            }
            try 
            {
                object[] salida;
                int retorno = com.Generic(param, out salida);
                pDataOUT = salida;
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) 
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the DateTime the service reports. Error texts here and below join the type name
        /// and the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            
            try
            {
                DateTime fecha = com.BuscarFechaServidor();
                return fecha;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Single attempt with no reconnect: every failure becomes a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array input becomes a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] parametros = (object[])pArrPrograma;
                object[] salida;
                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out salida);
                pDataOUT = salida;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Returns the service's integer result unchanged, after casting the input to object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            
            try
            {
                object[] param = (object[])pDataIN;
                int salida = com.GenerarRMT(param);
                return salida;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Same cast-and-forward pattern with no result, and no retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            
            try
            {
                object[] parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Retries once after a communication or timeout failure. A failure during the retry
        /// propagates as it is.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            
            object[] entrada;
            object[] salida;
            int retorno;
            try
            {
                entrada = (object[])pDataIN;
                retorno = com.EjecutarSQL(entrada, out salida, out pStError);
                pDataOUT = salida;
                return retorno;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException)
            {
                InicializaServer();

                // The cast is repeated because entrada, although assigned inside the try, is not
                // definitely assigned inside a catch block.
                entrada = (object[])pDataIN;
                retorno = com.EjecutarSQL(entrada, out salida, out pStError);
                pDataOUT = salida;
                return retorno;
                
            }
            catch (TimeoutException)
            {
                InicializaServer();

                entrada = (object[])pDataIN;
                retorno = com.EjecutarSQL(entrada, out salida, out pStError);
                pDataOUT = salida;
                return retorno;
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Acts only if Set_Appserver created a channel. A faulted channel is aborted because Close
        /// on a faulted WCF channel throws. Otherwise Close ends the session gracefully.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Assumes com implements IClientChannel, as WCF channel proxies do.
                IClientChannel canal = (IClientChannel)com;
                if (canal.State == System.ServiceModel.CommunicationState.Faulted) canal.Abort();
                else canal.Close();
            }
        }

        #endregion

    }
}
