/*
 * Opens a WCF session channel for contract T over net.tcp with security off, and replaces the
 * message formatter of each of its operations with KnownTypesFormatter. KnownTypesFormatter
 * serializes the wrapped body part by part, each with a DataContractSerializer that is given the
 * operation's known types. The same class is attached on the client and on the dispatch side, so
 * both ends read and write the same layout: wrapper element, then the return value (reply only),
 * then each body part in description order. Messages[0] is the request description and Messages[1]
 * the reply, and Position maps each part to its slot in the parameters array that WCF hands over.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Session channel of contract T to the application server at net.tcp://HOST:PORT/ followed by
    /// the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            // Must come before CreateChannel, since the factory applies the operation behaviors
            // when it builds the channel.
            KnownTypesFormatter.AddTo(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Mono's WCF formatter ignores an operation's known types, so an object[] passed as object
    /// fails to serialize. This formatter writes and reads each part of the wrapped body with the
    /// operation's known types; the client and the server both use it.
    /// </summary>
    public class KnownTypesFormatter : IOperationBehavior, IClientMessageFormatter, IDispatchMessageFormatter
    {
        readonly OperationDescription operation;
        /// <summary>The method's parameter count, and the positions of its inputs and its outputs.</summary>
        readonly int parameterCount;
        readonly int[] inputs, outputs;

        /// <summary>
        /// Inputs are every parameter not marked out, so ref parameters count; outputs are every
        /// by-ref parameter, out and ref alike. For AS_GetRecords(string, int, out int, int,
        /// string, ref object[], ref object), parameterCount is 7, inputs are {0,1,3,4,5,6} and
        /// outputs are {2,5,6}.
        /// </summary>
        public KnownTypesFormatter(OperationDescription operation)
        {
            this.operation = operation;
            ParameterInfo[] all = operation.SyncMethod.GetParameters();
            parameterCount = all.Length;
            inputs = Enumerable.Range(0, all.Length).Where(at => !all[at].IsOut).ToArray();
            outputs = Enumerable.Range(0, all.Length).Where(at => all[at].ParameterType.IsByRef).ToArray();
        }

        /// <summary>
        /// Run once per contract: the behaviors collection is keyed by type, so a second formatter
        /// for the same operation is refused.
        /// </summary>
        public static void AddTo(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
                operation.Behaviors.Add(new KnownTypesFormatter(operation));
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void Validate(OperationDescription operationDescription) { }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            clientOperation.Formatter = this;
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Formatter = this;
        }

        public Message SerializeRequest(MessageVersion version, object[] parameters)
        {
            return Write(version, operation.Messages[0], parameters, false, null);
        }

        public object DeserializeReply(Message message, object[] parameters)
        {
            return Read(message, operation.Messages[1], parameters, true);
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            Read(message, operation.Messages[0], parameters, false);
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result)
        {
            return Write(version, operation.Messages[1], parameters, true, result);
        }

        /// <summary>
        /// The lambda captures parameters and result and runs when the message body is written.
        /// Read must consume elements in exactly this order, because names are not used to locate
        /// parts.
        /// </summary>
        Message Write(MessageVersion version, MessageDescription description, object[] parameters, bool output, object result)
        {
            MessageBodyDescription body = description.Body;
            return Message.CreateMessage(version, description.Action, new Body(writer =>
            {
                writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
                // The return value is written only on a reply, and only when the operation returns
                // something other than void.
                if (output && Returns(body))
                    Serializer(body.ReturnValue).WriteObject(writer, result);
                for (int i = 0; i < body.Parts.Count; i++)
                    Serializer(body.Parts[i]).WriteObject(writer, parameters[Position(parameters, body.Parts[i], i, output)]);
                writer.WriteEndElement();
            }));
        }

        object Read(Message message, MessageDescription description, object[] parameters, bool output)
        {
            MessageBodyDescription body = description.Body;
            // A message's body can be read only once, and ReadStartElement throws if the wrapper's
            // name or namespace differs from the description.
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement(body.WrapperName, body.WrapperNamespace);
            // ReadObject with verifyObjectName false does not check element names, so each element
            // is bound to a part purely by its position.
            object result = output && Returns(body) ? Serializer(body.ReturnValue).ReadObject(reader, false) : null;
            for (int i = 0; i < body.Parts.Count; i++)
                parameters[Position(parameters, body.Parts[i], i, output)] = Serializer(body.Parts[i]).ReadObject(reader, false);
            return result;
        }

        static bool Returns(MessageBodyDescription body)
        {
            return body.ReturnValue != null && body.ReturnValue.Type != typeof(void);
        }

        DataContractSerializer Serializer(MessagePartDescription part)
        {
            // A new serializer is built for every part of every message; nothing is cached.
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, operation.KnownTypes);
        }

        /// <summary>
        /// Mono's client hands over all the method's parameters by position, its dispatcher the
        /// inputs or the outputs alone, in part order.
        /// </summary>
        int Position(object[] parameters, MessagePartDescription part, int i, bool output)
        {
            // When the array holds the whole method, part i is mapped through inputs or outputs.
            // For an AS_GetRecords reply, parts RecsOut, Params and OwnerData go to 2, 5 and 6. A
            // shorter array is indexed by the part's own Index. If a method has only inputs, or
            // only outputs, the lengths match, but that map is then 0..n-1, so both branches give
            // the same slot.
            if (parameters.Length != parameterCount) return part.Index;
            return output ? outputs[i] : inputs[i];
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            /// <summary>
            /// Passing true marks the body as buffered, so it may be written more than once.
            /// </summary>
            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
