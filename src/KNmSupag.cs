/*
 * Exposes a WCF session service to COM clients. Each call on the COM interface and the Midas
 * IAppServer interface goes to one channel, com, and WCF exceptions become COMException.
 * Set_Appserver must run first because it builds the channel from a host and port; ProgramLogin
 * then logs in and keeps its input. Both are remembered, so InicializaServer can rebuild the
 * channel and log in again after a lost connection. The IAppServer methods except AS_Execute, plus
 * EjecutarSQL, then retry the call once on the new channel; the rest only report the failure.
 * Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using KNmSupagBD.ServiceReference;
using KactusDiscovery;

namespace KNmSupagBD
{
    /// <summary>
    /// AutoDual generates a class interface from the public members, so COM callers reach the
    /// IAppServer methods as well as IKNmSupag through this ProgId.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8E6D5C5E-5103-45B2-AB9A-A3831E1E16DD")]
    [ProgId("KNmSupagBD.KNmSupag")]
    public class KNmSupag : IKNmSupag, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so any call made before that fails with a
        /// NullReferenceException, which the catch-all turns into a COMException. Every reconnect
        /// replaces it.
        /// </summary>
        IKNmSupagWCF com;
        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer; g_data_out
        /// and g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended straight after the exception type name for timeouts and some lost connections.
        /// Some methods put two spaces between them and others none, giving for example
        /// "System.TimeoutExceptionEl tiempo...".
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmSupag() : base()
        {
        }


        /// <summary>
        /// Rebuilds the channel from the stored host and port and logs in again with the stored
        /// input, so the caller's retry runs on a new session. It throws only when the login
        /// returns 1. A login that itself loses the connection or times out returns 0, and the
        /// caller retries anyway. Anything thrown here escapes the caller's catch blocks unwrapped.
        /// </summary>
        private void InicializaServer()
        {
          Set_Appserver(g_host, g_port);
          if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
          {
            throw new COMException(g_Txterror);
          }

        }


        // Mètodo AS_ApplyUpdates ---------------------------------------------------------------
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Connection loss gets exactly one reconnect and retry. If the retry throws, its
            // exception leaves the catch block unwrapped, not as a COMException. A timeout is not
            // retried, because the server may already have applied the delta.
            try
            {
                // A null result goes back to COM as DBNull.Value.
                object vntResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ((vntResult == null) ? System.DBNull.Value : vntResult);
            }
            catch (FaultException servE)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // before the CommunicationException one, or server faults would trigger a
                // reconnect and a second apply.
                throw new COMException(servE.Message);
            }
            catch (CommunicationException comE)
            {
              InicializaServer();
              object vntResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
              return ((vntResult == null) ? System.DBNull.Value : vntResult);

            }
            catch (TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        // Mètodo AS_GetRecords -----------------------------------------------------------------


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // Normalises the COM input so the contract always gets a non-null command text and an
            // object array. A DBNull Params becomes "" and then the one-element array {""}, and a
            // single non-array value such as 5 becomes {5}.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            object[] arrParams;
            if (Params is object[] && !(Params is DBNull))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {

                object vntData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params is reset to "" after the call, so whatever the service wrote back into
                // arrParams never reaches the caller.
                Params = "";
                return vntData;

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException ex)
            {
              InicializaServer();
              object vntData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
              Params = "";
              return vntData;
            }
            catch (TimeoutException e)
            {
              // Unlike the other IAppServer methods, a timeout here also reconnects and repeats
              // the read.
              InicializaServer();
              object vntData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
              Params = "";
              return vntData;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        // Mètodo AS_DataRequest ----------------------------------------------------------------


        public object AS_DataRequest(string ProviderName, object Data)
        {
            // The cast runs before the try. A Data that is neither DBNull nor an object array
            // raises InvalidCastException unwrapped, and a null Data passes through as a null
            // array.
            object[] arrParams;
            if (!(Data is System.DBNull))
                arrParams = (object[])Data;
            else
            {
                arrParams = new object[1];
                arrParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException ex)
            {
              InicializaServer();
              return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        // Método AS_GetProviderNames -----------------------------------------------------------


        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException ex)
            {
              // The call is repeated only after InicializaServer logs in again; an exception from
              // either escapes unwrapped.
              InicializaServer();
              return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        // Método AS_GetParams -------------------------------------------------------------------


        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException ex)
            {
              InicializaServer();
              return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        // Método AS_RowRequest --------------------------------------------------------------

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException ex)
            {
              InicializaServer();
              return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        // Método AS_Execute ------------------------------------------------------------------
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
              // A lost connection is not retried here, and only its message is passed on, without
              // the type name.
              throw new COMException(cE.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Both values are kept so that InicializaServer can recreate the channel after a failure.
        /// The old channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
          //se setean los valores las variables de la clase para poder chequearlos 
          //en el momento que se caiga el Appserver
          g_host = valueA;
          g_port = valueB;

          // Abort works in any channel state, including Faulted, where Close would throw.
          if (com != null)
            ((IClientChannel)com).Abort();
          this.com = new ServiceWrapper<IKNmSupagWCF>(valueA,valueB).Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stores the input before calling, so InicializaServer can replay it even if this login
        /// fails. A FaultException or a bad cast becomes a COMException. A lost connection or
        /// timeout instead returns 0, with the exception message in p_txtError and p_data_out set
        /// to the boxed integer 0 rather than an array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
          try
          {
            this.g_data_in = p_data_in;
            object[] arrParams = (object[])p_data_in;
            object[] arrOutput;
            int ret = com.ProgramLogin(arrParams, out arrOutput, out p_txtError);
            p_data_out = arrOutput;
            return ret;
          }
          catch (FaultException ex)
          {
            throw new COMException(ex.Message);
          }
          catch (CommunicationException ex)
          {
            p_data_out = 0;
            p_txtError = ex.Message;
            return 0;
          }
          catch (TimeoutException ex)
          {
            p_data_out = 0;
            p_txtError = ex.Message;
            return 0;
          }
          catch (Exception ex)
          {
            throw new COMException(ex.Message);
          }
        }
        /// <summary>
        /// A DBNull input becomes the one-element array {""}. Any other value is cast to object[]
        /// before the try, so a non-array raises InvalidCastException without wrapping. Lost
        /// connections are not retried and are reported with the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] arrParams;
            if (pDataIN is DBNull)
            {
                arrParams = new object[1];
                arrParams[0] = "";
            }
            else
                arrParams = (object[])pDataIN;

            try
            {
                object[] arrOutput;
                int ret = com.Generic(arrParams, out arrOutput);
                pDataOUT = arrOutput;
                return ret;

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Not retried on any failure; each error becomes a COMException, with two spaces between
        /// the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Returns nothing; a failure is not retried and surfaces only as a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  "+Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array pArrPrograma comes back as a COMException
        /// naming System.InvalidCastException. pDataOUT receives the service's output array.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrParams = (object[])pArrPrograma;
                object[] arrOutput;
                com.BuscarPathProgramaArreglo(arrParams, pStParams, pStTipUsua, pStCodUsua, out arrOutput);
                pDataOUT = arrOutput;

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. A non-array input fails the cast and is
        /// reported like any other error, without a retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrParams = (object[])pDataIN;
                return com.GenerarRMT(arrParams);

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same handling as GenerarRMT, but no result is returned.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrParams = (object[])pDataIN;
                com.AsignaEmpresa(arrParams);

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
                throw new COMException(cE.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Connection loss reconnects, logs in again and sends the SQL request once more. If the
        /// retry fails, its exception escapes unwrapped. A timeout is reported with the inactivity
        /// message and not sent again, because the server may already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrInput = (object[])pDataIN;
                object[] arrOutput;
                int ret = com.EjecutarSQL(arrInput, out arrOutput, out pStError);
                pDataOUT = arrOutput;
                return ret;

            }
            catch (FaultException ServiciosE)
            {
                throw new COMException(ServiciosE.Message);
            }
            catch (CommunicationException cE)
            {
              InicializaServer();

              // The input is cast again because the variables declared in the try block are out of
              // scope here. The repeated call fills pStError and pDataOUT afresh.
              object[] arrInput = (object[])pDataIN;
              object[] arrOutput;
              int ret = com.EjecutarSQL(arrInput, out arrOutput, out pStError);
              pDataOUT = arrOutput;
              return ret;
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Aborts a faulted channel because Close on a faulted WCF channel throws, and closes any
        /// other channel normally. Before Set_Appserver has run there is no channel and nothing
        /// happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
