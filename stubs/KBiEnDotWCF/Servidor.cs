// Stand-in for the Kactus application server behind IKBiEnDotWCF: a WCF host over one
// in-memory SQLite database that computes each answer from what the client sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KactusDiscovery;
using KBiEnDotBD.ServiceReference;

namespace KBiEnDotWCF
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Servidor : IKBiEnDotWCF
	{
		#region Variables

		private static SqliteConnection conexion;
		private string usuario;
		private string empresa;

		#endregion

		#region Arranque
		public static void Main(string[] args)
		{
			string direccion = args.Length > 0 ? args[0] : "net.tcp://localhost:8091/KBiEnDotWCF";
			Abrir(direccion);
			Console.WriteLine("KBiEnDotWCF escuchando en " + direccion);
			Thread.Sleep(Timeout.Infinite);
		}

		public static ServiceHost Abrir(string direccion)
		{
			lock (typeof(Servidor))
			{
				if (conexion == null)
				{
					conexion = new SqliteConnection("Data Source=:memory:");
					conexion.Open();
					Ejecutar("create table programas(codigo, ruta); create table salidas(usuario, empresa, programa, fecha); create table rmt(usuario, datos)");
				}
			}
			ServiceHost host = new ServiceHost(typeof(Servidor));
			TiposConocidosBehavior.Aplicar(host.AddServiceEndpoint(typeof(IKBiEnDotWCF), new NetTcpBinding(SecurityMode.Transport), direccion));
			host.Open();
			// El WCF de Mono pierde la conexion que llega mientras arranca su ciclo de escucha.
			Thread.Sleep(1000);
			return host;
		}
		#endregion

		#region Metodos Privados
		private static SqliteCommand Comando(string sql, object[] parametros)
		{
			SqliteCommand comando = new SqliteCommand(sql, conexion);
			foreach (object valor in parametros ?? new object[0])
				comando.Parameters.Add(new SqliteParameter { Value = valor });
			return comando;
		}

		private static int Ejecutar(string sql, params object[] parametros)
		{
			lock (conexion)
				return Comando(sql, parametros).ExecuteNonQuery();
		}

		private static object[] Filas(string sql, object[] parametros, int maximo)
		{
			List<object> filas = new List<object>();
			lock (conexion)
			{
				using (SqliteDataReader lector = Comando(sql, parametros).ExecuteReader())
				{
					while (filas.Count != maximo && lector.Read())
					{
						object[] fila = new object[lector.FieldCount];
						lector.GetValues(fila);
						filas.Add(fila.Select(valor => valor is DBNull ? null : valor).ToArray());
					}
				}
			}
			return filas.ToArray();
		}

		private static object[] Columnas(string ProviderName)
		{
			return Filas("pragma table_info(" + ProviderName + ")", null, -1).Select(fila => ((object[])fila)[1]).ToArray();
		}

		private static string Marcas(int cantidad)
		{
			return string.Join(", ", Enumerable.Repeat("?", cantidad));
		}

		private void ValidarSesion()
		{
			if (usuario == null)
				throw new FaultException("Sesion no iniciada");
		}
		#endregion

		#region Implementacion IKBiEnDotWCF

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = new object[0];
			pStError = "";
			if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
			{
				pStError = "Usuario requerido";
				return 1;
			}
			usuario = Convert.ToString(pDataIN[0]);
			pDataOUT = new object[] { usuario };
			return 0;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			ValidarSesion();
			pDataOUT = new object[0];
			pStError = "";
			try
			{
				pDataOUT = Filas((string)pDataIN[0], pDataIN.Skip(1).ToArray(), -1);
				return 0;
			}
			catch (SqliteException ex)
			{
				pStError = ex.Message;
				return 1;
			}
		}

		public int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError)
		{
			ValidarSesion();
			pDataOut = new object[0];
			pStError = "";
			try
			{
				pDataOut = (object[])Filas("select " + FunctionName + "(" + Marcas(pDataIn.Length) + ")", pDataIn, 1)[0];
				return 0;
			}
			catch (SqliteException ex)
			{
				pStError = ex.Message;
				return 1;
			}
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			ValidarSesion();
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			ValidarSesion();
			empresa = Convert.ToString(pDataIN[0]);
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			ValidarSesion();
			if (string.IsNullOrEmpty(pStCodProg))
				throw new FaultException("Programa requerido");
			Ejecutar("insert into salidas values(?, ?, ?, ?)", usuario, empresa, pStCodProg, DateTime.Now);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			ValidarSesion();
			pDataOUT = pArrPrograma.Select(codigo => Filas("select ruta from programas where codigo = ?", new object[] { codigo }, 1).Select(fila => ((object[])fila)[0]).FirstOrDefault()).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			ValidarSesion();
			object[] fila = (object[])Filas("insert into rmt values(?, ?); select last_insert_rowid()", new object[] { usuario, string.Join(";", pDataIN) }, 1)[0];
			return Convert.ToInt32(fila[0]);
		}
		#endregion

		#region Implementacion Midas

		public object AS_GetProviderNames()
		{
			ValidarSesion();
			return string.Join(",", Filas("select name from sqlite_master where type = 'table'", null, -1).Select(fila => ((object[])fila)[0]));
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			ValidarSesion();
			object[] filas = Filas(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params, Count);
			RecsOut = filas.Length;
			return filas;
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			ValidarSesion();
			return Columnas(ProviderName);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			ValidarSesion();
			return Filas("select * from " + ProviderName + " where " + Columnas(ProviderName)[0] + " = ?", new object[] { Row }, 1).FirstOrDefault();
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			ValidarSesion();
			return Data;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			ValidarSesion();
			List<object> errores = new List<object>();
			foreach (object[] fila in (object[])Delta)
			{
				try
				{
					Ejecutar("insert into " + ProviderName + " values(" + Marcas(fila.Length) + ")", fila);
				}
				catch (SqliteException ex)
				{
					errores.Add(ex.Message);
				}
			}
			ErrorCount = errores.Count;
			return errores.Count == 0 ? null : errores.ToArray();
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			ValidarSesion();
			Params = Ejecutar(CommandText, Params as object[]);
		}
		#endregion
	}
}
