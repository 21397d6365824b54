// The desktop client's part: create KNmPlcos, connect, log in, call, print, dispose.
using System;
using System.Linq;
using KNmPlcosBD;

namespace Example
{
	class Program
	{
		/// <summary>
		/// Nested object arrays print recursively inside braces, e.g. {Ana, {1, b}}; any other
		/// value goes through Convert.ToString, so null prints as an empty string.
		/// </summary>
		static string Show(object value)
		{
			object[] list = value as object[];
			return list == null ? Convert.ToString(value) : "{" + string.Join(", ", list.Select(Show)) + "}";
		}

		static int Main(string[] args)
		{
			// Exit codes: 2 for wrong usage, 1 for a refused login, 0 for success.
			if (args.Length < 4)
			{
				Console.WriteLine("Uso: Example SERVIDOR SERVICIO USUARIO CLAVE [SQL]");
				return 2;
			}
			KNmPlcos plcos = new KNmPlcos();
			try
			{
				// The server address must be set before ProgramLogin, since the login travels over
				// the channel to that address.
				plcos.Set_Appserver(args[0], args[1]);
				object dataOut;
				string error;
				int code = plcos.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
				Console.WriteLine("ProgramLogin: " + code + " " + Show(dataOut) + " " + error);
				if (code != 0)
					return 1;

				// The same owner variable is passed by ref to each provider call.
				object owner = null;
				int errorCount;
				plcos.AS_ApplyUpdates("clientes", new object[] { "Ana", "Luis" }, 0, out errorCount, ref owner);
				Console.WriteLine("AS_ApplyUpdates: ErrorCount " + errorCount);

				int recsOut;
				object parameters = DBNull.Value;
				// A null CommandText is accepted here; the tests show KNmPlcos sends it to the
				// server as empty text and leaves the ref Params as an empty string afterwards.
				object records = plcos.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref owner);
				Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));
				Console.WriteLine("AS_GetProviderNames: " + Show(plcos.AS_GetProviderNames()));
				Console.WriteLine("BuscarFechaServidor: " + plcos.BuscarFechaServidor());

				string sql = args.Length > 4 ? args[4] : "SELECT * FROM clientes";
				code = plcos.EjecutarSQL(new object[] { sql }, out dataOut, out error);
				Console.WriteLine("EjecutarSQL: " + code + " " + Show(dataOut) + " " + error);
				return 0;
			}
			finally
			{
				// Runs on every exit after the KNmPlcos exists, including the early return 1 and
				// any exception.
				plcos.Dispose();
			}
		}
	}
}
