/*
 * Checks the LZMA helpers by compressing generated data, decompressing it again and comparing the
 * bytes with the input, through file paths, file streams and memory streams. Sample supplies
 * deterministic, partly repetitive data, so compression must both shrink it and restore it
 * exactly; the gallery tests reuse it for file contents of known size. Interoperability is checked
 * against the external xz tool, in its lzma format, in both directions. Further tests cover
 * reading after a leading header, the ratio calculation, and failure on truncated input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;
using Lzma = Evrelix.IO.Compression.Lzma;
using CompressionOption = Evrelix.IO.Compression.CompressionOption;

namespace Evrelix.Tests
{
    public class CompressionTests
    {
        /// <summary>
        /// A fixed seed of 7 makes the bytes the same on every run. In each block of 97 positions
        /// the first 60 are letters cycling from a to m and the other 37 are random: i = 0 gives a,
        /// i = 60 is random, and i = 97 gives 'a' + 97 % 13 = g.
        /// </summary>
        internal static byte[] Sample(int length)
        {
            byte[] data = new byte[length];
            Random random = new Random(7);
            for (int i = 0; i < length; i++)
            {
                data[i] = (byte)(i % 97 < 60 ? 'a' + i % 13 : random.Next(256));
            }
            return data;
        }

        [Theory]
        [InlineData(CompressionOption.SuperFast)]
        [InlineData(CompressionOption.Fast)]
        [InlineData(CompressionOption.Normal)]
        [InlineData(CompressionOption.Maximum)]
        public void CompressAndDecompressFile(CompressionOption option)
        {
            string folder = TestFiles.Folder();
            byte[] data = Sample(100000);
            File.WriteAllBytes(Path.Combine(folder, "in.bin"), data);

            Lzma.CompressFile(Path.Combine(folder, "in.bin"), Path.Combine(folder, "in.lzma"), option);
            Lzma.DecompressFile(Path.Combine(folder, "in.lzma"), Path.Combine(folder, "out.bin"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "out.bin")));
            // The compressed file must also be smaller than the 100000 input bytes, at every
            // option.
            Assert.True(new FileInfo(Path.Combine(folder, "in.lzma")).Length < data.Length);

            // Data that starts after a header.
            byte[] header = Encoding.ASCII.GetBytes("HEADER");
            byte[] packed = File.ReadAllBytes(Path.Combine(folder, "in.lzma"));
            using (FileStream withHeader = File.Create(Path.Combine(folder, "header.lzma")))
            {
                withHeader.Write(header, 0, header.Length);
                withHeader.Write(packed, 0, packed.Length);
            }
            // The last argument skips that many leading bytes, here the six of HEADER, before the
            // LZMA data is read.
            Lzma.DecompressFile(Path.Combine(folder, "header.lzma"), Path.Combine(folder, "offset.bin"), header.Length);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "offset.bin")));
        }

        [Fact]
        public void FilesMatchTheLzmaFormat()
        {
            string folder = TestFiles.Folder();
            byte[] data = Sample(5000);
            File.WriteAllBytes(Path.Combine(folder, "a.bin"), data);
            Lzma.CompressFile(Path.Combine(folder, "a.bin"), Path.Combine(folder, "a.lzma"), CompressionOption.Normal);
            // The helper's output must decode with xz, and xz's output must decode with the
            // helper.
            Assert.Equal(data, Xz("--format=lzma -d -c", Path.Combine(folder, "a.lzma")));

            File.WriteAllBytes(Path.Combine(folder, "b.lzma"), Xz("--format=lzma -z -c", Path.Combine(folder, "a.bin")));
            Lzma.DecompressFile(Path.Combine(folder, "b.lzma"), Path.Combine(folder, "b.bin"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "b.bin")));
        }

        private static byte[] Xz(string arguments, string file)
        {
            // Runs xz with the given arguments and the quoted file name, so xz must be on the
            // PATH; it writes its result to standard output.
            ProcessStartInfo info = new ProcessStartInfo("xz", arguments + " \"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            using (MemoryStream output = new MemoryStream())
            {
                // Standard output is drained before WaitForExit, so the child never blocks on a
                // full pipe while the test waits for it to end.
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                // A non-zero exit code fails the test before any output is returned.
                Assert.Equal(0, process.ExitCode);
                return output.ToArray();
            }
        }

        [Fact]
        public void CompressAndDecompressStreams()
        {
            string folder = TestFiles.Folder();
            byte[] data = Sample(20000);
            File.WriteAllBytes(Path.Combine(folder, "in.bin"), data);

            using (FileStream input = File.OpenRead(Path.Combine(folder, "in.bin")))
            using (FileStream output = File.Create(Path.Combine(folder, "in.lzma")))
            {
                // An input already partly read is still compressed whole.
                input.ReadByte();
                // After ReadByte the position is 1, yet the check below expects all 20000 bytes
                // back, so compression does not start from the stream's current position.
                Lzma.CompressFileStream(input, output, CompressionOption.Fast);
            }
            using (FileStream input = File.OpenRead(Path.Combine(folder, "in.lzma")))
            using (FileStream output = File.Create(Path.Combine(folder, "out.bin")))
            {
                Lzma.DecompressFileStream(input, output);
            }
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "out.bin")));

            MemoryStream packed = new MemoryStream();
            Lzma.CompressMemoryStream(new MemoryStream(data), packed, CompressionOption.Maximum);
            MemoryStream unpacked = new MemoryStream();
            // packed is not rewound after compression, so the test expects decompression not to
            // depend on where the caller left the stream.
            Lzma.DecompressMemoryStream(packed, unpacked);
            Assert.Equal(data, unpacked.ToArray());

            MemoryStream withHeader = new MemoryStream();
            withHeader.Write(new byte[] { 1, 2, 3 }, 0, 3);
            // WriteTo copies the whole buffer of packed, whatever its position, after the three
            // header bytes. The offset argument of 3 then skips those bytes.
            packed.WriteTo(withHeader);
            MemoryStream fromOffset = new MemoryStream();
            Lzma.DecompressMemoryStream(withHeader, fromOffset, 3);
            Assert.Equal(data, fromOffset.ToArray());
        }

        [Fact]
        public void CompressionRatio()
        {
            // The ratio matches 1 - compressed / original: 1 - 250/1000 = 0.75, and the long
            // overload gives the same for 4000 and 1000. A larger output gives 1 - 200/100 = -1,
            // and an original of zero gives 0 instead of dividing.
            Assert.Equal(0.75M, IO.Compression.CalculateCompressionRatio(1000, 250));
            Assert.Equal(0.75M, IO.Compression.CalculateCompressionRatio(4000L, 1000L));
            Assert.Equal(-1M, IO.Compression.CalculateCompressionRatio(100, 200));
            Assert.Equal(0M, IO.Compression.CalculateCompressionRatio(0, 200));
        }

        [Fact]
        public void CorruptInputFailsAndLeavesNoOutput()
        {
            string folder = TestFiles.Folder();
            File.WriteAllBytes(Path.Combine(folder, "in.bin"), Sample(5000));
            Lzma.CompressFile(Path.Combine(folder, "in.bin"), Path.Combine(folder, "in.lzma"), CompressionOption.Normal);
            byte[] packed = File.ReadAllBytes(Path.Combine(folder, "in.lzma"));
            // Keeping only the first half cuts the LZMA stream in the middle of its data.
            Array.Resize(ref packed, packed.Length / 2);
            File.WriteAllBytes(Path.Combine(folder, "cut.lzma"), packed);

            // Assert.Throws checks the exact type, so the failure must surface as System.Exception
            // itself, and no partial out.bin may remain.
            Assert.Throws<Exception>(() => Lzma.DecompressFile(Path.Combine(folder, "cut.lzma"), Path.Combine(folder, "out.bin")));
            Assert.False(File.Exists(Path.Combine(folder, "out.bin")));
            // NotCompressed is refused as an option for CompressFile.
            Assert.Throws<ArgumentException>(() => Lzma.CompressFile(Path.Combine(folder, "in.bin"), Path.Combine(folder, "x"), CompressionOption.NotCompressed));
        }
    }
}
