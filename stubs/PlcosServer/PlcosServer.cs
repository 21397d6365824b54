// Stand-in application server: a plain host of IPlcosService for trying and testing KNmPlcos.
// The real application server is not to be had here. Its answers are computed from what it
// receives: one in-memory store of items per provider, shared by all sessions; it runs no SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmPlcosBD.ServiceReference;

namespace PlcosServer
{
	public class PlcosHost : ServiceHost
	{
		public string User;
		public string Password;

		/// <summary>
		/// Opens the service at net.tcp://localhost:port/service; it accepts only user and password.
		/// </summary>
		public static PlcosHost Open(int port, string service, string user, string password)
		{
			PlcosHost host = new PlcosHost();
			host.User = user;
			host.Password = password;
			ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IPlcosService), new NetTcpBinding(SecurityMode.None),
				"net.tcp://localhost:" + port + "/" + service);
			OperationKnownTypesBehavior.ApplyTo(endpoint);
			host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
			host.Open();
			return host;
		}

		private PlcosHost() : base(typeof(PlcosService))
		{
		}

		static void Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.WriteLine("Uso: PlcosServer PUERTO SERVICIO USUARIO CLAVE");
				return;
			}
			PlcosHost host = Open(int.Parse(args[0]), args[1], args[2], args[3]);
			Console.WriteLine("Servidor en net.tcp://localhost:" + args[0] + "/" + args[1] + "; Enter para terminar");
			Console.ReadLine();
			host.Close();
		}
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	public class PlcosService : IPlcosService
	{
		private static Dictionary<string, List<object>> items = new Dictionary<string, List<object>>();
		private static Dictionary<string, object> parameters = new Dictionary<string, object>();
		private bool logged;
		private object empresa;

		private void Received(string call, params object[] args)
		{
			Console.WriteLine(call + "(" + string.Join(", ", args.Select(Show)) + ")");
			if (!logged)
				throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
		}

		private static string Show(object value)
		{
			object[] list = value as object[];
			return list == null ? Convert.ToString(value) : "{" + string.Join(", ", list.Select(Show)) + "}";
		}

		private static List<object> Items(string ProviderName)
		{
			List<object> list;
			if (!items.TryGetValue(ProviderName, out list))
				throw new FaultException("Proveedor desconocido: " + ProviderName);
			return list;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Received("AS_ApplyUpdates", ProviderName, Delta);
			lock (items)
			{
				if (!items.ContainsKey(ProviderName))
					items[ProviderName] = new List<object>();
				if (Delta is object[])
					items[ProviderName].AddRange((object[])Delta);
				else
					items[ProviderName].Add(Delta);
			}
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Received("AS_GetRecords", ProviderName, Count, CommandText, Params);
			if (CommandText == null)
				throw new FaultException("CommandText no puede ser nulo");
			lock (items)
			{
				List<object> list = Items(ProviderName);
				parameters[ProviderName] = Params;
				object[] records = (Count >= 0 ? list.Take(Count) : list).ToArray();
				RecsOut = records.Length;
				return records;
			}
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Received("AS_DataRequest", ProviderName, Data);
			return Data;
		}

		public object AS_GetProviderNames()
		{
			Received("AS_GetProviderNames");
			lock (items)
				return items.Keys.ToArray<object>();
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Received("AS_GetParams", ProviderName);
			lock (items)
			{
				object found;
				parameters.TryGetValue(ProviderName, out found);
				return found;
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Received("AS_RowRequest", ProviderName, Row, RequestType);
			lock (items)
				return Items(ProviderName).Contains(Row) ? Row : null;
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Received("AS_Execute", ProviderName, CommandText, Params);
			if (string.IsNullOrEmpty(CommandText))
				throw new FaultException("AS_Execute necesita un CommandText");
			lock (items)
				parameters[ProviderName] = Params;
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			PlcosHost host = (PlcosHost)OperationContext.Current.Host;
			Console.WriteLine("ProgramLogin(" + (pDataIN == null || pDataIN.Length == 0 ? "" : pDataIN[0]) + ")");
			logged = pDataIN != null && pDataIN.Length >= 2
				&& host.User.Equals(pDataIN[0]) && host.Password.Equals(pDataIN[1]);
			pDataOUT = logged ? new object[] { host.User } : new object[0];
			pStError = logged ? "" : "Usuario o clave incorrectos";
			return logged ? 0 : 1;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Received("Generic", (object)pDataIN);
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			Received("BuscarFechaServidor");
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Received("ActualizarSalidas", pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
			pDataOUT = pArrPrograma.Select(codigo => (object)(pStParams + "/" + codigo)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Received("GenerarRMT", (object)pDataIN);
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Received("AsignaEmpresa", (object)pDataIN);
			empresa = pDataIN[0];
			Console.WriteLine("Empresa de la sesión: " + empresa);
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Received("EjecutarSQL", (object)pDataIN);
			bool vacia = string.IsNullOrEmpty(Convert.ToString(pDataIN[0]));
			pDataOUT = vacia ? new object[0] : pDataIN;
			pStError = vacia ? "La sentencia SQL está vacía" : "";
			return vacia ? 1 : 0;
		}
	}
}
