// Stand-in for the 7-Zip LZMA SDK's SevenZip.Compression.LZMA.Decoder, which no registry serves
// under this name. It hands the decompression to SharpCompress's LZMA Decoder.
using System.IO;

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// LZMA decoder: reads the 5 property bytes, then decodes until outSize bytes are written.
    /// </summary>
    public class Decoder : ISetDecoderProperties
    {
        private readonly SharpCompress.Compressors.LZMA.Decoder _decoder = new SharpCompress.Compressors.LZMA.Decoder();

        public void SetDecoderProperties(byte[] properties)
        {
            _decoder.SetDecoderProperties(properties);
        }

        /// <summary>
        /// Decodes from inStream into outStream and stops after outSize bytes; inSize is not relied on.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            _decoder.Code(inStream, outStream, -1, outSize, null);
        }
    }
}
