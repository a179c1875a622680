/*
 * Exposes a remote WCF service to COM clients. Each public method converts COM-style object
 * arguments (DBNull, single values, object arrays) into the typed arrays the IRemoteService
 * channel expects, forwards the call, and turns service exceptions into COMException.
 * Set_Appserver must run first, because it builds the only channel and records host and port;
 * ProgramLogin should follow, because it stores the login data that reconnection replays. On a
 * communication failure or timeout, AS_ApplyUpdates, AS_GetRecords and EjecutarSQL call
 * InicializaServer, which rebuilds the channel and logs in again, then retry once. Other methods
 * turn these failures into a COMException, most of them carrying the fixed inactivity message,
 * while ProgramLogin reports them through its out error text.
 */
using System;
using System.Runtime.InteropServices;

using KactusDiscovery;
using KactusClient.ServiceReference;

namespace KactusClient
{
    /// <summary>
    /// COM-visible contract for the operations outside IAppServer. The fixed Guid keeps the
    /// interface identity stable for COM registration. The object parameters reach COM callers as
    /// variants, and the implementation casts them to object[] before forwarding.
    /// </summary>
    [Guid("AABF9D58-31B8-4BC0-9573-24BD031C621F")]
    [ComVisible(true)]
    public interface IKNmRdned
    {
        void Set_Appserver(string host, string port);

        /// <summary>
        /// The implementation stores p_data_in for a later re-login. InicializaServer treats a
        /// return value of 1 as a failed login, and communication failures or timeouts return 0
        /// with the exception text in p_txtError instead of throwing.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// ProgId lets COM clients create the object by name, and AutoDual exposes the class's own
    /// members for early and late binding. COM creation uses the parameterless constructor, so no
    /// channel exists until Set_Appserver runs.
    /// </summary>
    [Guid("86DF8662-C677-41D3-A4B4-CDE09129A474")]
    [ProgId("KNmRdnedBD.KNmRdned")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmRdned : IKNmRdned, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// Session channel used by every call. While it is still null, a call's
        /// NullReferenceException ends up as a COMException through the general catch.
        /// </summary>
        private IRemoteService channel;
        /// <summary>
        /// Inactivity text appended to the exception type name when a call times out or, in several
        /// methods, loses its connection without retrying.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input remembered by ProgramLogin, so that InicializaServer can log in again with
        /// the same data after rebuilding the channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text; the error text becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values written by Set_Appserver and read again by InicializaServer on every
        /// reconnection.
        /// </summary>
        string g_host;
        string g_port;

        public KNmRdned()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and replays the stored login,
        /// throwing only if the server answers 1. If the replayed login itself hits a communication
        /// failure or timeout, ProgramLogin returns 0, so nothing is thrown here and the caller's
        /// retry runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        

#region IAppServer Members

        /// <summary>
        /// Forwards a delta of changes. After a communication failure or timeout it reconnects
        /// through InicializaServer and repeats the call once. A null result is replaced with
        /// DBNull.Value in both the first call and the retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry sits outside the try, so a second failure reaches the COM caller as
                // the raw exception rather than a COMException.
                InicializaServer();

                object result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                object result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes COM arguments before forwarding. A null CommandText becomes an empty string
        /// and a DBNull Params becomes an empty string, then any non-array Params is wrapped in a
        /// one-element array. For example, DBNull yields new object[] { "" }, while an object[]
        /// passes through unchanged.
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

            object[] Params_arreglo = (Params is object[] && !(Params is DBNull)) ? (object[])Params : new object[] { Params };

            try
            {
                object result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_arreglo, ref OwnerData);
                // Params always goes back to the caller as an empty string; values the service
                // writes into Params_arreglo are not copied back.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-retry path as AS_ApplyUpdates, reusing the Params_arreglo
                // built above.
                InicializaServer();

                object result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_arreglo, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                object result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_arreglo, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Data must be DBNull or an object[]. DBNull becomes a one-element array holding an
            // empty string, and any other value is cast. The cast runs before the try, so a failed
            // cast is not converted to COMException.
            object[] Data_arreglo = (!(Data is DBNull)) ? (object[])Data : new object[] { "" };
            try
            {
                return channel.AS_DataRequest(ProviderName, Data_arreglo);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication failures reconnect and retry here; a timeout ends with the
                // inactivity message instead.
                InicializaServer();

                return channel.AS_DataRequest(ProviderName, Data_arreglo);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return channel.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never reconnects. Communication errors keep their
        /// own message, while timeouts use the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException((ex.GetType().FullName + Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

#endregion

#region IKNmRdned Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so that InicializaServer replays exactly what the caller
                // passed. A value that is not an object[] fails the cast and surfaces as a
                // COMException.
                g_data_in = p_data_in;
                object[] datain = (object[])p_data_in;
                object[] dataout;
                int rc = channel.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return rc;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts are reported in the out values, with 0 in
                // p_data_out, instead of being thrown. Because the return is 0 and not 1,
                // InicializaServer does not throw after such a re-login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes { "" }; any other non-array input fails this cast before the try is
            // entered.
            object[] datain = (pDataIN is DBNull) ? new object[] { "" } : (object[])pDataIN;
            try
            {
                object[] dataout;
                int rc = channel.Generic(datain, out dataout);
                pDataOUT = dataout;
                return rc;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No reconnection here: a dropped channel or a timeout surfaces as the exception
                // type name followed by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return channel.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The methods from here on put two spaces between the exception type name and the
                // message text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                channel.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT_arreglo;
                // pArrPrograma must be an object[]; the array the service returns is handed back
                // through pDataOUT as a plain object.
                channel.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_arreglo);
                pDataOUT = pDataOUT_arreglo;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return channel.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                channel.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT_arreglo;
                int rc = channel.EjecutarSQL((object[])pDataIN, out pDataOUT_arreglo, out pStError);
                pDataOUT = pDataOUT_arreglo;
                return rc;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-retry path as AS_ApplyUpdates. The cast of pDataIN is
                // repeated and, like the retry itself, is not guarded by this try.
                InicializaServer();
                object[] pDataOUT_arreglo;
                int rc = channel.EjecutarSQL((object[])pDataIN, out pDataOUT_arreglo, out pStError);
                pDataOUT = pDataOUT_arreglo;
                return rc;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] pDataOUT_arreglo;
                int rc = channel.EjecutarSQL((object[])pDataIN, out pDataOUT_arreglo, out pStError);
                pDataOUT = pDataOUT_arreglo;
                return rc;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

#endregion
        /// <summary>
        /// Opens a new channel to the given endpoint values and stores them for reconnection. The
        /// earlier channel is aborted, so that its session and connection are released.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort is used rather than Close, so a channel that may already be faulted, as it is
            // when InicializaServer runs after a failure, neither blocks nor throws.
            if (channel != null)
                ((System.ServiceModel.IClientChannel)channel).Abort();
            channel = new ServiceWrapper<IRemoteService>(host, port).Channel;
        }

#region IDisposable Members

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel throws from Close, so it is aborted instead; otherwise Close ends
        /// the session normally. The channel field keeps its reference afterwards.
        /// </summary>
        public void Dispose()
        {
            if (channel != null)
            {
                if (((System.ServiceModel.IClientChannel)channel).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)channel).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)channel).Close();
                }
            }
        }


#endregion
    }        
}
