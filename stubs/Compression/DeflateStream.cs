// Stand-in for Unity.IO.Compression (Unity's port of System.IO.Compression): handed on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1,
    }

    public class DeflateStream : global::System.IO.Compression.DeflateStream
    {
        public DeflateStream(Stream stream, CompressionMode mode)
            : base(stream, (global::System.IO.Compression.CompressionMode)mode)
        {
        }
    }

    public class GZipStream : global::System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : base(stream, (global::System.IO.Compression.CompressionMode)mode)
        {
        }
    }
}
