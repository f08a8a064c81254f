/*
 * Exposes a WCF session channel to COM clients. Each public method forwards its arguments to the
 * channel held in com, turning DBNull or single values into object arrays where the contract needs
 * them, and maps failures to COMException. Set_Appserver has to run before any call, because it
 * builds com; ProgramLogin records its input so that InicializaServer can rebuild the channel and
 * log in again. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL retry once after a communication
 * error or a timeout, while AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest
 * retry only after a communication error; the remaining methods never retry. In every method a
 * service fault becomes a COMException carrying only the fault message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KactusBridge
{
    /// <summary>
    /// AutoDual builds a COM class interface listing every public member, so Dispose is callable
    /// from COM as well as the members of the two implemented interfaces. The ProgId is the name
    /// COM clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D71612DF-E600-48B9-B507-6341AE5D62F5")]
    [ProgId("KNmCescpBD.KNmCescp")]
    public class KNmCescp : IAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy channel for the session contract. It is null until Set_Appserver runs, so a call
        /// made before that fails with a NullReferenceException, which the catch-all clause turns
        /// into a COMException. Each reconnect replaces it.
        /// </summary>
        private ServiceReference.IAppServerService com;
        /// <summary>
        /// Text placed after the exception type name when a timeout, and in several methods a
        /// communication error, is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the latest ProgramLogin call, replayed by InicializaServer on each reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output of the replayed login, checked by InicializaServer after each reconnect.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when that login
        /// fails.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, reused by InicializaServer to build the new
        /// channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// COM creation needs a public parameterless constructor; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KNmCescp()
        {
        }

        /// <summary>
        /// Rebuilds the channel and repeats the last login. A login result of 1, or a lost
        /// connection during the login, becomes a COMException carrying the error text. If
        /// ProgramLogin never ran, g_data_in is null and the login goes out with null input.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin stores g_data_in again on every call, so each reconnect sends the same
            // data as the first login. ProgramLogin answers a lost connection with 0 and an
            // output of 0, so that output marks a failed login too.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // The text is either the server's error output or the exception message that
                // ProgramLogin stored after a communication error or timeout.
                throw new COMException(g_Txterror);
            }

        }

        /// <summary>
        /// Aborts the old channel and replaces it. The session is tied to the new channel, so the
        /// server sees a new session.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort, unlike Close, does not throw on a faulted channel, and it drops a live
            // channel without a closing exchange, so the replaced session is cut off at once.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Only the channel is kept; the wrapper object that built it is not stored.
            com = new ServiceWrapper<ServiceReference.IAppServerService>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Retries once after a communication error or a timeout, and turns a null result into
        /// DBNull.Value on every path that returns.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // DBNull.Value reaches COM as a Null variant, whereas null would arrive as Empty.
                if (retorno == null)
                {
                    return DBNull.Value;
                }
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After the channel is rebuilt, the same call runs once more, and the caller gets
                // its out and ref values. An exception from InicializaServer or from this second
                // call is not handled by the later catch clauses, so it leaves the method as
                // thrown.
                InicializaServer();
                object retorno2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno2 == null)
                {
                    return DBNull.Value;
                }
                return retorno2;
            }
            catch (System.TimeoutException)
            {
                // TimeoutException does not derive from CommunicationException, so this separate
                // clause is what makes a timeout retry as well.
                InicializaServer();
                object retorno3 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno3 == null)
                {
                    return DBNull.Value;
                }
                return retorno3;
            }
            catch (Exception e)
            {
                // The type name and message are joined with no separator, for example
                // System.InvalidCastException followed directly by its message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes an empty string, which the next step wraps, so the service
            // receives a one-element array holding "".
            if (Params == DBNull.Value)
            {
                Params = "";
            }
            object[] paramObject;
            // An array is sent as it is and any other value is wrapped: Params = 5 is sent as { 5
            // }, and null as { null }.
            if (Params is object[])
            {
                paramObject = (object[])Params;
            }
            else
            {
                paramObject = new object[1];
                paramObject[0] = Params;
            }

            try
            {
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramObject, ref OwnerData);
                // Params is set to "" after every successful call, so values the service writes
                // back into paramObject never reach the COM caller; only RecsOut and OwnerData
                // carry results out.
                Params = "";
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single retry as in AS_ApplyUpdates, reusing the paramObject already built.
                InicializaServer();
                object retorno2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramObject, ref OwnerData);
                Params = "";
                return retorno2;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object retorno3 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramObject, ref OwnerData);
                Params = "";
                return retorno3;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataObject;
            // The cast runs before the try, so a value that is neither DBNull nor an array raises
            // an unwrapped InvalidCastException instead of a COMException. A null Data passes the
            // cast and is sent as a null array.
            if (Data != DBNull.Value)
            {
                dataObject = (object[])Data;
            }
            else
            {
                dataObject = new object[1];
                dataObject[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, dataObject);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a communication error is retried here; a timeout is reported with the type
                // name and the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataObject);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one retry after a communication error and none after a
        /// timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest pattern of retrying only after a communication error;
        /// OwnerData is passed through by reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded without any DBNull or array conversion, unlike Data in AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries: a communication error becomes a COMException with its own message, and
        /// Params and OwnerData are passed straight through without conversion.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A communication error or timeout does not throw. It returns 0 with the message in
        /// p_txtError and p_data_out set to 0. InicializaServer treats a result of 1, or that
        /// output of 0, as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a login that fails or throws sets
                // the data that later reconnects replay.
                g_data_in = p_data_in;
                object[] dataOut;
                // The cast is inside the try, so a non-array input becomes a COMException carrying
                // only the cast message, and null is sent as a null array.
                var retorno = com.ProgramLogin((object[])p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes { "" }. The cast is outside the try, so any other non-array value
        /// raises an unwrapped InvalidCastException. Neither a communication error nor a timeout is
        /// retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = (object[])pDataIN;
            }
            try
            {
                object[] dataOut;
                var retorno = com.Generic(dataIn, out dataOut);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// From here on, every COMException except one for a fault separates the type name from its
        /// text with two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast inside the try, so a non-array value surfaces as a COMException
        /// naming InvalidCastException; null is sent as a null array.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast rule as BuscarPathProgramaArreglo; no failure is retried.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The service returns nothing here, so success is known only by the absence of an
                // exception.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A communication error or timeout triggers one reconnect and a second call. The cast of
        /// pDataIN is repeated on that path.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                // pStError and pDataOUT come from the service only when the call returns; any
                // exception leaves the method without them.
                int retorno = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // As in AS_ApplyUpdates, a failure of the reconnect or of the repeated call is not
                // caught by the later clauses and leaves the method as thrown.
                InicializaServer();
                object[] dataOut;
                int retorno = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] dataOut;
                int retorno = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return retorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A faulted channel must be aborted, because calling Close on it would throw. Channels
        /// replaced earlier were already aborted by Set_Appserver.
        /// </summary>
        public void Dispose()
        {
            // Without a prior Set_Appserver there is no channel and nothing to release.
            if (com != null)
            {
                // com is not cleared afterwards, so calls made after Dispose still go to the
                // closed or aborted channel.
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
}
