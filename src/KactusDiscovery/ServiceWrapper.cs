using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
	public class ServiceWrapper<T>
	{
		#region Variables

		private T channel;

		#endregion

		#region Constructor
		public ServiceWrapper(string servidor, string servicio)
		{
			ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
			TiposConocidosBehavior.Aplicar(fabrica.Endpoint);
			channel = fabrica.CreateChannel();
		}
		#endregion

		#region Propiedades
		public T Channel
		{
			get { return channel; }
		}
		#endregion
	}

	// El WCF de Mono no entrega a sus operaciones sincronas los ServiceKnownType declarados en el contrato.
	public class TiposConocidosBehavior : DataContractSerializerOperationBehavior
	{
		private OperationDescription operacion;

		public TiposConocidosBehavior(OperationDescription operacion) : base(operacion)
		{
			this.operacion = operacion;
		}

		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			// Whatever list the caller passes is ignored, and the KnownTypes held on the operation
			// description are used instead.
			return base.CreateSerializer(type, name, ns, operacion.KnownTypes);
		}

		public static void Aplicar(ServiceEndpoint endpoint)
		{
			foreach (OperationDescription operacion in endpoint.Contract.Operations)
			{
				operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				operacion.Behaviors.Add(new TiposConocidosBehavior(operacion));
			}
		}
	}
}
