/*
 * Drives the KBiEnDot client against an in-process Servidor host over net.tcp and checks each
 * call's return codes, out values and exceptions with xUnit. The static constructor opens the host
 * and logs in one shared client, so the session user, the assigned company and every created table
 * carry over from test to test in the server's single in-memory SQLite database; each test
 * therefore uses its own table names. Sql asserts success and returns the rows, and TablaLenta
 * makes inserts slow enough to time the client out.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBiEnDotWCF;
using Xunit;

namespace KBiEnDotBD.Tests
{
	public class KBiEnDotTests
	{
		#region Variables

		private const string Direccion = "net.tcp://localhost:8191/KBiEnDotWCF";
		private static readonly KBiEnDot kbiendot;
		/// <summary>
		/// xUnit builds a new instance for each test, so this ref argument starts as null in every
		/// one.
		/// </summary>
		private object ownerData = null;

		#endregion

		#region Preparacion
		// Una sola sesion para todas las pruebas: el WCF de Mono pierde la conexion que llega mientras se cierra otra del mismo puerto.
		static KBiEnDotTests()
		{
			Servidor.Abrir(Direccion);
			kbiendot = Conectar("localhost:8191");
		}

		private static KBiEnDot Conectar(string servidor)
		{
			KBiEnDot cliente = new KBiEnDot();
			object datos;
			string error;
			cliente.Set_Appserver(servidor, "KBiEnDotWCF");
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out datos, out error));
			return cliente;
		}

		private static object[] Sql(params object[] sentencia)
		{
			object datos;
			string error;
			Assert.Equal(0, kbiendot.EjecutarSQL(sentencia, out datos, out error));
			return (object[])datos;
		}

		// Tabla cuyo insert tarda mas de lo que el canal espera la respuesta.
		private static void TablaLenta(string tabla)
		{
			Sql("create table " + tabla + "(id)");
			// The trigger counts a five-million-step recursive sequence on each insert, and the
			// client's OperationTimeout drops to 300 ms. An insert here therefore outlasts the
			// client's wait.
			Sql("create trigger " + tabla + "_lento after insert on " + tabla + " begin select count(*) from (with recursive c(x) as (select 1 union all select x + 1 from c where x < 5000000) select x from c); end");
			((IContextChannel)typeof(KBiEnDot).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kbiendot)).OperationTimeout = TimeSpan.FromMilliseconds(300);
		}
		#endregion

		[Fact]
		public void IngresaConUsuarioYRechazaUsuarioVacio()
		{
			object datos;
			string error;
			// A failed login leaves the session user unchanged. Logging in again as "ana" keeps
			// the shared session valid whatever order the tests run in.
			Assert.Equal(1, kbiendot.ProgramLogin(new object[] { "" }, out datos, out error));
			Assert.Equal("Usuario requerido", error);
			Assert.Equal(0, kbiendot.ProgramLogin(new object[] { "ana" }, out datos, out error));
			Assert.Equal(new object[] { "ana" }, datos);
		}

		[Fact]
		public void BuscaLaFechaDelServidor()
		{
			Assert.InRange(kbiendot.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void EjecutaSqlYDevuelveSusErrores()
		{
			Sql("create table sql_t(id, nombre)");
			Sql("insert into sql_t values(?, ?), (?, ?)", 1, "uno", 2, "dos");
			object[] filas = Sql("select nombre from sql_t where id > ? order by id", 0);
			Assert.Equal(new object[] { new object[] { "uno" }, new object[] { "dos" } }, filas);

			object datos;
			string error;
			Assert.Equal(1, kbiendot.EjecutarSQL(new object[] { "select * from no_existe" }, out datos, out error));
			Assert.Contains("no such table", error);

			TablaLenta("sql_lenta");
			// The client gives up and throws COMException, yet the next line expects the row to
			// exist, so the server finished the insert anyway.
			Assert.Throws<COMException>(() => kbiendot.EjecutarSQL(new object[] { "insert into sql_lenta values(1)" }, out datos, out error));
			Assert.Single(Sql("select * from sql_lenta"));
		}

		[Fact]
		public void EjecutaFuncionRemotaConArgumentos()
		{
			object datos;
			string error;
			// The server runs select substr(?, ?, ?). substr counts from 1, so start 2 and length
			// 3 of "kactus" give "act".
			Assert.Equal(0, kbiendot.ExecRemoteFunction("substr", new object[] { "kactus", 2, 3 }, out datos, out error));
			Assert.Equal(new object[] { "act" }, datos);
			Assert.Equal(1, kbiendot.ExecRemoteFunction("no_existe", new object[] { 1 }, out datos, out error));
			Assert.Contains("no_existe", error);
		}

		[Fact]
		public void GenericDevuelveLoEnviadoYMandaDBNullComoVacio()
		{
			object datos;
			Assert.Equal(2, kbiendot.Generic(new object[] { "a", 7 }, out datos));
			Assert.Equal(new object[] { "a", 7 }, datos);
			// A DBNull argument is expected to arrive as a one-element array holding "", so
			// Generic reports 1.
			Assert.Equal(1, kbiendot.Generic(DBNull.Value, out datos));
			Assert.Equal(new object[] { "" }, datos);
		}

		[Fact]
		public void ActualizaSalidasConUsuarioEmpresaYPrograma()
		{
			kbiendot.AsignaEmpresa(new object[] { "EMP1" });
			kbiendot.ActualizarSalidas("PRG_SALIDA");
			Assert.Equal(new object[] { new object[] { "ana", "EMP1" } }, Sql("select usuario, empresa from salidas where programa = 'PRG_SALIDA'"));
			COMException ex = Assert.Throws<COMException>(() => kbiendot.ActualizarSalidas(""));
			Assert.Contains("Programa requerido", ex.Message);
		}

		[Fact]
		public void BuscaLasRutasDeVariosProgramas()
		{
			Sql("insert into programas values('P1', 'c:/p1.exe'), ('P2', 'c:/p2.exe')");
			object datos;
			kbiendot.BuscarPathProgramaArreglo(new object[] { "P2", "PX", "P1" }, "", "", "ana", out datos);
			// Each code is looked up separately, so the output keeps input order and the unknown
			// PX gives null.
			Assert.Equal(new object[] { "c:/p2.exe", null, "c:/p1.exe" }, datos);
		}

		[Fact]
		public void GeneraRmt()
		{
			int id = kbiendot.GenerarRMT(new object[] { "a", 1 });
			Assert.Equal(new object[] { new object[] { "ana", "a;1" } }, Sql("select usuario, datos from rmt where rowid = ?", id));
		}

		[Fact]
		public void LeeUnProveedor()
		{
			Sql("create table clientes(id, nombre)");
			Sql("insert into clientes values(1, 'a'), (2, 'b'), (3, 'c')");
			Assert.Contains("clientes", ((string)kbiendot.AS_GetProviderNames()).Split(','));
			Assert.Equal(new object[] { "id", "nombre" }, kbiendot.AS_GetParams("clientes", ref ownerData));

			int recs;
			object parametros = DBNull.Value;
			// Count 2 stops the server's reader after two of the three rows. Count -1 below never
			// equals the row count, so all rows come back.
			Assert.Equal(2, ((object[])kbiendot.AS_GetRecords("clientes", 2, out recs, 0, null, ref parametros, ref ownerData)).Length);
			Assert.Equal(2, recs);
			parametros = new object[] { 2 };
			object filas = kbiendot.AS_GetRecords("clientes", -1, out recs, 0, "select nombre from clientes where id >= ?", ref parametros, ref ownerData);
			Assert.Equal(new object[] { new object[] { "b" }, new object[] { "c" } }, filas);
			Assert.Equal("", parametros);

			// Rows are matched on the first column, id. SQLite returns integers as Int64, hence
			// 3L, and an id with no row gives null.
			Assert.Equal(new object[] { 3L, "c" }, kbiendot.AS_RowRequest("clientes", 3, 0, ref ownerData));
			Assert.Null(kbiendot.AS_RowRequest("clientes", 9, 0, ref ownerData));
			Assert.Equal(new object[] { "" }, kbiendot.AS_DataRequest("clientes", DBNull.Value));
		}

		[Fact]
		public void AplicaActualizacionesYCuentaLosErrores()
		{
			Sql("create table pedidos(id primary key, total)");
			int errores;
			// No row fails, so the server returns null, and the client is expected to pass that on
			// as DBNull.Value.
			Assert.Equal(DBNull.Value, kbiendot.AS_ApplyUpdates("pedidos", new object[] { new object[] { 1, 10 }, new object[] { 2, 20 } }, -1, out errores, ref ownerData));
			Assert.Equal(0, errores);
			// Rows are inserted one at a time with no transaction, so row 3 stays while duplicate
			// key 1 fails: one error, three rows.
			object resultado = kbiendot.AS_ApplyUpdates("pedidos", new object[] { new object[] { 3, 30 }, new object[] { 1, 99 } }, -1, out errores, ref ownerData);
			Assert.Equal(1, errores);
			Assert.Single((object[])resultado);
			Assert.Equal(3, Sql("select * from pedidos").Length);

			TablaLenta("pedidos_lentos");
			Assert.Throws<COMException>(() => kbiendot.AS_ApplyUpdates("pedidos_lentos", new object[] { new object[] { 1 } }, -1, out errores, ref ownerData));
			Assert.Single(Sql("select * from pedidos_lentos"));
		}

		[Fact]
		public void EjecutaYDevuelveLasFilasCambiadas()
		{
			Sql("create table cuentas(id, saldo)");
			Sql("insert into cuentas values(1, 0), (2, 0), (3, 0)");
			object parametros = new object[] { 5, 2 };
			kbiendot.AS_Execute("cuentas", "update cuentas set saldo = ? where id >= ?", ref parametros, ref ownerData);
			// Params comes back as the affected-row count. Ids 2 and 3 match id >= 2, giving 2.
			Assert.Equal(2, parametros);
		}

		[Fact]
		public void ReconectaTrasPerderLaConexion()
		{
			const string otra = "net.tcp://localhost:8192/KBiEnDotWCF";
			ServiceHost host = Servidor.Abrir(otra);
			KBiEnDot cliente = Conectar("localhost:8192");
			host.Close();
			host = Servidor.Abrir(otra);
			object datos;
			string error;
			// After the restart, the first call fails on the old connection. The server faults
			// EjecutarSQL before ProgramLogin, so the 0 expected next requires the client to have
			// logged in on the new host.
			Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
			Assert.Equal(0, cliente.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
			host.Close();

			// With no host listening, login is expected to return 0 and still fill error.
			Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out datos, out error));
			Assert.NotEmpty(error);
		}

		[Fact]
		public void NoAtiendeDespuesDeDispose()
		{
			KBiEnDot cliente = Conectar("localhost:8191");
			cliente.Dispose();
			Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
		}
	}
}
