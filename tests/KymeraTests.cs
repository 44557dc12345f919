/*
 * Drives Kymera volumes through VolumeManager. A volume file is created, filled with four
 * resources from files and streams (plain, compressed, encrypted, and both), closed, reopened and
 * read back. Further tests browse and edit the catalogue, persist volume metadata, guard a
 * resource with a role password, find an altered byte, pack and unpack the file, and check
 * progress and error statuses. Calls return bool or lists and report failures through
 * MethodStatus.Status and MethodStatus.Source, which the tests read after each call. Reopening the
 * file after UpdateVolume or Close shows what was written to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using Kymera = Evrelix.IO.Storage.Kymera;
using Status = Evrelix.IO.Storage.Kymera.MethodStatusResult;
using CompressionOption = Evrelix.IO.Compression.CompressionOption;
using EncryptionOption = Evrelix.Security.Encryption.EncryptionOption;
using HashScheme = Evrelix.Security.Hashes.HashScheme;

namespace Evrelix.Tests
{
    public class KymeraTests
    {
        /// <summary>
        /// 3000 sample bytes shared by every test. Every stored resource is expected to read back
        /// as exactly these bytes, unless its content was replaced.
        /// </summary>
        private static readonly byte[] Data = CompressionTests.Sample(3000);

        /// <summary>
        /// Defaults to no compression, no encryption and Sha256. Callers override only what a case
        /// needs.
        /// </summary>
        private static Kymera.ResourceInfo Info(string kiri, CompressionOption compression = CompressionOption.NotCompressed, EncryptionOption encryption = EncryptionOption.NotEncrypted, HashScheme hashScheme = HashScheme.Sha256)
        {
            Kymera.ResourceInfo info = new Kymera.ResourceInfo(kiri, hashScheme);
            info.CompressionOption = compression;
            info.EncryptionOption = encryption;
            return info;
        }

        private static Kymera.VolumeManager Create(string path, HashScheme hashScheme = HashScheme.Sha256, IO.Compression.CompressionScheme packing = IO.Compression.CompressionScheme.None)
        {
            // The volume gets Base64 binary encoding, Lzma, Aes256 and the chosen hash scheme.
            // Packing defaults to None, so PackAndUnpack finds a filled volume to be an XmlVolume.
            Kymera.VolumeSchemes schemes = new Kymera.VolumeSchemes(Kymera.ResourceBinaryEncoding.Base64, IO.Compression.CompressionScheme.Lzma, Security.Encryption.EncryptionScheme.Aes256, hashScheme);
            Kymera.VolumeManager volume = new Kymera.VolumeManager(path, true, packing, new Kymera.EncapsulatedFormatInfo(), schemes, "en-US");
            // The constructor reports its outcome through MethodStatus, so success must be checked
            // explicitly.
            Assert.Equal(Status.Success, volume.MethodStatus.Status);
            return volume;
        }

        /// <summary>A volume with a plain file, a compressed file, an encrypted stream and a stream that is both.</summary>
        private static string Filled(HashScheme hashScheme = HashScheme.Sha256)
        {
            // data.bin is added twice under two kiris, and the two encrypted resources come from
            // streams, so both AddResources overloads are used. The volume is closed before
            // returning, so callers always reopen it from disk.
            string folder = TestFiles.Folder();
            string path = Path.Combine(folder, "v.kym");
            File.WriteAllBytes(Path.Combine(folder, "data.bin"), Data);
            Kymera.VolumeManager volume = Create(path, hashScheme);
            Assert.True(volume.AddResources(
                new[] { Info("/docs/plain.bin", hashScheme: hashScheme), Info("/docs/packed.bin", CompressionOption.Maximum, hashScheme: hashScheme) },
                new[] { Path.Combine(folder, "data.bin"), Path.Combine(folder, "data.bin") }), volume.MethodStatus.Source);
            Assert.True(volume.AddResources(
                new[] { Info("/secret/sealed.bin", encryption: EncryptionOption.Encrypted, hashScheme: hashScheme), Info("/secret/both.bin", CompressionOption.Fast, EncryptionOption.Encrypted, hashScheme) },
                new[] { new MemoryStream(Data), new MemoryStream(Data) }), volume.MethodStatus.Source);
            volume.Close();
            return path;
        }

        private static Kymera.VolumeManager Open(string path)
        {
            // The one-argument constructor opens an existing volume file.
            Kymera.VolumeManager volume = new Kymera.VolumeManager(path);
            Assert.Equal(Status.Success, volume.MethodStatus.Status);
            return volume;
        }

        private static byte[] Extract(Kymera.VolumeManager volume, string kiri)
        {
            MemoryStream stream = new MemoryStream();
            // On failure, the assertion message carries the status and the source.
            Assert.True(volume.ExtractResource(kiri, stream), volume.MethodStatus.Status + " " + volume.MethodStatus.Source);
            return stream.ToArray();
        }

        [Theory]
        [InlineData(HashScheme.Sha256)]
        [InlineData(HashScheme.CRC32)]
        [InlineData(HashScheme.Sha512)]
        public void CreateReopenAndExtract(HashScheme hashScheme)
        {
            string path = Filled(hashScheme);
            Kymera.VolumeManager volume = Open(path);
            // The hash scheme chosen at creation must be read back from the file.
            Assert.Equal(hashScheme, volume.Schemes.HashScheme);
            Assert.Equal(4, volume.ResourcesCount);
            foreach (string kiri in new[] { "/docs/plain.bin", "/docs/packed.bin", "/secret/sealed.bin", "/secret/both.bin" })
            {
                Assert.Equal(Data, Extract(volume, kiri));
            }
            // After four 3000-byte resources are extracted, the processed byte count must stay
            // below 4 × 3000 × 2 = 24000.
            Assert.True(volume.ResourcesProcessedBytes < 4 * Data.Length * 2);

            string file = Path.Combine(Path.GetDirectoryName(path), "out.bin");
            // This overload extracts to a file path rather than a stream.
            Assert.True(volume.ExtractResource("/secret/both.bin", file));
            Assert.Equal(Data, File.ReadAllBytes(file));
            // With no argument, IntegrityCheck returns the kiris that fail, so an empty list means
            // every resource passed.
            Assert.Empty(volume.IntegrityCheck());
            volume.Close();
        }

        [Fact]
        public void BrowseTheCatalogue()
        {
            Kymera.VolumeManager volume = Open(Filled());
            // Listing order is not asserted, so results are sorted ordinally before comparing.
            // With true, full kiris are returned. With a folder given, bare names are returned.
            Assert.Equal(new List<string> { "/docs/packed.bin", "/docs/plain.bin", "/secret/both.bin", "/secret/sealed.bin" }, Sorted(volume.GetResources(true)));
            Assert.Equal(new List<string> { "both.bin", "sealed.bin" }, Sorted(volume.GetResources("/secret/", true)));
            // The pattern "pa*" matches packed.bin only, leaving out plain.bin in the same folder.
            Assert.Equal(new List<string> { "packed.bin" }, volume.GetResources("/docs/", "pa*", true));
            Assert.True(volume.FolderExists("/docs/"));
            Assert.False(volume.FolderExists("/nothing/"));
            Assert.Contains("/docs/", volume.GetFolders("/", true));
            Assert.Equal("/secret/", volume.GetFolderInfo("/secret/").Kiri);
            Kymera.ResourceInfo info = volume.GetResourceInfo("/docs/packed.bin");
            Assert.Equal(Data.Length, info.OriginalLength);
            Assert.Equal(CompressionOption.Maximum, info.CompressionOption);
            Assert.True(volume.Contains("/secret/sealed.bin"));
            Assert.False(volume.Contains("/secret/none.bin"));
            // A bare name gains a leading slash. A Windows path loses its drive and has its
            // backslashes turned into slashes.
            Assert.Equal("/file.txt", Kymera.ConvertFilenameToKiri("file.txt"));
            Assert.Equal("/docs/file.txt", Kymera.ConvertFilenameToKiri("C:\\docs\\file.txt"));
            volume.Close();
        }

        private static List<string> Sorted(List<string> list)
        {
            list.Sort(StringComparer.Ordinal);
            return list;
        }

        [Fact]
        public void EditTheCatalogue()
        {
            string path = Filled();
            string data2 = Path.Combine(Path.GetDirectoryName(path), "data2.bin");
            File.WriteAllText(data2, "second version");
            Kymera.VolumeManager volume = Open(path);

            // Creating /new/deep/ must also create the missing /new/.
            Assert.True(volume.CreateFolder("/new/deep/", false));
            Assert.True(volume.FolderExists("/new/"));
            // Renaming a folder carries its subfolder deep/ with it.
            Assert.True(volume.RenameFolder("/new/", "/renamed/"));
            Assert.True(volume.FolderExists("/renamed/deep/"));
            Assert.True(volume.SetFolderVisibility("/renamed/", true));
            // After SetFolderVisibility(..., true), listing with false leaves the folder out.
            Assert.DoesNotContain("/renamed/", volume.GetFolders("/", false));
            Assert.True(volume.DeleteFolder("/renamed/"));
            Assert.False(volume.FolderExists("/renamed/deep/"));

            Assert.True(volume.MoveResource("/docs/plain.bin", "/secret/plain.bin"));
            // A missing resource fails with ResourceNotFound, and Source names the kiri that was
            // looked for.
            Assert.False(volume.MoveResource("/docs/gone.bin", "/secret/gone.bin"));
            Assert.Equal(Status.ResourceNotFound, volume.MethodStatus.Status);
            Assert.Equal("/docs/gone.bin", volume.MethodStatus.Source);

            Kymera.ResourceInfo info = Info("/docs/packed.bin");
            info.MediaType = "application/test";
            info.IsHidden = true;
            // Passing only the info changes metadata alone: the media type and hidden flag
            // persist, while the content stays untouched.
            Assert.True(volume.UpdateResources(new[] { info }));
            // The file path and stream overloads replace the content. The new text is read back
            // after reopening.
            Assert.True(volume.UpdateResources(new[] { Info("/secret/sealed.bin", encryption: EncryptionOption.Encrypted) }, new[] { data2 }));
            Assert.True(volume.UpdateResources(new[] { Info("/secret/both.bin", CompressionOption.Normal) }, new[] { new MemoryStream(Encoding.UTF8.GetBytes("third")) }));

            // Pairs the moved plain.bin with packed.bin. Removing plain.bin later also removes
            // packed.bin, so the count drops from 4 to 2, leaving sealed.bin and both.bin.
            volume.DependencyGroups.Add("pair", new[] { "/secret/plain.bin", "/docs/packed.bin" });
            Assert.True(volume.UpdateVolume());
            volume.Close();

            volume = Open(path);
            Assert.Equal("application/test", volume.GetResourceInfo("/docs/packed.bin").MediaType);
            Assert.DoesNotContain("/docs/packed.bin", volume.GetResources(false));
            Assert.Equal(Data, Extract(volume, "/secret/plain.bin"));
            Assert.Equal("second version", Encoding.UTF8.GetString(Extract(volume, "/secret/sealed.bin")));
            Assert.Equal("third", Encoding.UTF8.GetString(Extract(volume, "/secret/both.bin")));

            Assert.True(volume.RemoveResources(new[] { "/secret/plain.bin" }));
            Assert.False(volume.Contains("/docs/packed.bin"));
            Assert.Equal(2, volume.ResourcesCount);
            volume.Clear();
            Assert.Equal(0, volume.ResourcesCount);
            volume.Close();
            // The Clear survives Close, so a reopen finds no resources.
            Assert.Equal(0, Open(path).ResourcesCount);
        }

        [Fact]
        public void RenameFolderRenamesOnlyTheLeadingFolder()
        {
            Kymera.VolumeManager volume = Open(Filled());
            // The inner folder is also named docs. Renaming /docs/ to /b/ must yield /b/x/docs/,
            // not /b/x/b/, so only the leading part of each kiri is replaced.
            Assert.True(volume.CreateFolder("/docs/x/docs/", false));
            Assert.True(volume.MoveResource("/docs/plain.bin", "/docs/x/docs/plain.bin"));
            Assert.True(volume.RenameFolder("/docs/", "/b/"));
            Assert.True(volume.FolderExists("/b/x/docs/"));
            Assert.False(volume.FolderExists("/b/x/b/"));
            Assert.Equal(Data, Extract(volume, "/b/x/docs/plain.bin"));
            volume.Close();
        }

        [Fact]
        public void VolumeMetadataSurvivesAReopen()
        {
            string path = Filled();
            Kymera.VolumeManager volume = Open(path);
            DateTime created = volume.CreationTime;
            // The alias "@readme" points at a kiri. After reopening, ExtractResource accepts the
            // alias in place of the kiri.
            volume.Aliases.Add("@readme", "/docs/plain.bin");
            volume.DependencyGroups.Add("group", new[] { "/docs/plain.bin", "/secret/both.bin" });
            volume.Comment = "a comment";
            volume.Generator = "tests";
            volume.Culture = "fr-FR";
            Assert.True(volume.UpdateVolume());
            volume.Close();

            volume = Open(path);
            Assert.Equal("/docs/plain.bin", volume.Aliases["@readme"]);
            Assert.Equal(Data, Extract(volume, "@readme"));
            // Asking for plain.bin's dependencies returns the other group members, not plain.bin
            // itself.
            Assert.Equal(new[] { "/secret/both.bin" }, volume.DependencyGroups.GetDependencies("/docs/plain.bin"));
            Assert.Equal("a comment", volume.Comment);
            Assert.Equal("tests", volume.Generator);
            Assert.Equal("fr-FR", volume.Culture);
            // UpdateVolume must not change CreationTime.
            Assert.Equal(created, volume.CreationTime);
            volume.Close();
        }

        /// <summary>
        /// Builds CompactRolesManager XML for one role, "owners", guarding /secret/sealed.bin. Its
        /// password attribute is the Base16 text of the password's Sha256 digest with a null key,
        /// and canRead is set from the flag.
        /// </summary>
        private static string Roles(string password, bool canRead)
        {
            string hash = Conversion.Base16.BytesToString(Security.Hashes.Sha256.GetHash(password, null));
            return "<CompactRolesManager><Role name=\"owners\" password=\"" + hash + "\" canRead=\"" + (canRead ? "true" : "false") + "\"><Resource>/secret/sealed.bin</Resource></Role></CompactRolesManager>";
        }

        [Fact]
        public void ProtectedResourcesNeedTheirPassword()
        {
            string path = Filled();
            Kymera.VolumeManager volume = Open(path);
            Security.CompactRolesManager roles = new Security.CompactRolesManager();
            roles.Deserialize(Roles("open sesame", false));
            volume.Roles = roles;
            Assert.True(volume.UpdateVolume());
            volume.Close();

            volume = Open(path);
            // Listing by role name returns the resources that role guards.
            Assert.Equal(new List<string> { "/secret/sealed.bin" }, volume.GetResources(new[] { "owners" }, true));
            // Without a password, each of extract, update, remove and folder rename fails with
            // PasswordFailure.
            Assert.False(volume.ExtractResource("/secret/sealed.bin", new MemoryStream()));
            Assert.Equal(Status.PasswordFailure, volume.MethodStatus.Status);
            Assert.False(volume.UpdateResources(new[] { Info("/secret/sealed.bin") }));
            Assert.Equal(Status.PasswordFailure, volume.MethodStatus.Status);
            Assert.False(volume.RemoveResources(new[] { "/secret/sealed.bin" }));
            Assert.Equal(Status.PasswordFailure, volume.MethodStatus.Status);
            // Renaming its folder moves it, and removing a resource it depends on removes it too.
            Assert.False(volume.RenameFolder("/secret/", "/open/"));
            Assert.Equal(Status.PasswordFailure, volume.MethodStatus.Status);
            volume.DependencyGroups.Add("pair", new[] { "/docs/plain.bin", "/secret/sealed.bin" });
            // After the pair is added, removing the unguarded plain.bin needs sealed.bin's
            // password too. It fails, and sealed.bin stays.
            Assert.False(volume.RemoveResources(new[] { "/docs/plain.bin" }));
            Assert.Equal(Status.PasswordFailure, volume.MethodStatus.Status);
            Assert.True(volume.Contains("/secret/sealed.bin"));
            volume.Passwords.Add("/secret/sealed.bin", "wrong");
            // A wrong password fails the same way as having none.
            Assert.False(volume.ExtractResource("/secret/sealed.bin", new MemoryStream()));

            volume.Passwords["/secret/sealed.bin"] = "open sesame";
            Assert.Equal(Data, Extract(volume, "/secret/sealed.bin"));
            // With the right password stored, updating and removing the guarded resource both
            // succeed.
            Assert.True(volume.UpdateResources(new[] { Info("/secret/sealed.bin") }));
            Assert.True(volume.RemoveResources(new[] { "/secret/sealed.bin" }));
            volume.Close();

            // Roles edited on disk no longer match their integrity hash.
            path = Filled();
            volume = Open(path);
            roles = new Security.CompactRolesManager();
            roles.Deserialize(Roles("open sesame", false));
            volume.Roles = roles;
            Assert.True(volume.UpdateVolume());
            volume.Close();
            // The file is unpacked XML, so a plain text replace can flip the role's canRead
            // attribute. Opening the file then reports OpenFailureConfiguration.
            File.WriteAllText(path, File.ReadAllText(path).Replace("canRead=\"false\"", "canRead=\"true\""));
            Assert.Equal(Status.OpenFailureConfiguration, new Kymera.VolumeManager(path).MethodStatus.Status);
        }

        [Fact]
        public void IntegrityCheckFindsChangedBytes()
        {
            string path = Filled(HashScheme.MD5);
            Kymera.VolumeManager volume = Open(path);
            Assert.Empty(volume.IntegrityCheck());
            Assert.True(volume.IntegrityCheck("/docs/plain.bin"));
            // Offset is used as a byte index into the volume file, and the test expects a change
            // at Offset + 10 to fail plain.bin's check.
            long offset = volume.GetResourceInfo("/docs/plain.bin").Offset;
            volume.Close();

            byte[] bytes = File.ReadAllBytes(path);
            // A byte that is 'A' becomes 'B', and any other becomes 'A', so the stored byte always
            // changes.
            bytes[offset + 10] = (byte)(bytes[offset + 10] == 'A' ? 'B' : 'A');
            File.WriteAllBytes(path, bytes);

            volume = Open(path);
            // Only the altered resource is listed. packed.bin still passes, and an unknown kiri
            // returns false.
            Assert.Equal(new[] { "/docs/plain.bin" }, volume.IntegrityCheck());
            Assert.False(volume.IntegrityCheck("/docs/plain.bin"));
            Assert.True(volume.IntegrityCheck("/docs/packed.bin"));
            Assert.False(volume.IntegrityCheck("/docs/none.bin"));
            volume.Close();
        }

        [Fact]
        public void PackAndUnpack()
        {
            string path = Filled();
            Assert.Equal(Kymera.FileTypeResult.XmlVolume, Kymera.GetFileType(path));
            long unpacked = new FileInfo(path).Length;
            // Packing rewrites the file in place. Its type becomes PackedVolume, it gets smaller,
            // and GetVolumeInfo reports Lzma as the packing scheme.
            Assert.True(Kymera.PackVolume(path, IO.Compression.CompressionScheme.Lzma));
            Assert.Equal(Kymera.FileTypeResult.PackedVolume, Kymera.GetFileType(path));
            Assert.True(new FileInfo(path).Length < unpacked);
            Assert.Equal(IO.Compression.CompressionScheme.Lzma, Kymera.GetVolumeInfo(path).PackingScheme);

            // A volume opened packed is packed again when it closes.
            Kymera.VolumeManager volume = Open(path);
            Assert.Equal(Data, Extract(volume, "/docs/packed.bin"));
            volume.Close();
            Assert.Equal(Kymera.FileTypeResult.PackedVolume, Kymera.GetFileType(path));

            Assert.True(Kymera.UnpackVolume(path));
            Assert.Equal(Kymera.FileTypeResult.XmlVolume, Kymera.GetFileType(path));
            File.WriteAllText(path + ".txt", "not a volume");
            Assert.Equal(Kymera.FileTypeResult.Unknown, Kymera.GetFileType(path + ".txt"));
        }

        [Fact]
        public void WritesReportProgressAndErrors()
        {
            string folder = TestFiles.Folder();
            Kymera.VolumeManager volume = Create(Path.Combine(folder, "v.kym"));
            List<int> progress = new List<int>();
            // The handler reads volume.Progress each time the event fires, so the list records the
            // progress values in order.
            volume.ProgressEvent += (s, e) => progress.Add(volume.Progress);
            File.WriteAllBytes(Path.Combine(folder, "a.bin"), Data);
            string a = Path.Combine(folder, "a.bin");
            Assert.True(volume.AddResources(new[] { Info("/a.bin"), Info("/a2.bin"), Info("/a3.bin"), Info("/a4.bin") }, new[] { a, a, a, a }));
            // Four resources give 25, 50, 75 and 100, one per resource. These are followed by
            // another 100 and then a 0.
            Assert.Equal(new[] { 25, 50, 75, 100, 100, 0 }, progress);

            // Adding an existing kiri fails with ResourceExists, and adding a missing source file
            // fails with ResourceFileNotFound.
            Assert.False(volume.AddResources(new[] { Info("/a.bin") }, new[] { Path.Combine(folder, "a.bin") }));
            Assert.Equal(Status.ResourceExists, volume.MethodStatus.Status);
            Assert.False(volume.AddResources(new[] { Info("/b.bin") }, new[] { Path.Combine(folder, "missing.bin") }));
            Assert.Equal(Status.ResourceFileNotFound, volume.MethodStatus.Status);
            // A kiri without a leading slash fails with InvalidKiri.
            Assert.False(volume.ExtractResource("no-slash", new MemoryStream()));
            Assert.Equal(Status.InvalidKiri, volume.MethodStatus.Status);
            volume.Close();
        }

        [Fact]
        public void FailedWriteLeavesTheVolumeAsItWas()
        {
            string path = Filled();
            string empty = Path.Combine(Path.GetDirectoryName(path), "empty.bin");
            // A zero-length source is rejected with ResourceStreamLength, both when adding with
            // compression and when replacing content.
            File.WriteAllBytes(empty, new byte[0]);
            Kymera.VolumeManager volume = Open(path);
            long offset = volume.GetResourceInfo("/docs/plain.bin").Offset;

            Assert.False(volume.AddResources(new[] { Info("/newdir/empty.bin", CompressionOption.Normal) }, new[] { empty }));
            Assert.Equal(Status.ResourceStreamLength, volume.MethodStatus.Status);
            Assert.False(volume.UpdateResources(new[] { Info("/docs/packed.bin") }, new[] { empty }));
            Assert.Equal(Status.ResourceStreamLength, volume.MethodStatus.Status);

            // After the failed add, neither the resource nor its new folder /newdir/ exists. The
            // failed update left packed.bin's bytes and plain.bin's offset unchanged.
            Assert.False(volume.Contains("/newdir/empty.bin"));
            Assert.False(volume.FolderExists("/newdir/"));
            Assert.Equal(offset, volume.GetResourceInfo("/docs/plain.bin").Offset);
            Assert.Equal(Data, Extract(volume, "/docs/packed.bin"));
            Assert.Empty(volume.IntegrityCheck());
            // The volume must still save, and reopening it must read plain.bin back intact.
            Assert.True(volume.UpdateVolume());
            volume.Close();
            Assert.Equal(Data, Extract(Open(path), "/docs/plain.bin"));
        }
    }
}
