/*
 * Operation attribute that replaces WCF's data contract serializer behavior with one that wraps
 * every DataContractSerializer it creates in DebuggableDataContractSerializer. It does this on
 * both the client and the service side. The swap happens only when the operation already has a
 * DataContractSerializerOperationBehavior, so operations using other serializers are left
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.ServiceModel.Description;

namespace R3.Avalanche.WCF
{
    public class DebuggableSerializer : Attribute, IOperationBehavior
    {
        #region IOperationBehavior Members

        public void AddBindingParameters(OperationDescription description, System.ServiceModel.Channels.BindingParameterCollection parameters)
        {
            // INTENTIONALLY EMPTY
        }

        public void ApplyClientBehavior(OperationDescription description, System.ServiceModel.Dispatcher.ClientOperation proxy)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void ApplyDispatchBehavior(OperationDescription description, System.ServiceModel.Dispatcher.DispatchOperation dispatch)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void Validate(OperationDescription description)
        {
            // INTENTIONALLY EMPTY
        }

        /// <summary>
        /// Removing before adding keeps a single data contract behavior on the operation; the
        /// replacement is built from the same operation description.
        /// </summary>
        static void ReplaceDataContractSerializerOperationBehavior(OperationDescription description)
        {
            DataContractSerializerOperationBehavior dataContractBehavior =
                description.Behaviors.Find<DataContractSerializerOperationBehavior>();

            if (dataContractBehavior != null)
            {
                description.Behaviors.Remove(dataContractBehavior);
                description.Behaviors.Add(new DebuggableDataContractSerializerOperationBehavior(description));
            }
        }

        #endregion
    }

    public class DebuggableDataContractSerializerOperationBehavior : DataContractSerializerOperationBehavior
    {
        public DebuggableDataContractSerializerOperationBehavior(OperationDescription operationDescription) : base(operationDescription)
        {
        }

        /// <summary>
        /// Builds the standard serializer from the same arguments and hands it to the wrapper; the
        /// string-name overload below does the same, so only the wrapper adds behavior.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DebuggableDataContractSerializer(new DataContractSerializer(type, name, ns, knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DebuggableDataContractSerializer(new DataContractSerializer(type, name, ns, knownTypes));
        }
    }
}
