/*
 * Exposes a session-based WCF channel to COM clients. Each public method turns COM variants into
 * the object arrays the service contract expects, forwards the call over the channel held in com,
 * and reports most failures as a COMException. Set_Appserver must run first, since it builds the
 * channel and remembers the server and service, and ProgramLogin caches its input. When a call
 * fails with a CommunicationException, several methods call InicializaServer, which rebuilds the
 * channel from the saved values, replays the cached login, and then repeats the original call
 * once. Dispose closes or aborts whichever channel is current.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;

namespace KBiEnDotBD
{
	/// <summary>
	/// AutoDual generates a dual class interface, so COM clients can bind to these members early
	/// through the type library or late by name; the fixed GUID and ProgId are what COM uses to
	/// create the class.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("4DB3F317-25B2-475C-BDFF-8102849109AD")]
	[ComVisible(true)]
	[ProgId("KBiEnDotBD.KBiEnDot")]
	public class KBiEnDot : IKBiEnDot, Midas.IAppServer, IDisposable
	{
		#region Variables

		/// <summary>
		/// Null until Set_Appserver runs and replaced on each call to it; every forwarding method
		/// below calls through it, so they all depend on Set_Appserver having run first.
		/// </summary>
		private ServiceReference.IKBiEnDotWCF com;
		/// <summary>
		/// Spanish notice that the idle time was exceeded and the user must sign in again; it is
		/// appended after the exception's type name for timeouts and for some communication
		/// failures.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		/// <summary>
		/// g_data_in keeps the last ProgramLogin input so that InicializaServer can replay it;
		/// g_data_out and g_Txterror only receive the results of that replay.
		/// </summary>
		object g_data_in, g_data_out;
		string g_Txterror;

		/// <summary>
		/// Saved by Set_Appserver so that InicializaServer can rebuild the channel to the same
		/// endpoint.
		/// </summary>
		string g_servidor;
		string g_servicio;

		#endregion

		#region Constructor
		/// <summary>
		/// COM activation through the ProgId needs this public parameterless constructor; it does
		/// no setup, so the object cannot make calls until Set_Appserver has run.
		/// </summary>
		public KBiEnDot()
		{
		}
		#endregion

		#region Metodos Privados
		/// <summary>
		/// ProgramLogin reports communication and timeout failures by returning 0 instead of
		/// throwing, so only a return value of 1 makes this throw; with any other value the caller
		/// goes on to repeat its request on the new channel.
		/// </summary>
		private void InicializaServer()
		{
			this.Set_Appserver(g_servidor, g_servicio);
			if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
				throw new COMException(g_Txterror);
		}
		#endregion

		#region Metodos Publicos

		public void Set_Appserver(string pStServidor, string pStServicio)
		{
			g_servidor = pStServidor;
			g_servicio = pStServicio;

            // ServiceWrapper receives the server and service strings, and its Channel replaces com
            // for all later calls.
            com = new ServiceWrapper<ServiceReference.IKBiEnDotWCF>(pStServidor, pStServicio).Channel;
		}
		#endregion

		#region Metodos de Canal
		private void OnChannelFaulted(object sender, EventArgs e)
		{ }

		#endregion

		#region Implementacion Midas

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			// FaultException is caught before CommunicationException because WCF derives it from
			// CommunicationException; in the opposite order a service-side fault would take the
			// reconnect-and-retry path.
			try
			{
				object ObjToReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

				// A null result becomes DBNull.Value, which COM interop marshals as a null variant
				// instead of an empty one.
				if (ObjToReturn == null)
					return DBNull.Value;

				return ObjToReturn;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Reconnects and retries once. An exception from this retry is raised inside the
				// catch block, so the sibling handlers do not see it and it reaches the caller
				// unchanged.
				this.InicializaServer();
				object ObjToReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

				if (ObjToReturn == null)
					return DBNull.Value;

				return ObjToReturn;
			}
			catch (TimeoutException ex)
			{
				// A timeout rebuilds the channel for the next call but does not repeat this one;
				// the caller gets the type name followed directly by Message, for example
				// "System.TimeoutException" and then the notice, with no separator.
				this.InicializaServer();
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] arrData;

			// A null variant from COM arrives as DBNull and is sent as a one-element array holding
			// an empty string. Any other value must already be an object array, and because the
			// cast sits outside the try, a wrong type surfaces as InvalidCastException rather than
			// COMException.
			if (Data is DBNull)
			{
				arrData = new object[1];
				arrData[0] = "";
			}
			else
				arrData = (object[])Data;

			try
			{
				return com.AS_DataRequest(ProviderName, arrData);

			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return com.AS_DataRequest(ProviderName, arrData);
			}
			catch (TimeoutException ex)
			{
				// Unlike AS_ApplyUpdates, a timeout here does not rebuild the channel.
				throw new COMException(ex.GetType().FullName + Message);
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
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			object[] arrParams;

			// The contract types Params as object[], so the COM input is normalised first: a null
			// CommandText becomes "", DBNull becomes "", an object array passes through, and any
			// other single value is wrapped, for example 5 becomes {5} and DBNull becomes {""}.
			if (CommandText == null)
				CommandText = "";
			if (Params is DBNull)
				Params = "";

			if (Params is object[])
			{
				if (!(Params is DBNull))
				{
					arrParams = (object[])Params;
				}
				else
				{
					arrParams = new object[1];
					arrParams[0] = Params;
				}
			}
			else
			{
				arrParams = new object[1];
				arrParams[0] = Params;
			}

			try
			{
				object ObjToRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
				// Params is overwritten with "" after the call, so the caller does not get back
				// what the service wrote into arrParams; RecsOut and OwnerData are still returned.
				Params = "";
				return ObjToRet;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				object ObjToRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
				Params = "";
				return ObjToRet;
			}
			catch (TimeoutException)
			{
				// In this method a timeout also reconnects and repeats the request, the same as a
				// communication failure.
				this.InicializaServer();
				object ObjToRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
				Params = "";
				return ObjToRet;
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
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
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
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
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
				// This method does not reconnect: a communication failure is only reported as a
				// COMException with its message, and Params is forwarded without normalisation.
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);				
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		#endregion

		#region Implementacion IKBiEnDot

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// The input is cached before the cast and the call, so a later InicializaServer
				// replays exactly this login even if this attempt fails.
				g_data_in = p_data_in;
				object[] pDataIN = (object[])p_data_in;
				object[] pDataOut;
				int retVal = com.ProgramLogin(pDataIN, out pDataOut, out p_txtError);
				p_data_out = pDataOut;
				return retVal;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				// Communication and timeout failures are returned instead of thrown: the result is
				// 0, p_data_out holds the boxed integer 0, and p_txtError holds the exception
				// text.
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

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] arrPDataIN;

			// Uses the same DBNull handling as AS_DataRequest; none of this method's failures
			// trigger a reconnect.
			if (pDataIN is DBNull)
			{
				arrPDataIN = new object[1];
				arrPDataIN[0] = "";
			}
			else
				arrPDataIN = (object[])pDataIN;

			try
			{
				object[] pDataOut;
				int retVal = com.Generic(arrPDataIN, out pDataOut);
				pDataOUT = pDataOut;
				return retVal;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public DateTime BuscarFechaServidor()
		{
			try
			{
				// This method does not reconnect; its messages place two spaces between the
				// exception type name and the text.
				return com.BuscarFechaServidor();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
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
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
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
				// A value that is not an object array fails this cast inside the try and is
				// reported by the last handler under the InvalidCastException type name.
				object[] arrProg = (object[])pArrPrograma;
				object[] arrDataOut;
				com.BuscarPathProgramaArreglo(arrProg, pStParams, pStTipUsua, pStCodUsua, out arrDataOut);
				pDataOUT = arrDataOut;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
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
				object[] arrData = (object[])pDataIN;
				return com.GenerarRMT(arrData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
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
				object[] arrData = (object[])pDataIN;
				com.AsignaEmpresa(arrData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			object[] arrDataIN;
			object[] arrDataOut;
			int RetVal;
			try
			{
				arrDataIN = (object[])pDataIN;
			    RetVal = com.EjecutarSQL(arrDataIN, out arrDataOut, out pStError);
				pDataOUT = arrDataOut;
				return RetVal;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
                // The communication path rebuilds the channel, replays the login and sends the
                // request once more; the timeout path rebuilds the channel but reports the timeout
                // instead of retrying.
                InicializaServer();
				arrDataIN = (object[])pDataIN;
				RetVal = com.EjecutarSQL(arrDataIN, out arrDataOut, out pStError);
				pDataOUT = arrDataOut;
				return RetVal;
			}
			catch (TimeoutException ex)
			{     
                InicializaServer();
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError)
		{
			try
			{
				// Neither communication failures nor timeouts reconnect here; both become a
				// COMException carrying the notice.
				object[] arrDataIN = (object[])pDataIn;
				object[] arrDataOut;
				int RetVal = com.ExecRemoteFunction(FunctionName, arrDataIN, out arrDataOut, out pStError);
				pDataOut = arrDataOut;
				return RetVal;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}
		#endregion

		#region Miembros de IDisposable

		public void Dispose()
		{
			if (com != null)
			{
				// The service channel also implements IClientChannel. A faulted channel has to be
				// aborted because closing it would throw, while a healthy one is closed so its
				// session ends in an orderly way.
				IClientChannel channel = (IClientChannel)com;
				if (channel.State == CommunicationState.Faulted)
					channel.Abort();
				else
					channel.Close();
			}

		}


		#endregion

	}
}
