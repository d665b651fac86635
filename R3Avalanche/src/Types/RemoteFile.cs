/*
 * WCF message contract for streaming a file. The name and length travel as headers the receiver
 * must understand, and the stream is the only body member. Dispose closes the stream and clears
 * the field, so calling Dispose again does nothing.
 */
using System;
using System.IO;
using System.ServiceModel;
using R3.Avalanche.Server;

namespace R3.Avalanche.Types
{
    [MessageContract]
    public class RemoteFile : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public string FileName;
        [MessageHeader(MustUnderstand = true)]
        public long Length;
        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream;

        public RemoteFile()
        { }

        public RemoteFile(string fileName, long length, Stream fileByteStream)
        {
            this.FileName = fileName;
            this.Length = length;
            this.FileByteStream = fileByteStream;
        }

        public void Dispose()
        {
            if (FileByteStream != null)
            {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }

    }
}
