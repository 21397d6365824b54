/*
 * Exercises KNmPlcos end to end against an in-process PlcosHost. The constructor picks a free
 * loopback port, opens a host there, points the client at it and logs in, so every test starts
 * with a logged-in session; Dispose closes the client, then the host. RestartServer drops the
 * server-side session, which lets tests check that the client logs in again and repeats the call,
 * or reports inactivity instead. The assertions check both what the server computed and how
 * KNmPlcos converts values in between: DBNull sent as empty, a null update result returned as
 * DBNull, and faults raised as COMException.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmPlcosBD;
using PlcosServer;
using Xunit;

namespace KNmPlcosBD.Tests
{
	/// <summary>
	/// Each test hosts the stand-in server on its own free loopback port and logs in through a new
	/// KNmPlcos. Mono's net.tcp listener can lose a connection that comes in right after another
	/// session on the same listener closed, so a test opens only one session per host.
	/// </summary>
	public class KNmPlcosTests : IDisposable
	{
		private const string Service = "Plcos";
		private const string User = "admin";
		private const string Password = "secreto";
		private int port;
		private PlcosHost host;
		private KNmPlcos plcos = new KNmPlcos();
		private object owner = null;

		public KNmPlcosTests()
		{
			// Port 0 lets the system choose a free port; the listener is stopped at once so the
			// host can bind that port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			host = PlcosHost.Open(port, Service, User, Password);
			plcos.Set_Appserver("localhost:" + port, Service);
			object dataOut;
			string error;
			// Logging in here is needed because every server operation except ProgramLogin faults
			// on a session that has not logged in.
			Assert.Equal(0, plcos.ProgramLogin(new object[] { User, Password }, out dataOut, out error));
		}

		/// <summary>Closes the host and opens a new one on the same address: the session is lost.</summary>
		private void RestartServer(string password)
		{
			host.Close();
			// The logged flag lives in the per-session service instance and is lost, but the
			// provider store is static, so stored items survive the restart.
			host = PlcosHost.Open(port, Service, User, password);
		}

		public void Dispose()
		{
			plcos.Dispose();
			host.Close();
		}

		[Fact]
		public void ProgramLogin_returns_the_servers_code_data_and_error()
		{
			object dataOut;
			string error;
			Assert.Equal(0, plcos.ProgramLogin(new object[] { User, Password }, out dataOut, out error));
			Assert.Equal(new object[] { User }, dataOut);
			// A refused login also sets the server session's logged flag to false.
			Assert.Equal(1, plcos.ProgramLogin(new object[] { User, "otra" }, out dataOut, out error));
			Assert.Equal("Usuario o clave incorrectos", error);
			RestartServer(Password);
			Assert.Equal(1, plcos.ProgramLogin(new object[] { User, Password }, out dataOut, out error));
		}

		[Fact]
		public void AS_ApplyUpdates_then_AS_GetRecords_and_AS_GetProviderNames()
		{
			int errorCount, recsOut;
			Assert.Equal(DBNull.Value, plcos.AS_ApplyUpdates("clientes", new object[] { "Ana", "Luis" }, 0, out errorCount, ref owner));
			Assert.Equal(0, errorCount);
			object parameters = DBNull.Value;
			// A negative Count makes the server skip Take, so every stored item comes back.
			Assert.Equal(new object[] { "Ana", "Luis" }, plcos.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref owner));
			Assert.Equal(2, recsOut);
			// Contains rather than Equal, because the static provider store is shared by every
			// test in the process.
			Assert.Contains("clientes", (object[])plcos.AS_GetProviderNames());
		}

		[Fact]
		public void AS_GetRecords_sends_null_CommandText_as_empty_wraps_Params_and_resets_them()
		{
			int errorCount, recsOut;
			plcos.AS_ApplyUpdates("params", new object[] { 1, 2 }, 0, out errorCount, ref owner);
			// In each case, the first element is the Params sent and the rest is what the server
			// then holds: DBNull becomes {""}, the scalar 5 becomes {5}, and the array {1, "b"} is
			// sent as it is.
			object[][] sent = { new object[] { DBNull.Value, "" }, new object[] { 5, 5 }, new object[] { new object[] { 1, "b" }, 1, "b" } };
			foreach (object[] caso in sent)
			{
				object parameters = caso[0];
				Assert.Equal(new object[] { 1, 2 }, plcos.AS_GetRecords("params", -1, out recsOut, 0, null, ref parameters, ref owner));
				Assert.Equal("", parameters);
				Assert.Equal(caso.Skip(1), (object[])plcos.AS_GetParams("params", ref owner));
			}
		}

		[Fact]
		public void AS_DataRequest_and_Generic_return_the_servers_answer_and_send_DBNull_as_empty()
		{
			object dataOut;
			Assert.Equal(new object[] { 1, "x" }, plcos.AS_DataRequest("clientes", new object[] { 1, "x" }));
			// The server echoes Data, so {""} shows that DBNull was sent as a one-element array
			// holding an empty string.
			Assert.Equal(new object[] { "" }, plcos.AS_DataRequest("clientes", DBNull.Value));
			Assert.Equal(3, plcos.Generic(new object[] { 1, 2, "x" }, out dataOut));
			Assert.Equal(new object[] { 1, 2, "x" }, dataOut);
			// Generic returns the array length, so 1 confirms the same DBNull conversion.
			Assert.Equal(1, plcos.Generic(DBNull.Value, out dataOut));
			Assert.Equal(new object[] { "" }, dataOut);
		}

		[Fact]
		public void AS_RowRequest_returns_the_row_only_when_the_provider_holds_it()
		{
			int errorCount;
			plcos.AS_ApplyUpdates("filas", new object[] { "a", "b" }, 0, out errorCount, ref owner);
			Assert.Equal("b", plcos.AS_RowRequest("filas", "b", 0, ref owner));
			// Here the server's null stays null, whereas the null from AS_ApplyUpdates came back
			// as DBNull.Value.
			Assert.Null(plcos.AS_RowRequest("filas", "z", 0, ref owner));
		}

		[Fact]
		public void AS_Execute_hands_its_Params_to_the_provider()
		{
			object parameters = new object[] { 7, "y" };
			plcos.AS_Execute("ejecutar", "UPDATE t SET c = 1", ref parameters, ref owner);
			Assert.Equal(new object[] { 7, "y" }, plcos.AS_GetParams("ejecutar", ref owner));
		}

		[Fact]
		public void BuscarFechaServidor_returns_the_servers_time()
		{
			// A two-minute window, because the server reads DateTime.Now on the same machine.
			Assert.InRange(plcos.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidas_and_AsignaEmpresa_reach_the_server()
		{
			// The in-process server prints each call to the console, so capturing Console.Out
			// proves that the calls arrived; the finally block restores the console even if a call
			// throws.
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try
			{
				plcos.ActualizarSalidas("P01");
				plcos.AsignaEmpresa(new object[] { 10, "Norte" });
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("ActualizarSalidas(P01)", printed.ToString());
			// AsignaEmpresa keeps the first element as the session's company and prints it.
			Assert.Contains("Empresa de la sesión: 10", printed.ToString());
		}

		[Fact]
		public void BuscarPathProgramaArreglo_returns_one_path_per_program()
		{
			object dataOut;
			plcos.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "/opt/programas", "A", User, out dataOut);
			// The server joins pStParams, "/" and each program code.
			Assert.Equal(new object[] { "/opt/programas/P01", "/opt/programas/P02" }, dataOut);
		}

		[Fact]
		public void GenerarRMT_returns_the_servers_count()
		{
			Assert.Equal(3, plcos.GenerarRMT(new object[] { "a", "b", "c" }));
		}

		[Fact]
		public void EjecutarSQL_returns_the_servers_code_data_and_error()
		{
			object dataOut;
			string error;
			Assert.Equal(0, plcos.EjecutarSQL(new object[] { "SELECT 1", 2 }, out dataOut, out error));
			Assert.Equal(new object[] { "SELECT 1", 2 }, dataOut);
			// An empty first element counts as an empty statement: code 1, no data and the error
			// text.
			Assert.Equal(1, plcos.EjecutarSQL(new object[] { "" }, out dataOut, out error));
			Assert.Equal("La sentencia SQL está vacía", error);
		}

		[Fact]
		public void Dispose_closes_the_channel()
		{
			plcos.Dispose();
			// After Dispose, the failure surfaces as a COMException whose message names
			// ObjectDisposedException.
			COMException e = Assert.Throws<COMException>(() => plcos.BuscarFechaServidor());
			Assert.Contains("ObjectDisposedException", e.Message);
		}

		[Fact]
		public void A_lost_connection_logs_in_again_and_repeats_the_call_unless_the_login_is_refused()
		{
			int errorCount, recsOut;
			plcos.AS_ApplyUpdates("reconexion", new object[] { "r" }, 0, out errorCount, ref owner);
			// The restart loses the session; the client logs in again and repeats the call, and
			// the static store still holds "r".
			RestartServer(Password);
			object parameters = "";
			Assert.Equal(new object[] { "r" }, plcos.AS_GetRecords("reconexion", -1, out recsOut, 0, "", ref parameters, ref owner));
			// The new host accepts only "otra", so the automatic re-login with the client's stored
			// password is refused, and its error text becomes the exception message.
			RestartServer("otra");
			COMException e = Assert.Throws<COMException>(() => plcos.AS_GetRecords("reconexion", -1, out recsOut, 0, "", ref parameters, ref owner));
			Assert.Equal("Usuario o clave incorrectos", e.Message);
		}

		[Fact]
		public void A_server_fault_is_not_retried_and_a_call_that_does_not_retry_reports_the_inactivity()
		{
			object dataOut, parameters = "";
			string error;
			int recsOut, errorCount;
			plcos.ProgramLogin(new object[] { User, "otra" }, out dataOut, out error);
			// The failed login left the session not logged in; the server's fault is raised at
			// once with the fault's own text.
			COMException e = Assert.Throws<COMException>(() => plcos.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref parameters, ref owner));
			Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", e.Message);
			// A timed out update or statement may have been applied, so it is reported, not repeated.
			Action[] calls = { () => plcos.BuscarFechaServidor(), () => plcos.AS_ApplyUpdates("inactividad", "x", 0, out errorCount, ref owner),
				() => plcos.EjecutarSQL(new object[] { "DELETE FROM clientes" }, out dataOut, out error) };
			foreach (Action call in calls)
			{
				// A fresh restart before each call, so each call meets a lost session.
				RestartServer(Password);
				e = Assert.Throws<COMException>(call);
				Assert.Contains("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
				// The failed call leaves the client without a session, so the test points it at
				// the server and logs in again before the next case.
				plcos.Set_Appserver("localhost:" + port, Service);
				plcos.ProgramLogin(new object[] { User, Password }, out dataOut, out error);
			}
		}
	}
}
