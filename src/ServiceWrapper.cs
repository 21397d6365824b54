using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the session channel to the application server at net.tcp://{server}/{service},
	/// where server is host:port.
	/// </summary>
	public class ServiceWrapper<T>
	{
		private ChannelFactory<T> factory;

		public ServiceWrapper(string server, string service)
		{
			factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
				new EndpointAddress("net.tcp://" + server + "/" + service));
			OperationKnownTypesBehavior.ApplyTo(factory.Endpoint);
		}

		public T Channel
		{
			get { return factory.CreateChannel(); }
		}
	}

	/// <summary>
	/// Mono leaves out an operation's [ServiceKnownType] on synchronous operations, so an object[]
	/// inside an Object parameter or result fails to serialize. This serializer behavior passes the
	/// operation's own known types. The client and the server apply it to every operation.
	/// </summary>
	public class OperationKnownTypesBehavior : DataContractSerializerOperationBehavior
	{
		private OperationDescription operation;

		public OperationKnownTypesBehavior(OperationDescription operation) : base(operation)
		{
			this.operation = operation;
		}

		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			return new DataContractSerializer(type, name, ns, operation.KnownTypes);
		}

		public static void ApplyTo(ServiceEndpoint endpoint)
		{
			foreach (OperationDescription operation in endpoint.Contract.Operations)
			{
				operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				operation.Behaviors.Add(new OperationKnownTypesBehavior(operation));
			}
		}
	}
}
