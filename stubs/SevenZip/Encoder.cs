// Stand-in for the 7-Zip LZMA SDK's SevenZip.Compression.LZMA.Encoder, which no registry serves
// under this name. It hands the compression to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// LZMA encoder: takes the dictionary size, fast bytes and end marker that its callers set.
    /// </summary>
    public class Encoder : ISetCoderProperties, IWriteCoderProperties
    {
        private int _dictionarySize = 1 << 20;
        private int _numFastBytes = 32;
        private bool _endMarker = false;

        public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
        {
            for (int i = 0; i < propIDs.Length; i++)
            {
                switch (propIDs[i])
                {
                    case CoderPropID.DictionarySize:
                        _dictionarySize = (int)properties[i];
                        break;
                    case CoderPropID.NumFastBytes:
                        _numFastBytes = (int)properties[i];
                        break;
                    case CoderPropID.EndMarker:
                        _endMarker = (bool)properties[i];
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the 5 LZMA property bytes that decode what Code produces.
        /// </summary>
        public void WriteCoderProperties(Stream outStream)
        {
            using (LzmaStream lzma = CreateStream(new MemoryStream()))
            {
                outStream.Write(lzma.Properties, 0, lzma.Properties.Length);
            }
        }

        /// <summary>
        /// Compresses inStream from its current position to its end into outStream.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            // The encoder flushes when it is disposed; the wrapper keeps outStream open for the caller.
            using (LzmaStream lzma = CreateStream(new KeepOpenStream(outStream)))
            {
                inStream.CopyTo(lzma);
            }
        }

        private LzmaStream CreateStream(Stream outStream)
        {
            return new LzmaStream(new LzmaEncoderProperties(_endMarker, _dictionarySize, _numFastBytes), false, outStream);
        }

        /// <summary>
        /// Passes writes through to a stream that outlives the encoder.
        /// </summary>
        private sealed class KeepOpenStream : Stream
        {
            private readonly Stream _inner;

            public KeepOpenStream(Stream inner) { _inner = inner; }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { _inner.Flush(); }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { _inner.Write(buffer, offset, count); }
        }
    }
}
