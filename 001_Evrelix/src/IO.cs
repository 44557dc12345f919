using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Evrelix
{
    /// <summary>
    /// File Input/Output.
    /// </summary>
    public partial class IO
    {
        #region Methods
        #region "Local"

        /// <summary>
        /// Copies bytes from a source stream to a destination stream using a maximum transfer/buffer size of 8192 bytes.
        /// </summary>
        /// <param name="sourceStream">The source stream to copy bytes from.</param>
        /// <param name="sourceLength">The source stream length.</param>
        /// <param name="destinationStream">The destination stream to copy bytes to.</param>
        /// <param name="length">The number of bytes to copy from the source stream.</param>
        /// <returns>A Boolean value. True if bytes were successfully copied, otherwise false.</returns>
        public static bool CopyBytes(FileStream sourceStream, long sourceLength, FileStream destinationStream, int length)
        {
            // exceptions

            if (sourceStream == null)
            {
                // Null streams are caller errors and throw; every other failure below is reported
                // as a false return instead.
                throw new ArgumentNullException("sourceStream");
            }

            if (destinationStream == null)
            {
                throw new ArgumentNullException("destinationStream");
            }

            // initial checks

            if (sourceLength == 0)
            {
                // An empty source has nothing to copy, so the call fails rather than succeeding
                // with zero bytes.
                return false;
            }

            if (length == 0)
            {
                return false;
            }

            // The copy must end within the source: for example Position 1000 with length 500 needs
            // sourceLength of at least 1500, otherwise nothing is read or written.
            if (sourceStream.Position + length > sourceLength)
            {
                return false;
            }

            // local

            byte[] bytes = new byte[8192]; // 8 KB
            // Counts bytes already moved; length minus this total is what remains.
            int bytesTotal = 0;

            // Any read or write exception is swallowed and turned into false, so the destination
            // may hold a partial copy when false is returned.
            try
            {
                // loop

                while (length - bytesTotal > 8192) // 8 KB
                {
                    // Whole 8192-byte blocks are copied while more than one block remains, so a
                    // length of 20000 takes two full blocks here and a final 3616-byte block
                    // below.
                    sourceStream.Read(bytes, 0, 8192); // 8 KB
                    destinationStream.Write(bytes, 0, 8192); // 8 KB
                    bytesTotal += 8192; // 8 KB
                }

                // perform final loop (only if necessary)

                if (length - bytesTotal > 0)
                {
                    // The remainder is always between 1 and 8192 bytes and fits the shared buffer.
                    sourceStream.Read(bytes, 0, length - bytesTotal);
                    destinationStream.Write(bytes, 0, length - bytesTotal);
                }

                // return

                return true;
            }
            catch
            {
                // The destination is left as written so far; the caller must discard it if needed.
                return false;
            }
            finally
            {
                // clean-up

                bytes = null;
            }
        }

        /// <summary>
        /// Copies bytes from a source stream to a destination stream using a maximum transfer/buffer size of 8192 bytes.
        /// </summary>
        /// <param name="sourceStream">The source stream to copy bytes from.</param>
        /// <param name="sourceLength">The source stream length.</param>
        /// <param name="destinationStream">The destination stream to copy bytes to.</param>
        /// <param name="length">The number of bytes to copy from the source stream.</param>
        /// <returns>A Boolean value. True if bytes were successfully copied, otherwise false.</returns>
        public static bool CopyBytes(FileStream sourceStream, long sourceLength, FileStream destinationStream, long length)
        {
            // exceptions

            if (sourceStream == null)
            {
                // Same contract as the int overload, for ranges longer than int.MaxValue bytes.
                throw new ArgumentNullException("sourceStream");
            }

            if (destinationStream == null)
            {
                throw new ArgumentNullException("destinationStream");
            }

            // initial checks

            if (sourceLength == 0)
            {
                return false;
            }

            if (length == 0)
            {
                return false;
            }

            // Position plus length must not run past sourceLength, so the copied range stays
            // inside the source.
            if (sourceStream.Position + length > sourceLength)
            {
                return false;
            }

            // local

            byte[] bytes = new byte[8192]; // 8 KB
            // The block loop compares length minus this count, so each pass moves exactly one full
            // 8192-byte block until at most one block remains.
            long bytesTotal = 0;

            try
            {
                // loop

                while (length - bytesTotal > 8192) // 8 KB
                {
                    sourceStream.Read(bytes, 0, 8192); // 8 KB
                    destinationStream.Write(bytes, 0, 8192); // 8 KB
                    bytesTotal += 8192; // 8 KB
                }

                // perform final loop (only if necessary)

                if (length - bytesTotal > 0)
                {
                    // The remainder is at most 8192 here, so the conversion to int always fits.
                    sourceStream.Read(bytes, 0, Convert.ToInt32(length - bytesTotal));
                    destinationStream.Write(bytes, 0, Convert.ToInt32(length - bytesTotal));
                }

                // return

                return true;
            }
            catch
            {
                // Exceptions become false, and the destination may already hold part of the data.
                return false;
            }
            finally
            {
                // clean-up

                bytes = null;
            }
        }

        /// <summary>
        /// Creates a folder from the given path.
        /// </summary>
        /// <param name="path">The folder path. E.g. C:\dir\</param>
        public static void CreateFolder(string path)
        {
            // exceptions

            if (string.IsNullOrEmpty(path))
            {
                // Only null or empty is rejected; all other characters are cleaned by
                // NormalizeFilePath.
                throw new ArgumentException("path is null or empty.");
            }

            // initial checks

            path = NormalizeFilePath(path, '-');

            // A trailing backslash marks the path as a folder before the existence check.
            if (!path.EndsWith("\\"))
            {
                path += "\\";
            }

            // local

            if (!Directory.Exists(path))
            {
                // CreateDirectory is reached only when the folder is missing, so an existing
                // folder is left untouched.
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Determines whether two files are equivalent.
        /// </summary>
        /// <param name="filename1">The path of the first file to compare.</param>
        /// <param name="filename2">The path of the second file to compare.</param>
        /// <returns>A Boolean value, True if the two files are equivalent, otherwise false.</returns>
        public static bool Equals(string filename1, string filename2)
        {
            // exceptions

            if (string.IsNullOrEmpty(filename1))
            {
                // Both files must exist and be non-empty; an empty file throws instead of
                // comparing equal.
                throw new ArgumentException("filename1 is null or empty.");
            }

            if (!File.Exists(filename1))
            {
                throw new FileNotFoundException("'" + filename1 + "' not found.");
            }

            // local

            FileInfo fileInfo = new FileInfo(filename1);
            // The length is read first so that files of different sizes can return false without
            // hashing.
            long length1 = fileInfo.Length;
            fileInfo = null;

            if (length1 == 0)
            {
                throw new ArgumentException("filename1 length is zero.");
            }

            // exceptions

            if (string.IsNullOrEmpty(filename2))
            {
                throw new ArgumentException("filename2 is null or empty.");
            }

            if (!File.Exists(filename2))
            {
                throw new FileNotFoundException("'" + filename2 + "' not found.");
            }

            // local

            fileInfo = new FileInfo(filename2);
            long length2 = fileInfo.Length;
            fileInfo = null;

            if (length2 == 0)
            {
                throw new ArgumentException("filename2 length is zero.");
            }

            // initial checks

            if (length1 != length2)
            {
                // Different lengths cannot match, which avoids reading either file.
                return false;
            }

            // perform checks

            Security.FSCID fscid = new Security.FSCID();
            // Both files are hashed with the same key taken from one FSCID instance, so the keyed
            // hashes are comparable only within this call.
            byte[] fscidBytes = fscid.ToByteArray();
            fscid = null;

            // GetHash returns null on a read error, so the result of comparing null hashes depends
            // on Security.Hashes.Equals.
            return Security.Hashes.Equals(GetHash(filename1, Security.Hashes.HashScheme.Sha256, fscidBytes), GetHash(filename2, Security.Hashes.HashScheme.Sha256, fscidBytes));
        }

        /// <summary>
        /// Gets the hash of a given file.
        /// </summary>
        /// <param name="filename">The file to get the hash from.</param>
        /// <param name="hashScheme">The hash scheme to use.</param>
        /// <param name="key">The key to use in in conjunction with the hash scheme.</param>
        /// <returns>An array of bytes, null if an error occurs.</returns>
        public static byte[] GetHash(string filename, Security.Hashes.HashScheme hashScheme, byte[] key)
        {
            // exceptions

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("filename is null or empty.");
            }

            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("'" + filename + "' not found.");
            }

            // local

            FileInfo fileInfo = new FileInfo(filename);

            // initial checks

            if (fileInfo.Length == 0)
            {
                // Empty files throw rather than producing a hash.
                fileInfo = null;

                throw new ArgumentException("filename length is zero.");
            }

            fileInfo = null;

            // A key is required for every scheme, even CRC32, which ignores it.
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (key.Length == 0)
            {
                throw new ArgumentException("key length is zero.");
            }

            // local

            byte[] hash = null;

            // perform calculations

            try
            {
                // Each scheme reads the whole file into memory, so memory use grows with file
                // size.
                if (hashScheme == Security.Hashes.HashScheme.CRC32)
                {
                    hash = Security.Hashes.CRC32.GetHash(File.ReadAllBytes(filename));
                }

                if (hashScheme == Security.Hashes.HashScheme.MD5)
                {
                    hash = Security.Hashes.MD5.GetHash(File.ReadAllBytes(filename), key);
                }

                if (hashScheme == Security.Hashes.HashScheme.Sha256)
                {
                    hash = Security.Hashes.Sha256.GetHash(File.ReadAllBytes(filename), key);
                }

                if (hashScheme == Security.Hashes.HashScheme.Sha512)
                {
                    hash = Security.Hashes.Sha512.GetHash(File.ReadAllBytes(filename), key);
                }
            }
            catch
            {
                // Any failure inside hashing is reported as a null result, not as an exception.
                hash = null;
            }

            // return

            return hash;
        }

        /// <summary>
        /// Joins a list of files together to create a single file.
        /// </summary>
        /// <param name="files">The list of files to join.</param>
        /// <param name="outputFilename">The filename of the joined file(s).</param>
        /// <returns>A Boolean value, True if the joining process was successful, otherwise false.</returns>
        public static bool JoinFiles(string[] files, string outputFilename)
        {
            // exceptions

            if (files.Length == 0)
            {
                // Every input is checked before the output is created, so a missing part throws
                // without leaving a new output file.
                throw new ArgumentException("files contains no filenames.");
            }

            foreach (string filename in files)
            {
                if (string.IsNullOrEmpty(filename))
                {
                    throw new ArgumentException("filename is null or empty.");
                }

                if (!File.Exists(filename))
                {
                    throw new FileNotFoundException("'" + filename + "' not found.");
                }
            }

            if (string.IsNullOrEmpty(outputFilename))
            {
                throw new ArgumentException("outputFilename is null or empty.");
            }

            // local

            bool bResult = true;

            FileStream inputFileStream = null;
            FileStream outputFileStream = null;

            // operations

            try
            {
                // create output file

                outputFileStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write);
                // FileMode.Create truncates any existing output, so parts are appended from offset
                // zero.
                outputFileStream.Seek(0, SeekOrigin.Begin);

                // join files

                foreach (string filename in files)
                {
                    // Parts are appended in the order given in files.
                    inputFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    inputFileStream.Seek(0, SeekOrigin.Begin);

                    // A part that fails to copy fails the join; an empty part has nothing to copy.
                    if (inputFileStream.Length > 0 && !CopyBytes(inputFileStream, inputFileStream.Length, outputFileStream, inputFileStream.Length))
                    {
                        bResult = false;
                        break;
                    }

                    // Flushing after each part pushes that part's bytes to the file before the
                    // next part opens.
                    outputFileStream.Flush();

                    // clean-up

                    inputFileStream.Close();
                    inputFileStream.Dispose();
                    inputFileStream = null;
                }
            }
            catch
            {
                // The output file is left partly written when joining fails.
                bResult = false;
            }
            finally
            {
                // clean-up

                if (inputFileStream != null)
                {
                    // Closes the part that was open when an exception stopped the loop.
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

            // return

            return bResult;
        }

        /// <summary>
        /// Generates/sets a normalized file path, in acceptance to the specification.
        /// </summary>
        /// <param name="path">The path of a file or folder.</param>
        /// <param name="replacement">
        /// A Unicode character to use in-place of an unaccepted/invalid Unicode character in reference to the specifications.
        /// </param>
        /// <returns>A normalized filename path.</returns>
        public static string NormalizeFilePath(string path, char replacement)
        {
            // exceptions

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path is null or empty.");
            }

            // local

            StringBuilder normalizedPath = new StringBuilder();

            // perform normalization

            int pathStartOffset = path.IndexOf(":\\");

            // When no ":\" is found, IndexOf returns -1 and the offset becomes 1, so the first
            // character is kept as is; with "C:\dir" the offset is 3 and "C:\" is kept.
            pathStartOffset += 2;

            normalizedPath.Append(path.Substring(0, pathStartOffset));

            for (int i = pathStartOffset; i < path.Length; i++)
            {
                // Only characters after the drive prefix are checked, so the drive colon is never
                // replaced.
                if
                (
                   path[i] != ':' &&
                   path[i] != '*' &&
                   path[i] != '?' &&
                   path[i] != '"' &&
                   path[i] != '<' &&
                   path[i] != '>' &&
                   path[i] != '|'
                )
                {
                    normalizedPath.Append(path[i]);
                }
                else
                {
                    normalizedPath.Append(replacement);
                }
            }

            // return normalized path

            return normalizedPath.ToString();
        }

        /// <summary>
        /// Securely deletes a file from the disk.
        /// </summary>
        /// <param name="filename">The file to permanently destroy.</param>
        /// <param name="shredOption">The level of destruction to use.</param>
        /// <returns>A Boolean value, True if all bytes of the file were destroyed and the file deleted, otherwise false.</returns>
        public static bool ShredFile(string filename, ShredOption shredOption)
        {
            // exceptions

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("filename is null or empty.");
            }

            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("'" + filename + "' not found.");
            }

            // initial checks

            if (shredOption == ShredOption.NoShred)
            {
                // NoShred leaves the file in place and still reports success.
                return true;
            }

            // local

            FileStream fileStream = null;
            bool bResult = false;

            // perform destruction

            try
            {
                // WriteThrough asks the OS to write each buffer through to disk instead of holding
                // it in cache.
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Write, FileShare.Write, 2048, FileOptions.WriteThrough);

                // modify the size of the file if necessary

                if (fileStream.Length < 2048)
                {
                    // Files shorter than 2048 bytes are grown to one full buffer so the
                    // end-of-file seek below never goes before offset zero.
                    fileStream.SetLength(2048);
                }

                // create a buffer

                byte[] data = new byte[2048];

                // handle specific shred option

                if (shredOption == ShredOption.Minimal)
                {
                    // create instance of random class

                    Random random = new Random();

                    // beginning of file

                    random.NextBytes(data);
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.Write(data, 0, data.Length);

                    // ending of file

                    random.NextBytes(data);
                    // For files under 4096 bytes this block overlaps the first one, which writes
                    // the same region twice.
                    fileStream.Seek(-data.Length, SeekOrigin.End);
                    fileStream.Write(data, 0, data.Length);
                }

                if (shredOption == ShredOption.Standard)
                {
                    Random random = new Random();

                    int bytesWritten = 0;

                    // The single pass writes random data across the whole length in 2048-byte
                    // blocks, ending with a partial block.
                    while (fileStream.Length - bytesWritten > data.Length)
                    {
                        random.NextBytes(data);
                        fileStream.Write(data, 0, data.Length);
                        bytesWritten += data.Length;
                    }

                    if (fileStream.Length - bytesWritten > 0)
                    {
                        random.NextBytes(data);
                        // The remainder is under 2048 bytes here, so the conversion to int always
                        // fits.
                        fileStream.Write(data, 0, Convert.ToInt32(fileStream.Length - bytesWritten));
                    }
                }

                if (shredOption == ShredOption.Thorough)
                {
                    Random rand = new Random();

                    // Pass 0 writes the zero-filled buffer, pass 1 writes all 255 bytes, and pass
                    // 2 writes fresh random bytes for each block.
                    for (int steps = 0; steps < 3; steps++)
                    {
                        // Each pass must restart at offset zero to overwrite the whole file again.
                        fileStream.Seek(0, SeekOrigin.Begin);

                        if (steps == 1)
                        {
                            // fill the byte array with 255

                            Collections.FillByteArray(data, 255);
                        }

                        int bytesWritten = 0;

                        while (fileStream.Length - bytesWritten > data.Length)
                        {
                            if (steps == 2)
                            {
                                rand.NextBytes(data);
                            }
                            fileStream.Write(data, 0, data.Length);
                            bytesWritten += data.Length;
                        }

                        if (fileStream.Length - bytesWritten > 0)
                        {
                            if (steps == 2)
                            {
                                rand.NextBytes(data);
                            }
                            fileStream.Write(data, 0, Convert.ToInt32(fileStream.Length - bytesWritten));
                        }
                    }
                }

                // clean-up

                fileStream.Close();
                // The handle must be released before the file can be renamed or deleted.
                fileStream.Dispose();
                fileStream = null;

                // continue shredding, by renaming file with an alphanumeric filename

                string alphaNumericChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                // Each rename uses one character from alphaNumericChars, so renameSteps must not
                // exceed its 36 characters.
                int renameSteps = 10; // times to rename file.
                StringBuilder suffix = new StringBuilder();

                // rename a maximum of 'renameSteps' times

                if (shredOption == ShredOption.Standard)
                {
                    renameSteps = 20;
                }
                if (shredOption == ShredOption.Thorough)
                {
                    renameSteps = 36;
                }

                // Pass i replaces every name character except dots with alphaNumericChars[i], so
                // "a.txt" becomes "A.AAA", then "B.BBB", and so on, keeping the length and dot
                // positions.
                for (int i = 0; i < renameSteps; i++)
                {
                    for (int j = filename.Length - 1; j >= 0; j--)
                    {
                        // Scanning right to left stops at the last separator and keeps the folder
                        // prefix, so only the file name is rewritten.
                        if (filename[j] == '\\' || filename[j] == '/')
                        {
                            suffix.Insert(0, filename.Substring(0, j + 1));
                            break;
                        }
                        else
                        {
                            if (filename[j] == '.')
                            {
                                suffix.Insert(0, '.');
                            }

                            if (filename[j] != '.')
                            {
                                suffix.Insert(0, alphaNumericChars[i]);
                            }
                        }
                    }

                    // If the target name already exists the move throws and shredding stops with
                    // false, leaving the file under its latest name.
                    File.Move(filename, suffix.ToString());

                    filename = suffix.ToString();
                    suffix.Remove(0, suffix.Length); // reset suffix.
                }

                // delete file

                File.Delete(filename);

                bResult = true;
            }
            catch
            {
                // Any failure in overwriting, renaming or deleting yields false, and the file may
                // be left overwritten and renamed.
                bResult = false;
            }
            finally
            {
                // clean-up

                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }

            // return

            return bResult;
        }

        /// <summary>
        /// Securely deletes a folder and it's contents from the disk.
        /// </summary>
        /// <param name="folder">The folder to permanently destroy.</param>
        /// <param name="shredOption">The level of destruction to use.</param>
        /// <returns>A Boolean value, True if all bytes of the folder and it's contents were destroyed and the folder deleted, otherwise false.</returns>
        public static bool ShredFolder(string folder, ShredOption shredOption)
        {
            // exceptions

            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentException("folder is null or empty.");
            }

            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("'" + folder + "' not found.");
            }

            // initial checks

            if (shredOption == ShredOption.NoShred)
            {
                // NoShred leaves the folder in place and still reports success.
                return true;
            }

            // Success is assumed unless a file fails to shred, or a rename or the delete throws.
            bool bResult = true;

            // local

            try
            {
                // shred every file inside, subfolders included, before the folder goes

                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    if (!ShredFile(file, shredOption))
                    {
                        return false;
                    }
                }

                // a trailing separator would keep the full name on every rename

                folder = folder.TrimEnd('\\', '/');

                // continue shredding, by renaming folder with an alphanumeric name

                string alphaNumericChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                int renameSteps = 10; // times to rename folder.
                StringBuilder suffix = new StringBuilder();

                // rename a maximum of 'renameSteps' times

                if (shredOption == ShredOption.Standard)
                {
                    renameSteps = 20;
                }

                if (shredOption == ShredOption.Thorough)
                {
                    renameSteps = 36;
                }

                // perform renaming

                for (int i = 0; i < renameSteps; i++)
                {
                    // Only the last path segment is rewritten, and dots are kept.
                    for (int j = folder.Length - 1; j >= 0; j--)
                    {
                        if (folder[j] == '\\' || folder[j] == '/')
                        {
                            suffix.Insert(0, folder.Substring(0, j + 1));
                            break;
                        }
                        else
                        {
                            if (folder[j] == '.')
                            {
                                suffix.Insert(0, '.');
                            }

                            if (folder[j] != '.')
                            {
                                suffix.Insert(0, alphaNumericChars[i]);
                            }
                        }
                    }

                    Directory.Move(folder, suffix.ToString());

                    folder = suffix.ToString();
                    suffix.Remove(0, suffix.Length); // reset suffix.
                }

                // delete folder

                Directory.Delete(folder, true);
            }
            catch
            {
                // A failure partway leaves the folder under whichever name it was last moved to.
                bResult = false;
            }

            // return

            return bResult;
        }

        /// <summary>
        /// Splits a file into one or more smaller files without modifying the original file.
        /// </summary>
        /// <param name="filename">The filename to split into one or more files.</param>
        /// <param name="maxSegmentLength">The maximum file length before the file is split into two or more smaller files.</param>
        /// <returns>A Boolean value, True if the original file was split into the specified number of files, otherwise false.</returns>
        public static bool SplitFile(string filename, int maxSegmentLength)
        {
            // exceptions

            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("filename is null or empty.");
            }

            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("'" + filename + "' not found.");
            }

            // check

            bool bResult = true;
            // Pieces are numbered from 001 with three digits, for example "data.bin.001".
            int count = 1;

            // test if file length is too small to split
            // this will also handle files which already exist on
            // the target device.

            FileInfo fileInfo = new FileInfo(filename);

            // split is unnecessary
            if (fileInfo.Length < maxSegmentLength)
            {
                // A file smaller than one segment is copied whole to the ".001" name, replacing
                // any existing piece.
                if (File.Exists(filename + "." + count.ToString("D3")))
                {
                    File.Delete(filename + "." + count.ToString("D3"));
                }
                fileInfo.CopyTo(filename + "." + count.ToString("D3"));

                // clean-up

                fileInfo = null;

                return bResult;
            }

            // clean-up

            fileInfo = null;

            // local

            FileStream inputFileStream = null;
            FileStream outputFileStream = null;
            string outputFilename;

            // open file

            try
            {
                // No other pieces are deleted, so stale higher-numbered pieces from an earlier
                // split may remain.
                inputFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                inputFileStream.Seek(0, SeekOrigin.Begin);

                // chunkify into filename.nnn files

                long inputFileLength = inputFileStream.Length;

                // Every pass advances Position by one segment through CopyBytes, which is what
                // ends the loop; a copy that fails ends it too, and fails the split.
                while (bResult && inputFileStream.Position < inputFileStream.Length)
                {
                    // create new file

                    outputFilename = filename + "." + count.ToString("D3");
                    // keep track of the number of files which 
                    // comprise the original file.
                    count++;

                    // FileMode.Create overwrites a piece that already exists with the same number.
                    outputFileStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write);
                    outputFileStream.Seek(0, SeekOrigin.Begin);

                    // copy data to new file (via chunkifying)

                    // perform copy

                    if ((inputFileLength - inputFileStream.Position) >= maxSegmentLength)
                    {
                        // A full segment is taken while at least maxSegmentLength bytes remain, so
                        // a 2500-byte file with segments of 1000 gives pieces of 1000, 1000 and
                        // 500.
                        bResult = CopyBytes(inputFileStream, inputFileLength, outputFileStream, maxSegmentLength);
                    }
                    else
                    {
                        // The remainder is passed as a long, which selects the long overload of
                        // CopyBytes.
                        bResult = CopyBytes(inputFileStream, inputFileLength, outputFileStream, inputFileStream.Length - inputFileStream.Position);
                    }

                    outputFileStream.Flush();

                    // clean-up

                    outputFileStream.Close();
                    outputFileStream.Dispose();
                    outputFileStream = null;
                }
            }
            catch
            {
                // Pieces already written are kept when splitting fails.
                bResult = false;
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

            // return

            return bResult;
        }
        #endregion
        #endregion
    }
}
