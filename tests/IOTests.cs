/*
 * Exercises the IO helpers against real files in the folder given by TestFiles.Folder: comparing
 * and hashing files, splitting and joining them, copying a byte range, shredding files and
 * folders, mirroring one folder onto another with SynchronizeFolder, and the Security types
 * through the calls that use them. Each test builds its own inputs. The only shared code is the
 * static helpers MakeSource, AssertMirrors and Sync. MakeSource lays out a source tree A and a
 * stale destination B, and AssertMirrors checks that B has been brought in line with A.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;
using Security = Evrelix.Security;
using HashScheme = Evrelix.Security.Hashes.HashScheme;

namespace Evrelix.Tests
{
    public class IOTests
    {
        [Fact]
        public void CompareAndHashFiles()
        {
            string folder = TestFiles.Folder();
            // b holds the same text as a, while c differs only in the case of its last letter, so
            // a comparison must catch a one-byte difference.
            string a = Path.Combine(folder, "a"), b = Path.Combine(folder, "b"), c = Path.Combine(folder, "c");
            File.WriteAllText(a, "same text");
            File.WriteAllText(b, "same text");
            File.WriteAllText(c, "same texT");
            Assert.True(IO.Equals(a, b));
            Assert.False(IO.Equals(a, c));

            // The same key goes into every hash here, so equal files must give equal digests for
            // each scheme.
            byte[] key = new Security.FSCID().ToByteArray();
            foreach (HashScheme scheme in new[] { HashScheme.CRC32, HashScheme.MD5, HashScheme.Sha256, HashScheme.Sha512 })
            {
                byte[] hash = IO.GetHash(a, scheme, key);
                // Each digest's length must match what GetHashSchemeByteLength reports for that
                // scheme, CRC32 included.
                Assert.Equal(Security.Hashes.GetHashSchemeByteLength(scheme), hash.Length);
                Assert.Equal(hash, IO.GetHash(b, scheme, key));
                Assert.NotEqual(hash, IO.GetHash(c, scheme, key));
            }

            // CRC-32 check value of "123456789".
            Assert.Equal("CBF43926", Conversion.Base16.BytesToString(Security.Hashes.CRC32.GetHash(Encoding.ASCII.GetBytes("123456789"))));
            // Two fresh FSCIDs differ, as SecurityTypesThroughTheirCallers asserts, so hashing the
            // same file under a new key must change the Sha256 result.
            Assert.NotEqual(IO.GetHash(a, HashScheme.Sha256, key), IO.GetHash(a, HashScheme.Sha256, new Security.FSCID().ToByteArray()));
        }

        [Fact]
        public void SplitJoinAndCopyBytes()
        {
            string folder = TestFiles.Folder();
            string file = Path.Combine(folder, "data.bin");
            // 25000 bytes split at 10000 give parts of 10000, 10000 and 5000 bytes, numbered .001
            // to .003, and no .004 may appear.
            byte[] data = CompressionTests.Sample(25000);
            File.WriteAllBytes(file, data);

            // The original file is still opened further down, so splitting is expected to leave it
            // in place.
            Assert.True(IO.SplitFile(file, 10000));
            string[] parts = { file + ".001", file + ".002", file + ".003" };
            Assert.Equal(5000, new FileInfo(parts[2]).Length);
            Assert.False(File.Exists(file + ".004"));
            Assert.True(IO.JoinFiles(parts, Path.Combine(folder, "joined.bin")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "joined.bin")));

            using (FileStream source = File.OpenRead(file))
            using (FileStream destination = File.Create(Path.Combine(folder, "range.bin")))
            {
                // The stream starts at offset 100, and the expected bytes are data[100] to
                // data[20099]. Copying is therefore expected to begin at the stream's current
                // position and stop after 20000 bytes.
                source.Seek(100, SeekOrigin.Begin);
                Assert.True(IO.CopyBytes(source, source.Length, destination, 20000L));
            }
            byte[] range = new byte[20000];
            Array.Copy(data, 100, range, 0, range.Length);
            Assert.Equal(range, File.ReadAllBytes(Path.Combine(folder, "range.bin")));

            // Only "new\deep" is asked for, so the missing parent "new" must be created along the
            // way.
            IO.CreateFolder(Path.Combine(folder, "new", "deep"));
            Assert.True(Directory.Exists(Path.Combine(folder, "new", "deep")));
            // Each of '?' and '*' becomes the given character, while the drive colon and the
            // backslash are kept.
            Assert.Equal(@"C:\a-b-c.txt", IO.NormalizeFilePath(@"C:\a?b*c.txt", '-'));
        }

        /// <summary>
        /// Runs once for each shredding option. NoShred is checked at the end instead, because it
        /// is expected to keep the file.
        /// </summary>
        [Theory]
        [InlineData(IO.ShredOption.Minimal)]
        [InlineData(IO.ShredOption.Standard)]
        [InlineData(IO.ShredOption.Thorough)]
        public void ShredFileAndFolder(IO.ShredOption option)
        {
            string folder = TestFiles.Folder();
            string file = Path.Combine(folder, "secret.txt");
            File.WriteAllText(file, "secret");
            Assert.True(IO.ShredFile(file, option));
            // The folder must have no entries left, so shredding removes the file as well as
            // overwriting it.
            Assert.Empty(Directory.GetFileSystemEntries(folder));

            string tree = Path.Combine(folder, "tree");
            Directory.CreateDirectory(Path.Combine(tree, "sub"));
            File.WriteAllText(Path.Combine(tree, "sub", "x.txt"), "x");
            File.WriteAllText(Path.Combine(tree, "y.txt"), "y");
            // A hard link outside the folder still shows the bytes once the folder is gone.
            string link = Path.Combine(folder, "link");
            ObjectbaseTests.Link(Path.Combine(tree, "sub", "x.txt"), link);
            // The folder path is passed with a trailing separator. Afterwards only the link may
            // remain in the parent folder.
            Assert.True(IO.ShredFolder(tree + Path.DirectorySeparatorChar, option));
            Assert.Equal(new[] { link }, Directory.GetFileSystemEntries(folder));
            // The link shares the file's data, so reading something other than "x" shows the bytes
            // were overwritten before the file was removed.
            Assert.NotEqual("x", File.ReadAllText(link));
            File.Delete(link);

            File.WriteAllText(file, "kept");
            // NoShred still reports success but leaves the file where it is.
            Assert.True(IO.ShredFile(file, IO.ShredOption.NoShred));
            Assert.True(File.Exists(file));
        }

        /// <summary>
        /// In A, same.txt matches B, changed.txt differs from B, and sub/new.txt and
        /// sub/deeper/d.txt are missing from B. B also holds gone.txt and orphan/o.txt, which A
        /// lacks. The method returns A's path, and B is always root/B.
        /// </summary>
        private static string MakeSource(string root)
        {
            string source = Path.Combine(root, "A");
            Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
            File.WriteAllText(Path.Combine(source, "same.txt"), "same");
            File.WriteAllText(Path.Combine(source, "changed.txt"), "new content");
            File.WriteAllText(Path.Combine(source, "sub", "new.txt"), "new");
            File.WriteAllText(Path.Combine(source, "sub", "deeper", "d.txt"), "d");

            string destination = Path.Combine(root, "B");
            Directory.CreateDirectory(Path.Combine(destination, "orphan"));
            File.Copy(Path.Combine(source, "same.txt"), Path.Combine(destination, "same.txt"));
            // Both copies of same.txt get the same write time. The expected copy count of 3 in
            // ScanAndSynchronizeMirrorsTheSource therefore leaves same.txt out.
            File.SetLastWriteTimeUtc(Path.Combine(source, "same.txt"), new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            File.SetLastWriteTimeUtc(Path.Combine(destination, "same.txt"), new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            File.WriteAllText(Path.Combine(destination, "changed.txt"), "old");
            File.WriteAllText(Path.Combine(destination, "gone.txt"), "gone");
            File.WriteAllText(Path.Combine(destination, "orphan", "o.txt"), "o");
            return source;
        }

        /// <summary>
        /// Checks only what had to change. The existing same.txt is not checked.
        /// </summary>
        private static void AssertMirrors(string root)
        {
            string destination = Path.Combine(root, "B");
            Assert.Equal("new content", File.ReadAllText(Path.Combine(destination, "changed.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "sub", "new.txt")));
            Assert.Equal("d", File.ReadAllText(Path.Combine(destination, "sub", "deeper", "d.txt")));
            Assert.False(File.Exists(Path.Combine(destination, "gone.txt")));
            Assert.False(Directory.Exists(Path.Combine(destination, "orphan")));
        }

        /// <summary>
        /// OutputPath is root. After ScanAndSynchronize the exception log is found at
        /// ExceptionLogPath there, but no file is left at ScriptPath.
        /// </summary>
        private static IO.SynchronizeFolder Sync(string root, string source, string destination)
        {
            IO.SynchronizeFolder sync = new IO.SynchronizeFolder();
            sync.SourcePath = source;
            sync.DestinationPath = destination;
            sync.OutputPath = root;
            return sync;
        }

        [Fact]
        public void ScanAndSynchronizeMirrorsTheSource()
        {
            string root = TestFiles.Folder();
            IO.SynchronizeFolder sync = Sync(root, MakeSource(root), Path.Combine(root, "B"));
            int scanEvents = 0, syncEvents = 0;
            sync.ScanProgressEvent += (s, e) => scanEvents++;
            sync.SyncProgressEvent += (s, e) => syncEvents++;

            sync.ScanAndSynchronize();

            AssertMirrors(root);
            Assert.True(scanEvents > 0);
            Assert.True(syncEvents > 0);
            // Each planned count must equal its done count. There are 3 files to copy
            // (changed.txt, sub/new.txt, sub/deeper/d.txt), 2 folders to create (sub, sub/deeper),
            // 2 files to delete (gone.txt, orphan/o.txt), 1 folder to delete (orphan) and 0
            // exceptions.
            Assert.Equal("3 3 2 2 2 2 1 1 0", string.Join(" ", sync.CopyFilesCount, sync.CopiedFilesCount, sync.CreateFoldersCount, sync.CreatedFoldersCount,
                sync.DeleteFilesCount, sync.DeletedFilesCount, sync.DeleteFoldersCount, sync.DeletedFoldersCount, sync.ExceptionsCount));
            Assert.True(File.Exists(sync.ExceptionLogPath));
            Assert.False(File.Exists(sync.ScriptPath));
            Assert.False(sync.IsBusy);
        }

        [Fact]
        public void ScanAndSynchronizeCancelledOrRefused()
        {
            string root = TestFiles.Folder();
            string source = MakeSource(root);
            IO.SynchronizeFolder sync = Sync(root, source, Path.Combine(root, "B"));

            // Cancelled while scanning, it leaves a well-formed log.
            sync.ScanProgressEvent += (s, e) => sync.Cancel = true;
            // Cancel is set on the first scan progress event. XmlDocument.Load then throws unless
            // the log is well-formed XML even after this early stop.
            sync.ScanAndSynchronize();
            new XmlDocument().Load(sync.ExceptionLogPath);
            Assert.False(sync.IsBusy);

            // The same folder, once with a trailing separator, is refused once both are normalized.
            sync = Sync(root, source, source + "\\");
            Assert.Throws<ArgumentException>(() => sync.ScanAndSynchronize());
        }

        /// <summary>
        /// Uses the two-step API with writers owned by the caller and no OutputPath. One log writer
        /// stays open across Scan and Synchronize, so both write into a single log document.
        /// </summary>
        [Fact]
        public void ScanThenSynchronize()
        {
            string root = TestFiles.Folder();
            string source = MakeSource(root);
            IO.SynchronizeFolder sync = new IO.SynchronizeFolder();
            sync.SourcePath = source + "\\";
            sync.DestinationPath = Path.Combine(root, "B") + "\\";

            StringBuilder script = new StringBuilder(), log = new StringBuilder();
            XmlWriter logWriter = XmlWriter.Create(log);
            // The script writer is disposed before the script is read back, so the script text is
            // complete when Synchronize parses it.
            using (XmlWriter scriptWriter = XmlWriter.Create(script))
            {
                sync.Scan(scriptWriter, logWriter);
            }

            Assert.False(sync.IsBusy);
            // The shred option is set between scanning and synchronizing and is read back
            // unchanged.
            sync.FileShredOption = IO.ShredOption.Minimal;
            Assert.Equal(IO.ShredOption.Minimal, sync.FileShredOption);
            sync.Synchronize(XmlReader.Create(new StringReader(script.ToString())), logWriter);
            // The log writer is flushed before the log text is checked. Otherwise the root element
            // name might still sit in its buffer.
            logWriter.Flush();

            AssertMirrors(root);
            // Two files are deleted, gone.txt and orphan/o.txt, the same count as the one-step
            // run.
            Assert.Equal(2, sync.DeletedFilesCount);
            Assert.Contains("SynchronizeFolderErrorLog", log.ToString());
        }

        [Fact]
        public void SecurityTypesThroughTheirCallers()
        {
            Security.FSCID id = new Security.FSCID();
            // The id must survive round trips through both its string form and its byte form, and
            // its 16-byte GetHash128 must be the same after rebuilding from the string.
            Assert.Equal(Security.FSCID.Length, id.ToByteArray().Length);
            Assert.Equal(id.ToString(), new Security.FSCID(id.ToString()).ToString());
            Assert.Equal(id.ToByteArray(), new Security.FSCID(id.ToByteArray()).ToByteArray());
            Assert.Equal(id.GetHash128(), new Security.FSCID(id.ToString()).GetHash128());
            Assert.Equal(16, id.GetHash128().Length);
            // CreationTime must be within a minute of now, so a new id records when it was made.
            Assert.True((DateTime.UtcNow - id.CreationTime).TotalMinutes < 1);
            Assert.NotEqual(id.ToString(), new Security.FSCID().ToString());

            byte[] data = CompressionTests.Sample(10000);
            MemoryStream encrypted = new MemoryStream(), decrypted = new MemoryStream();
            // The same two arrays taken from id are passed to encrypt and to decrypt. The final
            // test uses another id's arrays and expects decryption to throw.
            Security.Encryption.Aes256.EncryptMemoryStream(new MemoryStream(data), encrypted, id.ToByteArray(), id.GetHash128());
            Assert.NotEqual(data, encrypted.ToArray());
            Security.Encryption.Aes256.DecryptMemoryStream(encrypted, decrypted, id.ToByteArray(), id.GetHash128());
            Assert.Equal(data, decrypted.ToArray());

            MemoryStream packed = new MemoryStream(), unpacked = new MemoryStream();
            Security.Encryption.Aes256.CompressAndEncryptMemoryStream(new MemoryStream(data), packed, id.ToByteArray(), id.GetHash128(), IO.Compression.CompressionScheme.Lzma, IO.Compression.CompressionOption.Normal);
            // The Lzma-compressed and encrypted output must be shorter than the 10000 sample
            // bytes.
            Assert.True(packed.Length < data.Length);
            Security.Encryption.Aes256.DecryptAndDecompressMemoryStream(packed, unpacked, id.ToByteArray(), id.GetHash128(), IO.Compression.CompressionScheme.Lzma);
            Assert.Equal(data, unpacked.ToArray());

            Security.FSCID other = new Security.FSCID();
            Assert.ThrowsAny<Exception>(() => Security.Encryption.Aes256.DecryptMemoryStream(encrypted, new MemoryStream(), other.ToByteArray(), other.GetHash128()));
            // A null first argument yields false rather than an exception.
            Assert.False(Security.Hashes.Equals(null, data));
            Assert.False(Security.Hashes.Equals(Security.Hashes.Sha256.GetHash(data, id.GetHash128()), Security.Hashes.Sha256.GetHash(data, other.GetHash128())));
        }
    }
}
