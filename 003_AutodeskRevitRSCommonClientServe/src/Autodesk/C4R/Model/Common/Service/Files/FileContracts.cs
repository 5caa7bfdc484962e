using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.ServiceModel;
using System.Xml.Serialization;


namespace Autodesk.C4R.Model.Common.Service.Files
{
    // Reads a file from service.
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "FileDownloadMessageStream", WrapperNamespace = "http://autodesk.com/files/2009/01",
        IsWrapped = true)]
    public class FileDownloadMessageStream : IDisposable
    {
        [MessageHeader(Namespace = "http://autodesk.com/files/2009/01")]
        public System.Collections.Generic.Dictionary<string, object> Attributes;

        [MessageHeader(Namespace = "http://autodesk.com/files/2009/01")]
        public string FileId;

        [MessageHeader(Namespace = "http://autodesk.com/files/2009/01")]
        public long StreamLength;

        [MessageBodyMember(Order = 0, Namespace = "http://autodesk.com/files/2009/01")]
        public System.IO.Stream Stream;

        public FileDownloadMessageStream() { }

        public FileDownloadMessageStream(
            System.Collections.Generic.Dictionary<string, object> Attributes,
            string FileId,
            long StreamLength,
            System.IO.Stream Stream)
        {
            this.Attributes = Attributes;
            this.FileId = FileId;
            this.StreamLength = StreamLength;
            this.Stream = Stream;
        }

        public void Dispose()
        {
            if (Stream != null)
            {
                Stream.Close();
                Stream = null;
            }
        }
    }

    [MessageContract]
    public class SynchronousFileUploadMessage
    {
        [MessageHeader]
        public string ApplicationId { get; set; }

        [MessageHeader]
        public string ScopingId { get; set; }

        [MessageHeader]
        public long ContentLength { get; set; }

        [MessageHeader]
        public Dictionary<string, object> Attributes { get; set; }

        [MessageBodyMember]
        public System.IO.Stream Stream { get; set; }

        public SynchronousFileUploadMessage()
        {
        }
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "SynchronousFileUploadResponseMessage", WrapperNamespace = "http://autodesk.com/files/2009/01",
        IsWrapped = true)]
    public class SynchronousFileUploadResponseMessage
    {
        [MessageHeader(Namespace = "http://autodesk.com/files/2009/01")]
        public string FileId;

        public SynchronousFileUploadResponseMessage() { }

        public SynchronousFileUploadResponseMessage(string FileId)
        {
            this.FileId = FileId;
        }
    }
}
