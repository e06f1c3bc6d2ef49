/*
 * Exposes a COM object that forwards each call to a WCF session channel held in com and turns .NET
 * exceptions into COMException for COM callers. Set_Appserver must run first to build the channel.
 * ProgramLogin records its input so InicializaServer can rebuild the channel and log in again.
 * Several methods react to CommunicationException by reconnecting through InicializaServer and
 * repeating the call once, while most others convert every failure into a COMException. Each
 * method catches FaultException before CommunicationException, which it derives from, so
 * server-reported faults pass on their message instead of triggering a reconnect.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmPeembBD.ServiceReference;

namespace KNmPeembBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPeembBD.KNmPeemb")]
    [Guid("CA6A9D58-5441-4C29-ACF2-5E99D65212D9")]
    public class KNmPeemb : IKNmPeemb, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel used by every forwarding method. It stays null until Set_Appserver runs,
        /// so an earlier call raises NullReferenceException inside the try, which the general catch
        /// rethrows as a COMException.
        /// </summary>
        IKNmPeembWCF com;
        /// <summary>
        /// Fixed text appended after the exception type name on timeout and communication failures.
        /// The AS_ methods and Generic join the two parts with no separator, while the later
        /// methods insert two spaces.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The login input and the host and port are kept so InicializaServer can replay both the
        /// connection and the login after the channel fails.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_host;
        private string g_port;

        public KNmPeemb()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, then repeats the login with the last
        /// login input. It depends on Set_Appserver and ProgramLogin having stored those values
        /// earlier. A login result of 1 raises a COMException carrying the server's error text, and
        /// any other result lets the caller retry its request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The server values are stored before the channel is built, so a later reconnection
            // targets the same server. The channel being replaced is released first.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmPeembWCF>(host, port).Channel;
        }

        /// <summary>
        /// Calling Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
        /// A channel in any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a database-null
                // variant instead of a null reference.
                return (Result == null) ? DBNull.Value : Result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                // The retry happens only once. If the repeated call throws, that exception leaves
                // the catch block unwrapped, because sibling catch clauses do not handle
                // exceptions raised inside a catch.
                InicializaServer();

                object Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (Result == null) ? DBNull.Value : Result;
            }
            catch (TimeoutException te)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null) CommandText = "";

            // Params is normalised to the object[] the service expects. For example, DBNull
            // becomes "" and then { "" }, a scalar 5 becomes { 5 }, and an existing array is
            // passed through unchanged.
            if (Params is DBNull) Params = "";
            object[] ParamsAux;
            if (Params is object[]) ParamsAux = (object[])Params;
            else ParamsAux = new object[1] { Params };

            try
            {
                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                // After a successful call the caller receives an empty string in Params. The array
                // the service returns through ParamsAux is not copied back.
                Params = "";
                return Result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                // Unlike most other AS_ methods, a timeout here also reconnects and sends the same
                // request once more.
                InicializaServer();

                object Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataAux;
            // This cast sits outside the try, so a Data value that is not an array raises
            // InvalidCastException directly instead of a COMException. DBNull is sent as { "" }.
            if (!(Data is DBNull)) DataAux = (object[])Data;
            else DataAux = new object[1] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, DataAux);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, DataAux);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {

                // Row and OwnerData are forwarded untouched, and the result is returned as the
                // service gives it, with no DBNull mapping.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // AS_Execute does not reconnect. A communication failure is passed on with its own
                // message.
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                // The input is saved before the call, so InicializaServer later replays whatever
                // was last passed here, even if this login fails.
                g_data_in = p_data_in;
                object[] DataOUT;

                // The cast is inside the try, so a non-array input reaches the general catch and
                // is rethrown with only its message.
                int Result = com.ProgramLogin((object[])p_data_in, out DataOUT, out p_txtError);
                p_data_out = DataOUT;
                return Result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication and timeout failures do not throw here. The method returns 0 with
                // p_data_out set to a boxed 0 and the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;
            // DBNull input is sent as a one-element array holding an empty string. Any other value
            // must already be an object[], because the cast outside the try throws
            // InvalidCastException otherwise.
            if (pDataIN is DBNull) DataIN = new object[1] { "" };
            else DataIN = (object[])pDataIN;
            try
            {
                object[] DataOUT;

                int Result = com.Generic(DataIN, out DataOUT);
                pDataOUT = DataOUT;
                return Result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Generic does not reconnect. A dropped channel is reported with the exception
                // type name and Message.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. No failure is retried, and every error becomes a
        /// COMException.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the program code as given. Failures are reported the same way as in
                // BuscarFechaServidor, with no reconnect.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] DataOUT;
                // pArrPrograma must be an object[]. A bad cast raises InvalidCastException inside
                // the try, which is rethrown with its type name.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out DataOUT);
                pDataOUT = DataOUT;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The integer result is returned unchanged. As in the neighbouring methods,
                // nothing is retried.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. Every failure becomes a COMException and the
                // channel is left as it is.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_GetRecords, EjecutarSQL reconnects and retries once on both communication
        /// failures and timeouts. Unlike it, EjecutarSQL does not normalise DBNull input.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DataOUT;
                int Result = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Result;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] DataOUT;
                // The same input is cast and sent again on the rebuilt channel. The DataOUT and
                // pStError written here are what the caller receives.
                int Result = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] DataOUT;
                int Result = com.EjecutarSQL((object[])pDataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return Result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

    }
}
