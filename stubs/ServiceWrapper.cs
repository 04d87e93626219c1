// Stand-in for the KactusDiscovery library, which no registry serves: ServiceWrapper<T> builds a
// real WCF channel to the application server. KnownTypesBehavior and FaultingChannelProxy mend
// faults of Mono's WCF (see README).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<T>(binding,
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            KnownTypesBehavior.ApplyTo(factory.Endpoint.Contract);
            Channel = (T)new FaultingChannelProxy(typeof(T), factory.CreateChannel()).GetTransparentProxy();
        }
    }

    /// <summary>
    /// Mono's net.tcp channel neither faults nor throws a CommunicationException when its
    /// connection breaks: a reply lost to a closed connection is reported at once as a
    /// TimeoutException, and a send on it as an IOException. This proxy passes every call on to
    /// the real channel and reports those as WCF does: a CommunicationException, after which the
    /// channel is Faulted and Close throws.
    /// </summary>
    public class FaultingChannelProxy : RealProxy, IRemotingTypeInfo
    {
        private readonly object channel;
        private bool faulted;

        public FaultingChannelProxy(Type contract, object channel) : base(contract)
        {
            this.channel = channel;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type type, object o)
        {
            return type.IsInstanceOfType(channel);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            if (faulted && call.MethodName == "get_State")
            {
                return new ReturnMessage(CommunicationState.Faulted, null, 0, call.LogicalCallContext, call);
            }
            if (faulted && call.MethodName == "Close")
            {
                return new ReturnMessage(new CommunicationObjectFaultedException("The channel is faulted."), call);
            }
            object[] args = call.Args;
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                object result = call.MethodBase.Invoke(channel, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                Exception error = e.InnerException;
                if (error is IOException || (error is TimeoutException && watch.Elapsed < ((IContextChannel)channel).OperationTimeout))
                {
                    faulted = true;
                    error = new CommunicationException(error.Message, error);
                }
                return new ReturnMessage(error, call);
            }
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
