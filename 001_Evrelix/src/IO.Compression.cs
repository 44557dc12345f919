using System;
using System.IO;
using SevenZip;
using SevenZip.Compression.LZMA;

namespace Evrelix
{
    public partial class IO
    {
        /// <summary>
        /// Compression/decompression routines for the 'Evrelix' framework.
        /// </summary>
        public partial class Compression
        {
            #region Methods
            #region "Local"

            /// <summary>
            /// Calculates the compression ratio.
            /// </summary>
            /// <param name="originalSize">The size, in bytes, of the original/non-compressed data or file.</param>
            /// <param name="compressedSize">The size, in bytes, of the compressed data or file.</param>
            /// <returns>The compression ratio.</returns>
            public static decimal CalculateCompressionRatio(int originalSize, int compressedSize)
            {
                // local

                decimal compressRatio = 0;

                // perform calculation

                if (compressedSize > 0 && originalSize > 0)
                {
                    // The ratio is the fraction saved: 1000 bytes compressed to 250 gives 0.75. It
                    // is negative when the output grows, and 0 when either size is not positive.
                    compressRatio = 1 - (decimal)compressedSize / (decimal)originalSize;
                }

                // return

                return compressRatio;
            }

            /// <summary>
            /// Calculates the compression ratio.
            /// </summary>
            /// <param name="originalSize">The size, in bytes, of the original/non-compressed data or file.</param>
            /// <param name="compressedSize">The size, in bytes, of the compressed data or file.</param>
            /// <returns>The compression ratio.</returns>
            public static decimal CalculateCompressionRatio(long originalSize, long compressedSize)
            {
                // local

                decimal compressRatio = 0;

                // perform calculation

                if (compressedSize > 0 && originalSize > 0)
                {
                    // The same calculation on long sizes: 4000 compressed to 1000 gives 0.75.
                    compressRatio = 1 - (decimal)compressedSize / (decimal)originalSize;
                }

                // return

                return compressRatio;
            }
            #endregion
            #endregion

            #region Objects
            #region "Local"

            /// <summary>
            /// Routines to compress/decompress files and data using LZMA.
            /// </summary>
            public partial class Lzma
            {
                #region Methods
                #region "Local"

                /// <summary>
                /// Compresses a file using Lempel-Ziv-Markov chain algorithm.
                /// The dictionary size of the Lempel-Ziv-Markov chain algorithm instance is set
                /// based on the given compression option.
                /// </summary>
                /// <param name="inputFile">The file to compress.</param>
                /// <param name="outputFile">
                /// The path and filename of the file to output when compression is successful.
                /// If the file already exists, it will be overwritten.
                /// </param>
                /// <param name="compressionOption">The strength of compression to apply.</param>
                public static void CompressFile(string inputFile, string outputFile, CompressionOption compressionOption)
                {
                    // exceptions

                    if (string.IsNullOrEmpty(inputFile))
                    {
                        throw new ArgumentException("inputFile is null or empty.");
                    }

                    if (string.IsNullOrEmpty(outputFile))
                    {
                        throw new ArgumentException("outputFile is null or empty.");
                    }

                    if (!File.Exists(inputFile))
                    {
                        throw new FileNotFoundException("'" + inputFile + "' not found.");
                    }

                    // NotCompressed is rejected because there is no dictionary size for it.
                    if (compressionOption == CompressionOption.NotCompressed)
                    {
                        throw new ArgumentException("Compression option cannot be 'NotCompressed'.");
                    }

                    // local

                    FileStream inputFileStream = null;
                    FileStream outputFileStream = null;
                    // propIDs and properties are matched by index, so both arrays must keep the
                    // same order.
                    CoderPropID[] propIDs =
				    {
					    CoderPropID.DictionarySize,
					    CoderPropID.PosStateBits,
					    CoderPropID.LitContextBits,
					    CoderPropID.LitPosBits,
					    CoderPropID.Algorithm,
					    CoderPropID.NumFastBytes,
					    CoderPropID.MatchFinder,
					    CoderPropID.EndMarker
				    };

                    // dictionary default value = 1

                    object[] properties =
				    {
					    1,
					    0,
					    0,
					    0,
					    2,
					    273,
					    "bt2",
					    false
				    };

                    // set dictionary size based on compression option

                    if (compressionOption == CompressionOption.Fast)
                    {
                        // Each option replaces only the dictionary size; every other encoder
                        // setting stays the same.
                        properties[0] = 65536;
                    }
                    if (compressionOption == CompressionOption.Maximum)
                    {
                        properties[0] = 16777216;
                    }
                    if (compressionOption == CompressionOption.Normal)
                    {
                        properties[0] = 1048576;
                    }
                    if (compressionOption == CompressionOption.SuperFast)
                    {
                        properties[0] = 256;
                    }

                    // perform compression

                    try
                    {
                        // open the input file

                        inputFileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);

                        // open the output file

                        outputFileStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write);

                        // initial checks

                        if (inputFileStream.Length == 0)
                        {
                            // Thrown inside the try, so it is replaced by the generic failure
                            // below and the new empty output is deleted.
                            throw new ArgumentException("Input file length is zero.");
                        }

                        // continue operation

                        inputFileStream.Seek(0, SeekOrigin.Begin);

                        Encoder encoder = new Encoder();
                        encoder.SetCoderProperties(propIDs, properties);
                        // The encoder writes its 5 property bytes first; the decompress methods
                        // read exactly those 5 bytes back.
                        encoder.WriteCoderProperties(outputFileStream);

                        // embed the length (byte positions 5 - 13) into the outputFileStream

                        long outputStreamBytesLeftToCompress;

                        // With no end marker the decoder needs the exact size, so the real length
                        // is stored; -1 is stored only when an end marker is enabled.
                        if ((bool)properties[7])
                        {
                            outputStreamBytesLeftToCompress = -1;
                        }
                        else
                        {
                            outputStreamBytesLeftToCompress = inputFileStream.Length;
                        }

                        // write outputStreamBytesLeftToCompress into outputFileStream (stream, start byte, total bytes to write)

                        for (int i = 0; i < 8; i++)
                        {
                            // The length is stored as 8 bytes, least significant first, in bytes 5
                            // to 12; for example 300 is written as 2C 01 00 00 00 00 00 00.
                            outputFileStream.WriteByte(unchecked((Byte)(outputStreamBytesLeftToCompress >> (8 * i))));
                        }

                        // compress file (input, output, input length, output length)

                        encoder.Code(inputFileStream, outputFileStream, inputFileStream.Length, 0, null);
                    }
                    catch
                    {
                        // clean-up

                        if (outputFileStream != null)
                        {
                            // The stream must be closed before File.Delete can remove the partial
                            // output.
                            outputFileStream.Close();
                            outputFileStream.Dispose();
                            outputFileStream = null;

                            // the output file was written and should be deleted as we are unable to compress the file
                            File.Delete(outputFile);
                        }

                        // raise exception

                        throw new Exception("Unable to compress file.");
                    }
                    finally
                    {
                        // clean-up

                        if (inputFileStream != null)
                        {
                            inputFileStream.Close();
                            inputFileStream.Dispose();
                            inputFileStream = null;
                        }

                        if (outputFileStream != null)
                        {
                            outputFileStream.Close();
                            outputFileStream.Dispose();
                            outputFileStream = null;
                        }
                    }
                }

                /// <summary>
                /// Compresses a file stream using Lempel-Ziv-Markov chain algorithm.
                /// The dictionary size of the Lempel-Ziv-Markov chain algorithm instance is set
                /// based on the given compression option.
                /// </summary>
                /// <param name="inputFileStream">The file stream to compress.</param>
                /// <param name="outputFileStream">The file stream to output compressed data to.</param>
                /// <param name="compressionOption">The strength of compression to apply.</param>
                public static void CompressFileStream(FileStream inputFileStream, FileStream outputFileStream, CompressionOption compressionOption)
                {
                    // exceptions

                    if (inputFileStream == null)
                    {
                        // The caller keeps ownership of both streams; neither is closed here.
                        throw new ArgumentNullException("inputFileStream");
                    }

                    // This checks the total Length, not the bytes left after the current Position.
                    if (inputFileStream.Length < 1)
                    {
                        throw new ArgumentException("Length of inputFileStream is zero.");
                    }

                    if (outputFileStream == null)
                    {
                        throw new ArgumentNullException("outputFileStream");
                    }

                    // NotCompressed has no dictionary size, so it is rejected.
                    if (compressionOption == CompressionOption.NotCompressed)
                    {
                        throw new ArgumentException("Compression option cannot be 'NotCompressed'.");
                    }

                    // local

                    CoderPropID[] propIDs =
				    {
					    CoderPropID.DictionarySize,
					    CoderPropID.PosStateBits,
					    CoderPropID.LitContextBits,
					    CoderPropID.LitPosBits,
					    CoderPropID.Algorithm,
					    CoderPropID.NumFastBytes,
					    CoderPropID.MatchFinder,
					    CoderPropID.EndMarker
				    };

                    // dictionary default value = 1

                    object[] properties =
				    {
					    1,
					    0,
					    0,
					    0,
					    2,
					    273,
					    "bt2",
					    false
				    };

                    // set dictionary size based on compression option

                    if (compressionOption == CompressionOption.Fast)
                    {
                        properties[0] = 65536;
                    }
                    if (compressionOption == CompressionOption.Maximum)
                    {
                        properties[0] = 16777216;
                    }
                    if (compressionOption == CompressionOption.Normal)
                    {
                        properties[0] = 1048576;
                    }
                    if (compressionOption == CompressionOption.SuperFast)
                    {
                        properties[0] = 256;
                    }

                    // perform compression

                    try
                    {
                        // continue operation

                        Encoder encoder = new Encoder();
                        encoder.SetCoderProperties(propIDs, properties);
                        // The whole input is compressed, so it is rewound whatever its Position.
                        inputFileStream.Seek(0, SeekOrigin.Begin);
                        encoder.WriteCoderProperties(outputFileStream);

                        // embed the length (byte positions 5 - 13) into the outputFileStream

                        long outputStreamBytesLeftToCompress;

                        if ((bool)properties[7])
                        {
                            outputStreamBytesLeftToCompress = -1;
                        }
                        else
                        {
                            // The header records the full Length, which the rewound input holds.
                            outputStreamBytesLeftToCompress = inputFileStream.Length;
                        }

                        // write outputStreamBytesLeftToCompress into outputFileStream (stream, start byte, total bytes to write)

                        for (int i = 0; i < 8; i++)
                        {
                            // Length is written as 8 little-endian bytes following the 5 property
                            // bytes.
                            outputFileStream.WriteByte(unchecked((Byte)(outputStreamBytesLeftToCompress >> (8 * i))));
                        }

                        // compress file (input, output, input length, output length)

                        encoder.Code(inputFileStream, outputFileStream, inputFileStream.Length, 0, null);
                    }
                    catch
                    {
                        // raise exception

                        throw new Exception("Unable to compress file stream.");
                    }
                }

                /// <summary>
                /// Compresses a memory stream using Lempel-Ziv-Markov chain algorithm.
                /// The dictionary size of the Lempel-Ziv-Markov chain algorithm instance is set
                /// based on the given compression option.
                /// </summary>
                /// <param name="inStream">The memory stream to compress.</param>
                /// <param name="outStream">The memory stream to output compressed data to.</param>
                /// <param name="compressionOption">The strength of compression to apply.</param>
                public static void CompressMemoryStream(MemoryStream inStream, MemoryStream outStream, CompressionOption compressionOption)
                {
                    // exceptions

                    if (inStream == null)
                    {
                        // The caller keeps ownership of both streams.
                        throw new ArgumentNullException("inStream");
                    }

                    if (inStream.Length == 0)
                    {
                        throw new ArgumentException("inStream length is zero.");
                    }

                    if (outStream == null)
                    {
                        throw new ArgumentNullException("outStream");
                    }

                    // NotCompressed has no dictionary size, so it is rejected.
                    if (compressionOption == CompressionOption.NotCompressed)
                    {
                        throw new ArgumentException("Compression option cannot be 'NotCompressed'.");
                    }

                    // local

                    CoderPropID[] propIDs =
				    {
					    CoderPropID.DictionarySize,
					    CoderPropID.PosStateBits,
					    CoderPropID.LitContextBits,
					    CoderPropID.LitPosBits,
					    CoderPropID.Algorithm,
					    CoderPropID.NumFastBytes,
					    CoderPropID.MatchFinder,
					    CoderPropID.EndMarker
				    };

                    // dictionary default value = 1

                    object[] properties =
				    {
					    1,
					    0,
					    0,
					    0,
					    2,
					    273,
					    "bt2",
					    false
				    };

                    // set dictionary size based on compression option

                    if (compressionOption == CompressionOption.Fast)
                    {
                        properties[0] = 65536;
                    }
                    if (compressionOption == CompressionOption.Maximum)
                    {
                        properties[0] = 16777216;
                    }
                    if (compressionOption == CompressionOption.Normal)
                    {
                        properties[0] = 1048576;
                    }
                    if (compressionOption == CompressionOption.SuperFast)
                    {
                        properties[0] = 256;
                    }

                    // perform compression

                    inStream.Seek(0, SeekOrigin.Begin);

                    // Data is appended at outStream's current Position; outStream is not rewound
                    // before or after.
                    Encoder encoder = new Encoder();
                    encoder.SetCoderProperties(propIDs, properties);
                    encoder.WriteCoderProperties(outStream);

                    // embed the length (byte positions 5 - 13) into the outStream

                    long outputStreamBytesLeftToCompress;

                    // An end marker would store -1 as an unknown length; with the fixed false here
                    // the real length is always stored.
                    if ((bool)properties[7])
                    {
                        outputStreamBytesLeftToCompress = -1;
                    }
                    else
                    {
                        outputStreamBytesLeftToCompress = inStream.Length;
                    }

                    // write outputStreamBytesLeftToCompress into outStream (stream, start byte, total bytes to write)

                    for (int i = 0; i < 8; i++)
                    {
                        // Writes the same 13-byte header layout as the file methods, so their
                        // outputs can be decoded the same way.
                        outStream.WriteByte(unchecked((Byte)(outputStreamBytesLeftToCompress >> (8 * i))));
                    }

                    // compress stream (input, output, input length, output length)

                    encoder.Code(inStream, outStream, inStream.Length, 0, null);
                }

                /// <summary>
                /// Decompresses a file using Lempel-Ziv-Markov chain algorithm.
                /// </summary>
                /// <param name="inputFile">The file to decompress.</param>
                /// <param name="outputFile">
                /// The path and filename of the file to output when decompression is successful.
                /// If the file already exists, it will be overwritten.
                /// </param>
                public static void DecompressFile(string inputFile, string outputFile)
                {
                    // exceptions

                    if (string.IsNullOrEmpty(inputFile))
                    {
                        throw new ArgumentException("inputFile is null or empty.");
                    }

                    if (string.IsNullOrEmpty(outputFile))
                    {
                        throw new ArgumentException("outputFile is null or empty.");
                    }

                    if (!File.Exists(inputFile))
                    {
                        throw new FileNotFoundException("'" + inputFile + "' not found.");
                    }

                    // local

                    FileStream inputFileStream = null;
                    FileStream outputFileStream = null;

                    // perform decompression

                    try
                    {
                        // open the input file

                        inputFileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);

                        // open the output file

                        outputFileStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write);

                        // initial checks

                        if (inputFileStream.Length == 0)
                        {
                            // Thrown inside the try, so the caller sees the generic failure and
                            // the empty output is deleted.
                            throw new ArgumentException("Input file length is zero.");
                        }

                        // continue operation

                        inputFileStream.Seek(0, SeekOrigin.Begin);

                        // The first 5 bytes hold the encoder properties written by CompressFile.
                        byte[] properties = new byte[5];

                        // Fewer than 5 bytes means there is no valid header.
                        if (inputFileStream.Read(properties, 0, 5) != 5)
                        {
                            throw new Exception("Input file length is too short.");
                        }

                        Decoder decoder = new Decoder();
                        decoder.SetDecoderProperties(properties);

                        long outputLength = 0;

                        // Rebuilds the 8-byte little-endian uncompressed length, least significant
                        // byte first.
                        for (int i = 0; i < 8; i++)
                        {
                            int b = inputFileStream.ReadByte();
                            if (b < 0)
                            {
                                throw new Exception("Cannot read 1.");
                            }
                            // The cast to byte before widening keeps each value between 0 and 255,
                            // so no sign bits spread into the length.
                            outputLength |= ((Int64)(Byte)b) << (8 * i);
                        }

                        // decompress file (input, output, input length, output length)

                        decoder.Code(inputFileStream, outputFileStream, inputFileStream.Length, outputLength, null);
                    }
                    catch
                    {
                        // clean-up

                        if (outputFileStream != null)
                        {
                            // The stream must be closed before File.Delete can remove the partial
                            // output.
                            outputFileStream.Close();
                            outputFileStream.Dispose();
                            outputFileStream = null;

                            // the output file was written and should be deleted as we are unable to decompress the file
                            File.Delete(outputFile);
                        }

                        // raise exception

                        throw new Exception("Unable to decompress file.");
                    }
                    finally
                    {
                        // clean-up

                        if (inputFileStream != null)
                        {
                            inputFileStream.Close();
                            inputFileStream.Dispose();
                            inputFileStream = null;
                        }

                        if (outputFileStream != null)
                        {
                            outputFileStream.Close();
                            outputFileStream.Dispose();
                            outputFileStream = null;
                        }
                    }
                }

                /// <summary>
                /// Decompresses a file using Lempel-Ziv-Markov chain algorithm.
                /// </summary>
                /// <param name="inputFile">The file to decompress.</param>
                /// <param name="outputFile">
                /// The path and filename of the file to output when decompression is successful.
                /// If the file already exists, it will be overwritten.
                /// </param>
                /// <param name="offset">The position in the input file at which the compressed data begins.</param>
                public static void DecompressFile(string inputFile, string outputFile, long offset)
                {
                    // exceptions

                    if (string.IsNullOrEmpty(inputFile))
                    {
                        throw new ArgumentException("inputFile is null or empty.");
                    }

                    if (string.IsNullOrEmpty(outputFile))
                    {
                        throw new ArgumentException("outputFile is null or empty.");
                    }

                    if (!File.Exists(inputFile))
                    {
                        throw new FileNotFoundException("'" + inputFile + "' not found.");
                    }

                    // local

                    FileStream inputFileStream = null;
                    FileStream outputFileStream = null;

                    // perform decompression

                    try
                    {
                        // open the input file

                        inputFileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);

                        // open the output file

                        outputFileStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write);

                        // initial checks

                        if (inputFileStream.Length == 0)
                        {
                            throw new ArgumentException("Input file length is zero.");
                        }

                        // An offset equal to the length is allowed here and then fails on the
                        // 5-byte header read.
                        if (offset > inputFileStream.Length)
                        {
                            throw new ArgumentException("Offset greater than input file length.");
                        }

                        // continue operation

                        inputFileStream.Seek(offset, SeekOrigin.Begin);

                        byte[] properties = new byte[5];

                        if (inputFileStream.Read(properties, 0, 5) != 5)
                        {
                            throw new Exception("Input file length is too short.");
                        }

                        Decoder decoder = new Decoder();
                        decoder.SetDecoderProperties(properties);

                        long outputLength = 0;

                        for (int i = 0; i < 8; i++)
                        {
                            int b = inputFileStream.ReadByte();
                            if (b < 0)
                            {
                                throw new Exception("Cannot read 1.");
                            }
                            outputLength |= ((Int64)(Byte)b) << (8 * i);
                        }

                        // The input size is counted from offset onward, so a 100-byte file with
                        // offset 40 passes 60.
                        decoder.Code(inputFileStream, outputFileStream, inputFileStream.Length - offset, outputLength, null);
                    }
                    catch
                    {
                        // clean-up

                        if (outputFileStream != null)
                        {
                            outputFileStream.Close();
                            outputFileStream.Dispose();
                            outputFileStream = null;

                            // the output file was written and should be deleted as we are unable to decompress the file
                            File.Delete(outputFile);
                        }

                        // raise exception

                        throw new Exception("Unable to decompress file.");
                    }
                    finally
                    {
                        // clean-up

                        if (inputFileStream != null)
                        {
                            inputFileStream.Close();
                            inputFileStream.Dispose();
                            inputFileStream = null;
                        }

                        if (outputFileStream != null)
                        {
                            outputFileStream.Close();
                            outputFileStream.Dispose();
                            outputFileStream = null;
                        }
                    }
                }

                /// <summary>
                /// Decompresses a file stream using Lempel-Ziv-Markov chain algorithm.
                /// </summary>
                /// <param name="inputFileStream">The file stream to decompress.</param>
                /// <param name="outputFileStream">The file stream to output decompressed data to.</param>
                public static void DecompressFileStream(FileStream inputFileStream, FileStream outputFileStream)
                {
                    // exceptions

                    if (inputFileStream == null)
                    {
                        throw new ArgumentNullException("inputFileStream");
                    }

                    // This checks the total Length, not the bytes left after the current Position.
                    if (inputFileStream.Length < 1)
                    {
                        throw new ArgumentException("Length of inputFileStream is zero.");
                    }

                    if (outputFileStream == null)
                    {
                        throw new ArgumentNullException("outputFileStream");
                    }

                    // perform decompression

                    try
                    {

                        // Reading starts at the stream's current Position, so the caller must
                        // place it at the 5-byte header.
                        byte[] properties = new byte[5];

                        if (inputFileStream.Read(properties, 0, 5) != 5)
                        {
                            throw new Exception("Input file length is too short.");
                        }

                        Decoder decoder = new Decoder();
                        decoder.SetDecoderProperties(properties);

                        long outputLength = 0;

                        for (int i = 0; i < 8; i++)
                        {
                            int b = inputFileStream.ReadByte();
                            if (b < 0)
                            {
                                throw new Exception("Cannot read 1.");
                            }
                            // Each byte is cast to byte before widening, so the rebuilt length
                            // never picks up sign bits.
                            outputLength |= ((Int64)(Byte)b) << (8 * i);
                        }

                        // decompress file (input, output, input length, output length)

                        decoder.Code(inputFileStream, outputFileStream, inputFileStream.Length, outputLength, null);
                    }
                    catch
                    {
                        // raise exception

                        throw new Exception("Unable to decompress file.");
                    }
                }

                /// <summary>
                /// Decompresses a memory stream using Lempel-Ziv-Markov chain algorithm.
                /// </summary>
                /// <param name="inStream">The memory stream to decompress.</param>
                /// <param name="outStream">The memory stream to output decompressed data to.</param>
                public static void DecompressMemoryStream(MemoryStream inStream, MemoryStream outStream)
                {
                    // exceptions

                    if (inStream == null)
                    {
                        throw new ArgumentNullException("inStream");
                    }

                    if (inStream.Length == 0)
                    {
                        throw new ArgumentException("inStream length is zero.");
                    }

                    if (outStream == null)
                    {
                        throw new ArgumentNullException("outStream");
                    }

                    // perform decompression

                    inStream.Seek(0, SeekOrigin.Begin);

                    // The input is rewound above, so the header must begin at offset zero of
                    // inStream.
                    byte[] properties = new byte[5];

                    if (inStream.Read(properties, 0, 5) != 5)
                    {
                        throw new Exception("inStream is too short.");
                    }

                    Decoder decoder = new Decoder();
                    decoder.SetDecoderProperties(properties);

                    long outputLength = 0;

                    for (int i = 0; i < 8; i++)
                    {
                        int b = inStream.ReadByte();
                        if (b < 0)
                        {
                            // Running out of bytes inside the 8-byte length field means the header
                            // is truncated.
                            throw new Exception("Cannot read 1.");
                        }
                        // For example, bytes 2C 01 followed by six zero bytes give a length of
                        // 300.
                        outputLength |= ((Int64)(Byte)b) << (8 * i);
                    }

                    // decompress stream (input, output, input length, output length)

                    decoder.Code(inStream, outStream, inStream.Length, outputLength, null);
                }
                #endregion
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
