// Stand-in for the KactusDiscovery library, which no registry serves: ServiceWrapper<T> builds a
// real WCF channel to the application server. KnownTypesBehavior mends a fault of Mono's WCF for
// both ends (see README).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// valueA is the server's host and valueB its TCP port; the endpoint is
        /// net.tcp://valueA:valueB/ followed by the contract's name.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            KnownTypesBehavior.ApplyTo(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono hands no known types to the serializer of a synchronous operation, so an object[]
    /// sent where the contract says object fails. This behaviour gives the serializer the
    /// operation's own KnownTypes, which Mono fills from [ServiceKnownType].
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.KnownTypes);
        }

        /// <summary>Puts this behaviour in place of the default one on every operation.</summary>
        public static void ApplyTo(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
