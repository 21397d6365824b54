using System;
using System.Net;
using System.Net.Sockets;
using KNmPlcosBD;
using PlcosServer;
using Xunit;

namespace KNmPlcosBD.Tests
{
	/// <summary>The stand-in server, hosted in the test process on a free loopback port.</summary>
	public class ServerFixture : IDisposable
	{
		public const string Service = "Plcos";
		public const string User = "admin";
		public const string Password = "secreto";
		public int Port = FreePort();
		public PlcosHost Host;

		public ServerFixture()
		{
			Host = PlcosHost.Open(Port, Service, User, Password);
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			Host.Close();
		}
	}

	public class KNmPlcosTests : IClassFixture<ServerFixture>
	{
		private ServerFixture server;

		public KNmPlcosTests(ServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void Set_Appserver_and_ProgramLogin_return_the_servers_answer()
		{
			object dataOut;
			string error;
			KNmPlcos other = new KNmPlcos();
			other.Set_Appserver("localhost:" + server.Port, ServerFixture.Service);
			Assert.Equal(0, other.ProgramLogin(new object[] { ServerFixture.User, ServerFixture.Password }, out dataOut, out error));
			Assert.Equal(new object[] { ServerFixture.User }, dataOut);
			Assert.Equal(1, other.ProgramLogin(new object[] { ServerFixture.User, "otra" }, out dataOut, out error));
			Assert.Equal("Usuario o clave incorrectos", error);
			other.Dispose();
		}
	}
}
