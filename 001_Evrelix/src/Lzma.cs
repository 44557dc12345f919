/*
 * Decodes an LZMA stream held in memory, starting at a caller-given offset. It reads a 5-byte
 * decoder properties header, then an 8-byte little-endian uncompressed size, configures the
 * SevenZip decoder with both, and writes the decoded bytes into outStream.
 */
using System;
using System.IO;
using System.Text;
using SevenZip;

namespace Evrelix
{
	public partial class IO
	{
		public partial class Compression
		{
			/// <summary>
			/// This class represents the LZMA algorithim
			/// </summary>
			public partial class Lzma
			{
				#region Methods
				
				/// <summary>
				/// This method decompresses data encoded with an LZMA algorithim.
				/// </summary>
				/// <param name="inStream">Source data.</param>
				/// <param name="outStream">Decompressed data.</param>
				/// <param name="offset">Input position to start decompression from.</param>
				public static void DecompressMemoryStream(
					MemoryStream inStream,
					MemoryStream outStream,
					long offset)
				{
					if(inStream == null)
					{
						throw new ArgumentNullException("inStream");
					}

					if(inStream.Length == 0)
					{
						throw new ArgumentException("inStream length is zero.");
					}

					// An offset equal to the length passes here, but the properties read below
					// then finds no bytes and throws.
					if(offset > inStream.Length)
					{
						throw new ArgumentException("Offset greater than inStream length.");
					}

					if(outStream == null)
					{
						throw new ArgumentNullException("outStream");
					}

					// Seeks from the start, so offset counts from byte zero whatever the stream's
					// current position.
					inStream.Seek(offset, SeekOrigin.Begin);

					byte[] properties = new byte[5];

					if(inStream.Read(properties, 0, 5) != 5)
					{
						throw new Exception("inStream is too short.");
					}

					SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();

					decoder.SetDecoderProperties(properties);

					long outSize = 0;

					for(int i=0; i<8; i++)
					{
						int v = inStream.ReadByte();

						if(v < 0)
						{
							throw new Exception("Cannot read 1.");
						}

						// Byte i lands at bits 8*i, so bytes 00 10 00 00 00 00 00 00 give 0x1000 =
						// 4096.
						outSize |= ((long)(byte)v) << (8 * i);
					}

					// Decoding starts just after the 13 header bytes, with outSize as the expected
					// output length.
					decoder.Code(inStream, outStream, inStream.Length - offset, outSize, null);
				}

				#endregion
			}
		}
	}
}
