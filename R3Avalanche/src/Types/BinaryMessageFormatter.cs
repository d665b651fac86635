/*
 * Replaces WCF's default body serialization on both the service and the client side. Each value is
 * turned into bytes by SmartSerialize and appended to one memory stream as a Base128
 * length-prefixed protobuf byte array. ContentStreamProvider then writes that stream as base64
 * content inside a MessageData element. On receipt, getBodyInnerContentStream pulls those bytes
 * back out and deserializeAnObject reads the records one at a time. Order is the contract:
 * requests carry only the parameters, while replies carry the result first and then the
 * parameters.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.IO;
using System.Xml;
using ProtoBuf;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    internal sealed class BinaryMessageFormatter : IDispatchMessageFormatter, IClientMessageFormatter
    {
        private DispatchOperation dispatchOperation;
        /// <summary>
        /// Set only by the client-side constructor; SerializeRequest reads its Action, which needs
        /// this to be non-null.
        /// </summary>
        private ClientOperation clientOperation;

        private const string ROOT = "MessageData";
        public BinaryMessageFormatter(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            this.dispatchOperation = dispatchOperation;
        }

        public BinaryMessageFormatter(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            this.clientOperation = clientOperation;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            using (var msBodyInnerContent = getBodyInnerContentStream(message))
            {
                // Fills exactly parameters.Length slots in order, one record each, so the sender
                // must have written the same number of records in the same order.
                for (int x = 0; x < parameters.Length; x++)
                {
                    var parameter = deserializeAnObject(msBodyInnerContent);
                    parameters[x] = parameter;
                }
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // Example: a call that returns r and has parameters p0 and p1 is written as r, p0, p1,
            // and DeserializeReply reads them back in that order.
            var stream = new MemoryStream();
            serializeAnObject(stream, result);
            for (int x = 0; x < parameters.Length; x++)
                serializeAnObject(stream, parameters[x]);
            // Rewinds so the body writer streams the records from the start; left at the end, the
            // message body would be empty.
            stream.Position = 0;

            return Message.CreateMessage(messageVersion, null, new ContentStreamProvider(stream, ROOT));
        }

        private static object deserializeAnObject(Stream inStream)
        {
            var value = Serializer.DeserializeWithLengthPrefix<byte[]>(inStream, PrefixStyle.Base128);
            return value.SmartDeserialize();
        }

        private static void serializeAnObject(Stream outStream, object value)
        {
            // The length prefix lets records sit back to back in one stream and be read back one
            // at a time without separators.
            Serializer.SerializeWithLengthPrefix(outStream, value.SmartSerialize(), PrefixStyle.Base128);
        }

        #region Request
        private static Message createMessage(MessageVersion messageVersion, string action, Stream contentStream, string tagName)
        {
            return Message.CreateMessage(messageVersion, action, new ContentStreamProvider(contentStream, tagName));
        }

        #endregion

        #region Reply

        public object DeserializeReply(Message message, object[] parameters)
        {
            using (var msBodyInnerContent = getBodyInnerContentStream(message))
            {
                var result = deserializeAnObject(msBodyInnerContent);

                for (int x = 0; x < parameters.Length; x++)
                {
                    var parameter = deserializeAnObject(msBodyInnerContent);
                    parameters[x] = parameter;
                }
                return result;
            }
        }

        public Message SerializeRequest(MessageVersion messageVersion, object[] parameters)
        {
            var stream = new MemoryStream();
            for (int x = 0; x < parameters.Length; x++)
                serializeAnObject(stream, parameters[x]);
            stream.Position = 0;

            // Requests carry the operation's action so the service can route them; the reply path
            // above passes a null action instead.
            return createMessage(messageVersion, clientOperation.Action, stream, ROOT);
        }
        #endregion

        /// <summary>
        /// Round-trips the body through binary XML to reach the MessageData element. Max quotas
        /// keep the reader's limits from rejecting large payloads. The returned stream wraps a
        /// fresh byte array, so it stays usable after the buffers here are disposed.
        /// </summary>
        private MemoryStream getBodyInnerContentStream(Message message)
        {
            using (var msMessage = new MemoryStream())
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(msMessage))
            {
                message.WriteBodyContents(writer);
                writer.Flush();
                msMessage.Position = 0;

                using (var reader = XmlDictionaryReader.CreateBinaryReader(msMessage, XmlDictionaryReaderQuotas.Max))
                {
                    // Positions on the first element, the MessageData wrapper, whose entire base64
                    // content is the concatenated records.
                    reader.MoveToStartElement();
                    return new MemoryStream(reader.ReadElementContentAsBase64())
                    {
                        Position = 0,
                    };
                }
            }
        }
    }
    
    sealed class ContentStreamProvider : BodyWriter, IStreamProvider
    {
        private readonly Stream _innerStream;
        private readonly string _tagName;

        public ContentStreamProvider(Stream stream, string tagName = null) : base(false)
        {
            _innerStream = stream;
            _tagName = tagName;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
		    if (!string.IsNullOrEmpty(_tagName)){
			    writer.WriteStartElement(_tagName);
		    }
            // WriteValue gets the stream through IStreamProvider.GetStream, writes it as base64,
            // and then passes it to ReleaseStream, which disposes it.
            writer.WriteValue(this);
		    if (!string.IsNullOrEmpty(_tagName)){
			    writer.WriteEndElement();
		    }
        }
        
        Stream IStreamProvider.GetStream()
        {
            return _innerStream;
        }


        void IStreamProvider.ReleaseStream(Stream stream)
        {
            if (stream != null)
                stream.Dispose();
        }
    }
}
