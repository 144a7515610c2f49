/*
 * Exposes a session-based WCF service to COM clients as a Midas-style app server. Each method
 * converts COM variants such as DBNull or a lone value into the object arrays the ServiceReference
 * contract expects, forwards the call over the channel in com, and reports failures to COM as
 * COMException. Set_Appserver must run before any service call, since it builds the channel.
 * ProgramLogin records its input so InicializaServer can rebuild the channel and replay that
 * login; some methods do this and retry once on communication or timeout errors. Dispose closes or
 * aborts the channel depending on its state.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using KactusDiscovery;

#endregion Using Directives
namespace KNmRevacBD
{
    #region COM Definition
    /// <summary>
    /// COM clients bind to this interface by its fixed Guid. Changing the Guid, or the order or
    /// signatures of its members, breaks clients compiled against it.
    /// </summary>
    [Guid("CCF2367C-7856-431B-A2C3-B597605E176E")]
    [ComVisible(true)]
    public interface IKNmRevac
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int EjecutaDelete(object pDataIn, out object pDataOut, out string pStError);
    }
    #endregion COM Definition

    #region COM Implementation
    /// <summary>
    /// AutoDual exposes all public members, including the Midas.IAppServer ones, to early- and
    /// late-bound COM clients under the ProgId. COM activation uses the parameterless constructor.
    /// </summary>
    [Guid("5857C8B8-1F04-4BAE-B7E2-E8862BCADF28")]
    [ProgId("KNmRevacBD.KNmRevac")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KNmRevac : IKNmRevac, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Only Set_Appserver assigns this, so it is null until then. A service call made earlier
        /// fails inside its try and surfaces through the general catch as a COMException.
        /// </summary>
        private ServiceReference.IKNmRevacWCF com;

        /// <summary>
        /// Last payload passed to ProgramLogin, which InicializaServer replays after reconnecting.
        /// A reconnect can therefore only repeat the client's login if ProgramLogin has run at
        /// least once.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Together with g_Txterror, receives the outputs of the replayed login; g_Txterror becomes
        /// the COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Together with g_puerto, kept from Set_Appserver so InicializaServer can rebuild the
        /// channel to the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Fixed text shown instead of the underlying exception's message, appended after the
        /// exception type name. It is used for timeouts and, in some methods, for communication
        /// failures.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region Constructor
        /// <summary>
        /// Does not create the channel; the endpoint is supplied later through Set_Appserver.
        /// </summary>
        public KNmRevac() { }
        #endregion Constructor

        /// <summary>
        /// Prepares the single retry that the reconnecting methods make. ProgramLogin returns 0
        /// when its own call hits a communication or timeout error, so only a login the service
        /// answers with 1 stops the retry here.
        /// </summary>
        private void InicializaServer()
        {
            // A new channel starts a new session under the session-required contract, so the
            // stored login is replayed on it before the retry.
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #region Implementation IAppServer

        /// <summary>
        /// Catch order matters here. FaultException derives from CommunicationException, so it must
        /// come first; otherwise service-side faults would trigger a reconnect and retry instead of
        /// being reported. If the retried call throws again, the later catch clauses do not see it,
        /// and it reaches the COM caller unconverted.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates( ProviderName,  Delta,  MaxErrors, out  ErrorCount, ref  OwnerData);
                if (obj == null)
                {
                    // A null result is returned as DBNull.Value so the COM client receives a null
                    // variant rather than an empty one.
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (System.TimeoutException)
            {
                InicializaServer();

                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose text is the type name followed
                // directly by the message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before fetching records. A null CommandText becomes "", and
        /// Params is wrapped in a one-element array unless it already is an object array. For
        /// example, Params = 5 is sent as {5}, and a DBNull Params is sent as {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is replaced by "" before the array check, so it ends up as the single element
            // "" instead of going to the service as DBNull.
            if ((Params is System.DBNull))
            {
                Params = "";
            }

            object[] dataParams;
            if (Params is object[] && !(Params is DBNull))
            {
                dataParams = (object[])Params;
            }
            else
            {
                dataParams = new object[1];
                dataParams[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataParams, ref OwnerData);
                // Params is reset to "" after the call. Values the service writes back into
                // dataParams are therefore not handed back to the COM caller.
                Params = "";

                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect-and-retry as AS_ApplyUpdates, reusing the already
                // normalised dataParams and CommandText.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataParams, ref OwnerData);
                Params = "";

                return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dataParams, ref OwnerData);
                Params = "";

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike AS_GetRecords, a non-DBNull Data must already be an object array, and DBNull is
        /// sent as {""}. The cast runs before the try, so any other type throws
        /// InvalidCastException without the COMException handling below.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] dataInput;
            if (!(Data is System.DBNull))
            {
                dataInput = (object[])Data;
            }
            else
            {
                dataInput = new object[1];
                dataInput[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, dataInput);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataInput);
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts are not retried here; only communication errors reconnect.
                throw new COMException(ex.GetType().FullName+ Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            
        }

        /// <summary>
        /// Follows the same error rules as AS_DataRequest: a communication error reconnects and
        /// retries once, and a timeout is reported with the Message text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so whatever the service writes into it flows back to
        /// the COM caller, on the retried call as well.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded without any DBNull or array normalisation. Communication errors get the
        /// same single reconnect and retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Unlike the other IAppServer methods, no error here triggers a reconnect. A communication
        /// error is reported with its own message rather than the Message text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion Implementation IAppServer


        #region Implementation IKNmRevac
        
        /// <summary>
        /// Returns the service's login result, which InicializaServer treats as failed when it
        /// equals 1. Communication errors and timeouts are not thrown. They return 0, with
        /// p_data_out set to the boxed integer 0 and p_txtError holding the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a login that then fails leaves this
                // payload for later replays.
                g_data_in = p_data_in;
                object[] dataInput = (object[])p_data_in;
                object[] dataOutput;
                int iRespuesta = com.ProgramLogin(dataInput, out dataOutput, out p_txtError);
                p_data_out = dataOutput;
                return iRespuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// DBNull input is sent as {""}, and any other input must be an object array. No error here
        /// reconnects; communication errors and timeouts are both reported as the type name
        /// followed by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataInput;
            if ((pDataIN is System.DBNull) == true)
            {
                dataInput = new object[1];
                dataInput[0] = "";
            }
            else
            {
                dataInput = (object[])pDataIN;
            }
            try
            {
                object[] dataOutput;
                int iRespuesta = com.Generic(dataInput, out dataOutput);
                pDataOUT = dataOutput;
                return iRespuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// From here on, the error text puts two spaces between the exception type name and the
        /// text. For a timeout it reads System.TimeoutException, two spaces, then Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Forwards the code unchanged; no error leads to a reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must be an object array. pDataOUT is set only when the call succeeds, since
        /// every failure path throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrPrograma = (object[])pArrPrograma;
                object[] dataOutput;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOutput);
                pDataOUT = dataOutput;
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// Returns the service's integer result unchanged. A non-array pDataIN fails the cast
        /// inside the try and is reported through the general catch.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] dataInput = (object[])pDataIN;
                return com.GenerarRMT(dataInput);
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }
        /// <summary>
        /// Same shape as GenerarRMT but with no result; the array is forwarded as is.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] dataInput = (object[])pDataIN;
                com.AsignaEmpresa(dataInput);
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Among the methods that follow ProgramLogin, this is the only one that reconnects and
        /// retries once on communication errors and timeouts. pStError comes from the service on
        /// the retry as well.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataInput = (object[])pDataIN;
                object[] dataOutput;
                int iRespuesta = com.EjecutarSQL(dataInput, out dataOutput, out pStError);
                pDataOUT = dataOutput;
                return iRespuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The cast is repeated because the locals declared in the try are out of scope in
                // this catch.
                InicializaServer();
                object[] dataInput = (object[])pDataIN;
                object[] dataOutput;
                int iRespuesta = com.EjecutarSQL(dataInput, out dataOutput, out pStError);
                pDataOUT = dataOutput;
                return iRespuesta;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] dataInput = (object[])pDataIN;
                object[] dataOutput;
                int iRespuesta = com.EjecutarSQL(dataInput, out dataOutput, out pStError);
                pDataOUT = dataOutput;
                return iRespuesta;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Same shape as EjecutarSQL, but without a retry: communication errors and timeouts are
        /// reported with the Message text.
        /// </summary>
        public int EjecutaDelete(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] dataInput = (object[])pDataIn;
                object[] dataOutput;
                int iRespuesta = com.EjecutaDelete(dataInput, out dataOutput, out pStError);
                pDataOut = dataOutput;
                return iRespuesta;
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
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion Implementation IKNmRevac
        #region Another methods
        /// <summary>
        /// Must be called before any service method. InicializaServer also calls it on every
        /// reconnect, so the stored server and port decide the endpoint of each later channel.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new ServiceWrapper<ServiceReference.IKNmRevacWCF>(pStServidor, pStPuerto).Channel;
        }


        void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion Another methods

        /// <summary>
        /// Closes the channel when one exists. It relies on the proxy from Set_Appserver also
        /// implementing IClientChannel, as WCF channel proxies do.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // se valida si el canal quedó en estado de falla.
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                // A faulted channel is aborted because Close on a faulted WCF channel throws
                // instead of closing it.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }  
    }
    #endregion COM Implementation
}
