/*
 * Decorates another XmlObjectSerializer and delegates every member to it. Failures while writing
 * the start or content of an object are logged with the graph's runtime type, and failures while
 * reading are logged with the reader's current element name. In both cases the exception is
 * rethrown unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using R3.Avalanche.Utils;

namespace R3.Avalanche.WCF
{
    /// <summary>
    /// Wraps the serializer of one operation and logs, with the type in question, every failure to
    /// write or read a message part before passing the exception on.
    /// </summary>
    public class DebuggableDataContractSerializer : XmlObjectSerializer
    {
        private readonly XmlObjectSerializer inner;

        public DebuggableDataContractSerializer(XmlObjectSerializer inner)
        {
            this.inner = inner;
        }

        public override void WriteStartObject(XmlDictionaryWriter writer, object graph)
        {
            run(graph, () => inner.WriteStartObject(writer, graph));
        }

        public override void WriteObjectContent(XmlDictionaryWriter writer, object graph)
        {
            run(graph, () => inner.WriteObjectContent(writer, graph));
        }

        public override void WriteEndObject(XmlDictionaryWriter writer)
        {
            // Writing the end element is not wrapped, so a failure here goes unlogged.
            inner.WriteEndObject(writer);
        }

        public override bool IsStartObject(XmlDictionaryReader reader)
        {
            return inner.IsStartObject(reader);
        }

        public override object ReadObject(XmlDictionaryReader reader, bool verifyObjectName)
        {
            try
            {
                return inner.ReadObject(reader, verifyObjectName);
            }
            catch (Exception ex)
            {
                // LocalName is read after the failure, so it names the element the reader stopped
                // on, which may lie inside the object being read.
                WcfLog.LogError(ex, "WCF: could not deserialize {0}", reader.LocalName);
                throw;
            }
        }

        private static void run(object graph, Action write)
        {
            try
            {
                write();
            }
            catch (Exception ex)
            {
                // A null graph is logged as the text "null" rather than throwing a second
                // exception inside the handler.
                WcfLog.LogError(ex, "WCF: could not serialize {0}", graph == null ? "null" : graph.GetType().FullName);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
