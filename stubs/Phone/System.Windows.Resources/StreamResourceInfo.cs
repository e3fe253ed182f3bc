// Stand-in for the phone SDK's System.Windows.Resources.StreamResourceInfo: a resource's stream.
using System;
using System.IO;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
