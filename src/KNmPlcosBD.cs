/*
 * Exposes a WCF service client to COM callers: KNmPlcos keeps one channel to IPlcosService and
 * forwards each COM call to it, casting COM variants to the Object[] shapes the contract expects
 * and turning .NET exceptions into COMException. Set_Appserver must run first, because every
 * method calls through the channel it creates. On a CommunicationException, several methods call
 * InicializaServer, which rebuilds the channel and logs in again using the server, service and
 * login data saved by earlier calls to Set_Appserver and ProgramLogin. They then repeat the
 * request once.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using KNmPlcosBD.ServiceReference;
using System.ServiceModel.Channels;

namespace KNmPlcosBD
{
	/// <summary>
	/// COM contract with a fixed GUID. Parameters are typed Object because COM variants arrive
	/// here; the class casts them to arrays before calling the service.
	/// </summary>
	[ComVisible(true),
	Guid("74665684-AC9E-4E5B-A3ED-20F6879A9198")]
	public interface IKNmPlcos
	{
		void Set_Appserver(String server, String service);
		/// <summary>
		/// Returns the server's result code, or 1 with the error's text when the call fails for lost
		/// connection or timeout. InicializaServer treats 1 as a failed login and reports p_txtError.
		/// </summary>
		int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
		/// <summary>
		/// The class replaces a DBNull input with a one-element array holding an empty string
		/// before calling the service.
		/// </summary>
		int Generic(Object pDataIN, out Object pDataOUT);
		System.DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);			
		void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
											out Object pDataOUT);
		int GenerarRMT(Object pDataIN);
		void AsignaEmpresa(Object pDataIN);
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}

	[ComVisible(true),
	ClassInterface(ClassInterfaceType.AutoDual),
	Guid("58F95EA2-ED85-40EE-B6F8-7921BA199F89"),
	ProgId("KNmPlcosBD.KNmPlcos")]
	public class KNmPlcos : IKNmPlcos, IAppServer, IDisposable
	{
		/// <summary>
		/// Null until Set_Appserver runs. The code casts it to IClientChannel so it can abort or
		/// close it.
		/// </summary>
		private IPlcosService com;
		/// <summary>
		/// Login input saved by ProgramLogin, so InicializaServer can log in again with the same
		/// data after the channel is rebuilt.
		/// </summary>
		private Object g_data_in;
		/// <summary>
		/// Receive the outputs of a re-login. g_Txterror becomes the COMException text when that
		/// re-login returns 1.
		/// </summary>
		private Object g_data_out;
		private string g_Txterror;
		/// <summary>
		/// Saved by Set_Appserver so InicializaServer can rebuild the channel to the same endpoint.
		/// </summary>
		private String g_server;
		private String g_service;
		/// <summary>
		/// Appended to the exception's type name for timeouts and some communication errors. The
		/// AS_ methods join them with no separator; the other methods put two spaces between them.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
				
		public KNmPlcos()
		{

		}

		/// <summary>
		/// Rebuilds the channel and repeats the login. If it throws, the caller's retry never runs.
		/// An exception from the retry itself leaves the calling catch block as is, since the other
		/// catch clauses of the same try do not cover code inside a catch block.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_server, g_service);
			// ProgramLogin turns communication and timeout errors into 1, so a server that is
			// still unreachable shows up here as a COMException carrying that error text.
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) {
				throw (new COMException(g_Txterror));
			}
		}

		/// <summary>
		/// Each call replaces the channel with a new one. The previous channel, often faulted by then,
		/// is aborted.
		/// </summary>
		public void Set_Appserver(String server, String service)
		{
			g_server = server;
			g_service = service;
			if (com != null)
				((IClientChannel)com).Abort();

            com = new ServiceWrapper<IPlcosService>(server, service).Channel;
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

        /// <summary>
        /// A faulted channel is aborted, because closing a faulted WCF channel throws. Any other
        /// state gets a normal Close.
        /// </summary>
        public void Dispose()
		{
			if(com != null)
			{
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
					((IClientChannel)com).Close();
			} 
		}

		#region IAppServer Members
		
		/// <summary>
		/// A null result is returned as DBNull.Value, which COM receives as a Null variant instead
		/// of an empty one.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
            Object result;
			try
			{
				result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				return (result == null) ? DBNull.Value : result;
			}
			catch (FaultException e)
			{
				// FaultException derives from CommunicationException, so it must be caught first.
				// Otherwise an error reported by the server would trigger a reconnect and a second
				// call. The server's message is passed through unchanged.
				throw (new COMException(e.Message));
			}
			catch (CommunicationException e)
			{
				// The connection was lost, so the code reconnects and sends the update once more.
				// A second failure is not caught here.
				InicializaServer();
				result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				return (result == null) ? DBNull.Value : result;
			}
			catch (TimeoutException e)
			{
				// The server may have applied the update already, so it is not sent again.
				throw (new COMException(e.GetType().FullName + this.Message));
			}
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
		}

		/// <summary>
		/// Normalizes the COM inputs before the call. A null CommandText becomes "". DBNull Params
		/// becomes "". Any value that is not an array is wrapped, since the contract takes
		/// Object[]. For example, Params = 5 is sent as {5}, and DBNull is sent as {""}.
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
#region validacionesCampos
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] objArrParams;
            if (Params is object[])
            {
                objArrParams = (object[])Params;
            }
            else
            {
                objArrParams = new object[1];
                objArrParams[0] = Params;
            }
#endregion validacionesCampos
            Object data_out;
			try
			{
				data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArrParams, ref OwnerData);
				// The caller gets back "" in Params, not the array as the server returned it.
				Params = "";
				return data_out;
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
            catch (CommunicationException e)
            {
                InicializaServer();
                data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArrParams, ref OwnerData);
                Params = "";
                return data_out;
            }
            catch (TimeoutException e)
            {
                // Unlike the other methods, a timeout here also reconnects and repeats the request
                // once, the same as a communication error.
                InicializaServer();
                data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArrParams, ref OwnerData);
                Params = "";
                return data_out;
            }
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
#region validacionesCampos
            object[] arrData;
            // Any non-DBNull Data is cast straight to object[]. A scalar fails the cast, and the
            // last catch reports it with the exception's type name. DBNull is sent as {""}.
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }
#endregion validacionesCampos
			try
			{
				return com.AS_DataRequest(ProviderName, arrData);
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + this.Message));
            }
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
		}

		/// <summary>
		/// Same pattern as AS_DataRequest: a lost connection reconnects and retries once, and a
		/// timeout is reported with Message.
		/// </summary>
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + this.Message));
            }
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + this.Message));
            }
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
		}
		
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + this.Message));
            }
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
		}

		/// <summary>
		/// No reconnect here. A communication error is reported with only its own message, and
		/// Params and OwnerData come back as the server set them.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
			catch (CommunicationException e)
			{
                throw (new COMException(e.Message));
            }
            catch (TimeoutException e)
            {
				throw (new COMException(e.GetType().FullName + this.Message));
			}
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
        }
        #endregion IAppServer Members

        #region Propios
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
		{
			try
			{
		        // The input is saved before the cast and the call, so InicializaServer can reuse
		        // it even if this login attempt fails.
		        g_data_in = p_data_in;
		        Object[] data_in = (Object[])(p_data_in);
                Object[] arrPDataOUT;

                int result = com.ProgramLogin(data_in, out arrPDataOUT, out p_txtError);
                p_data_out = arrPDataOUT;
                return result;
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
            catch (CommunicationException e)
            {
                // p_data_out receives the integer 0, not an array, when the login cannot reach the
                // server.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
				p_data_out = 0;
				p_txtError = e.Message;
				return 1;
			}
			catch (Exception e)
			{
				// Any other failure, such as a non-array p_data_in, is reported with its message
				// only, without the type name.
				throw (new COMException(e.Message));
            }
        }

        /// <summary>
        /// No reconnect in this method. Communication errors and timeouts both surface as the type
        /// name followed by Message.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
		 {
            Object[] data_in;
            if (pDataIN is DBNull)
            {
                data_in = new object[1];
                data_in[0] = "";
            }
            else
            {
                data_in = (Object[])(pDataIN);
            }
			try
			{
                Object[] arrPDataOUT;
                int result = com.Generic(data_in, out arrPDataOUT);

                pDataOUT = arrPDataOUT;
                return result;

            }
            catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + this.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + this.Message));
            }
            catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + e.Message));
			}
		} 

		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
			catch (CommunicationException e)
			{
                // From here on, the messages put two spaces between the exception's type name and
                // the text.
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + "  " + e.Message));
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				 com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
			catch (CommunicationException e)
			{
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
			catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + "  " + e.Message));
			}
		}
		
		public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, 
											out Object pDataOUT)
		{
			try
			{
				// The cast sits inside the try, so a non-array input is reported through the last
				// catch. pDataOUT is assigned only on success; every catch throws.
				Object[] data_in = (Object[])pArrPrograma;
                Object[] arrPDataOUT;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out arrPDataOUT);
                pDataOUT = arrPDataOUT;
			}
			catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
			catch (CommunicationException e)
			{
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + "  " + e.Message));
			}
        }

		public int GenerarRMT(Object pDataIN)
		 {
			 try
			 {
				// The cast is done inside the try, so a bad input becomes a COMException with the
				// type name.
				Object[] data_in = (Object[])(pDataIN);
				return com.GenerarRMT(data_in);
			 }
			 catch (FaultException e)
			 {
				throw (new COMException(e.Message));
			 }
			 catch (CommunicationException e)
			 {
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (Exception e)
			 {
				throw (new COMException(e.GetType().FullName + "  " + e.Message));
			 }
		} 

		public void AsignaEmpresa(Object pDataIN)
		 {
			 try
			 {
				Object[] data_in = (Object[])( pDataIN );
				com.AsignaEmpresa( data_in );
			 }
			 catch (FaultException e)
			 {
				throw (new COMException(e.Message));
			 }
			 catch (CommunicationException e)
			 {
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (Exception e)
			 {
				throw (new COMException(e.GetType().FullName + "  " + e.Message));
			 }
		} 

		/// <summary>
		/// Returns the server's result code with its output array and error text. A lost connection
		/// reconnects and runs the statement once more.
		/// </summary>
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				Object[] data_in = (Object[])pDataIN;
                Object[] arrPDataOUT;
                int result = com.EjecutarSQL(data_in, out arrPDataOUT, out pStError);
                pDataOUT = arrPDataOUT;
                return result;
            }
            catch (FaultException e)
			{
				throw (new COMException(e.Message));
			}
			catch (CommunicationException e)
			{
                InicializaServer();
		        // The input is cast again here, because the array declared in the try block is out
		        // of scope inside the catch.
		        Object[] data_in = (Object[])(pDataIN);
                Object[] data_out;
                int result = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return result;
            }
            catch (TimeoutException e)
            {
                // The server may have run the statement already, so it is not sent again.
                throw (new COMException(e.GetType().FullName + "  " + this.Message));
            }
            catch (Exception e)
			{
				throw (new COMException(e.GetType().FullName + "  " + e.Message));
			}
        }
        #endregion
    }
}
