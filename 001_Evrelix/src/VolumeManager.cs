using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Evrelix
{
    public partial class IO
    {
        public partial class Storage
        {
            public partial class Kymera
            {
                public sealed partial class VolumeManager
                {
                    #region Methods

                    #region Resource Menus

                    /// <summary>
                    /// Extracts a resource from the volume.
                    /// </summary>
                    /// <returns>True if successfull. Returns false for anything else.</returns>
                    public bool ExtractResource(string kiri, MemoryStream stream)
                    {
                        // Every public method here makes this closed check first, so a closed
                        // volume throws before any argument is looked at.
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        if (stream == null)
                        {
                            throw new ArgumentNullException("stream");
                        }

                        // Reset the stream.
                        stream.SetLength(0);

                        // result stays false on every early return; only a completed read, decode
                        // and copy into the caller's stream sets it to true.
                        bool result = false;

                        // kiri check. If it translates to an alias we will look for the alias.
                        if (kiri.StartsWith("@"))
                        {
                            // A kiri starting with "@" is replaced by the kiri the alias table
                            // maps it to; an empty mapping ends the call with false and leaves
                            // _methodStatus as it was.
                            kiri = _aliases[kiri];

                            if (kiri == string.Empty)
                            {
                                return result;
                            }
                        }

                        // Validate kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            // Source and Status are set together, so a caller that gets false can
                            // read from _methodStatus which kiri failed and for what reason.
                            _methodStatus.Source = kiri;
                            _methodStatus.Status = MethodStatusResult.InvalidKiri;
                            return result;
                        }

                        // An empty resource table returns false without touching _methodStatus,
                        // unlike the not-found case just below, which records ResourceNotFound.
                        if (_resources.Count == 0)
                        {
                            return result;
                        }

                        if (!_resources.ContainsKey(kiri))
                        {
                            _methodStatus.Source = kiri;
                            _methodStatus.Status = MethodStatusResult.ResourceNotFound;
                            return result;
                        }

                        // Role security test
                        if (!_roles.CanReadResource(kiri))
                        {
                            // The role check is tried first; only when it refuses is a password
                            // looked up in _passwords under the same kiri and checked by
                            // _roles.ValidateResource. A kiri with no stored password fails at
                            // once, and either failure is reported as PasswordFailure.
                            if (!_passwords.Contains(kiri) || !_roles.ValidateResource(kiri, _passwords[kiri]))
                            {
                                _methodStatus.Source = kiri;
                                _methodStatus.Status = MethodStatusResult.PasswordFailure;
                                return result;
                            }
                        }

                        // This is the live entry from the resource table, not the separate object
                        // GetResourceInfo hands out.
                        ResourceInfo ri = _resources[kiri];

                        // An entry with offset 0 or a ProcessedLength of 0 has nothing to read, so
                        // the call returns false here without setting a status.
                        if (ri.Offset == 0L || ri.ProcessedLength == 0)
                        {
                            return result;
                        }

                        // Extract.
                        byte[] extractBytes = new byte[ri.ProcessedLength];

                        // Reads ProcessedLength bytes starting at Offset from the shared stream,
                        // turns them back into content through ProcessResource using the volume's
                        // id and schemes, then sizes the caller's stream and writes the result
                        // into it. For an entry at offset 4096 with a ProcessedLength of 200,
                        // bytes 4096 through 4295 are read.
                        try
                        {
                            _fileStream.Seek(ri.Offset, SeekOrigin.Begin);
                            _fileStream.Read(extractBytes, 0, ri.ProcessedLength);
                            extractBytes = ProcessResource(ri, extractBytes, _id, _schemes.CompressionScheme, _schemes.EncryptionScheme, _schemes.BinaryEncoding);
                            // The earlier SetLength(0) moved the position of the caller's stream
                            // back to 0, so the write starts at the beginning and leaves the
                            // position at the end; a reader must seek back to 0 before reading.
                            stream.SetLength(extractBytes.Length);
                            stream.Write(extractBytes, 0, extractBytes.Length);
                            _methodStatus.Source = string.Empty;
                            _methodStatus.Status = MethodStatusResult.Success;
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            // Any exception from seeking, reading or decoding is caught here, its
                            // full text becomes the status source and false is returned. The
                            // caller's stream was emptied at the start and is written only after
                            // ProcessResource returns, so a decoding failure leaves it empty.
                            _methodStatus.Source = ex.ToString();
                            _methodStatus.Status = MethodStatusResult.MethodException;
                            return result;
                        }
                        finally
                        {
                            // Setting these locals to null only drops references; the entry in the
                            // resource table is not touched.
                            extractBytes = null;
                            ri = null;
                        }

                        return result;
                    }

                    /// <summary>
                    /// Checks to see if a given folder already exists.
                    /// </summary>
                    public bool FolderExists(string kiri)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        // A null or empty kiri throws, while a malformed one only returns false a
                        // few lines below, so callers that pass user input need to guard both
                        // ways.
                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri");
                        }

                        // Validate kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            return false;
                        }

                        // A true result needs only the exact kiri to be a key in _folders; the
                        // count test is just an early exit for an empty table.
                        if (_folders.Count == 0)
                        {
                            return false;
                        }

                        if (!_folders.ContainsKey(kiri))
                        {
                            return false;
                        }

                        return true;
                    }

                    /// <summary>
                    /// Gets the FolderInfo object from the volume.
                    /// </summary>
                    /// <param name="kiri">Folder kiri.</param>
                    /// <returns>FolderInfo object. Returns null if kiri is not found in the volume.</returns>
                    public FolderInfo GetFolderInfo(string kiri)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            // As in FolderExists, null or empty throws while any other miss
                            // returns null.
                            throw new ArgumentException("kiri");
                        }

                        FolderInfo result = null;

                        // Validate kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            return result;
                        }

                        // There are no folders, so there is no way a folder can exist.
                        if (_folders.Count == 0)
                        {
                            return result;
                        }

                        // Keep array save.
                        if (!_folders.ContainsKey(kiri))
                        {
                            return result;
                        }

                        // The stored FolderInfo itself is returned, not a copy, so a caller that
                        // changes it, for example its IsHidden flag, changes the in-memory catalog
                        // that Serialize writes out.
                        result = _folders[kiri];

                        return result;
                    }

                    /// <summary>
                    /// Gets a list of sub-folder kiris.
                    /// </summary>
                    public string[] GetFolders(string kiri, bool includeHidden)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        // Validate kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            // An invalid kiri gives an empty array rather than an exception.
                            return new string[0];
                        }

                        // No folders, so there is no way a folder can exist.
                        if (_folders.Count == 0)
                        {
                            return new string[0];
                        }

                        // A kiri without a trailing slash is replaced by what Kymera.GetKiriPath
                        // returns for it, and that value is then used as the parent prefix.
                        if (!kiri.EndsWith("/"))
                        {
                            kiri = Kymera.GetKiriPath(kiri);
                        }

                        List<string> result = new List<string>();

                        // The root directory thing, AKA non-clauseable.
                        if (kiri == "/")
                        {
                            // At the root a folder key is top level when the first slash after
                            // position 0 is its last character. For "/docs/" IndexOf('/', 1) is 5,
                            // the last index, so it is added; for "/docs/img/" it is 5 while the
                            // last index is 9, so it is skipped. The key "/" fails the length
                            // test, and root results are full keys.
                            foreach (KeyValuePair<string, FolderInfo> pair in _folders)
                            {
                                // Folders whose IsHidden flag is set are kept only when
                                // includeHidden is true; the same filter is used by every listing
                                // in this class.
                                if (includeHidden || (!includeHidden && !pair.Value.IsHidden))
                                {
                                    if ((pair.Key.Length > 1) && (pair.Key.IndexOf('/', 1) == pair.Key.Length - 1))
                                    {
                                        result.Add(pair.Key);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (KeyValuePair<string, FolderInfo> pair in _folders)
                            {
                                if (includeHidden || (!includeHidden && !pair.Value.IsHidden))
                                {
                                    // Below the root the prefix is compared case-sensitively with
                                    // the invariant culture, unlike the resource listings, which
                                    // ignore case.
                                    if (pair.Key.StartsWith(kiri, StringComparison.InvariantCulture))
                                    {
                                        // Only the first path segment after the parent is kept,
                                        // wrapped in slashes. With kiri "/docs/" and key
                                        // "/docs/img/raw/", fetched is "img/raw/", the split gives
                                        // "img" and "raw", and "/img/" is added. The key "/docs/"
                                        // itself leaves an empty remainder and adds nothing.
                                        string fetched = pair.Key.Substring(kiri.Length);
                                        string[] split = fetched.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                                        // Many deeper keys share the same first segment, so the
                                        // Contains check adds each child name once; with
                                        // "/docs/img/" and "/docs/img/raw/" present, "/img/" still
                                        // appears only once.
                                        if ((split.Length > 0) && (!result.Contains("/" + split[0] + "/")))
                                        {
                                            result.Add("/" + split[0] + "/");
                                        }
                                    }
                                }
                            }
                        }

                        // The list is sorted with the default string comparer, which follows the
                        // current culture, and returned as an array.
                        result.Sort();
                        return result.ToArray();
                    }

                    /// <summary>
                    /// Gets the ResourceInfo from the volume.
                    /// </summary>
                    /// <param name="kiri">Method accepts both kiris and aliases.</param>
                    /// <returns>ResourceInfo object copy. Returns null if kiri is not found in the volume.</returns>
                    public ResourceInfo GetResourceInfo(string kiri)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri null or empty.");
                        }

                        ResourceInfo result = null;

                        // Check for valid alias.
                        if (kiri.StartsWith("@"))
                        {
                            // Aliases are resolved as in ExtractResource; an empty mapping gives
                            // null.
                            kiri = _aliases[kiri];

                            if (kiri == string.Empty)
                            {
                                return result;
                            }
                        }

                        // Validate kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            // Unlike ExtractResource, misses here return null without setting
                            // _methodStatus, and there is no role or password test for reading an
                            // entry's details.
                            return result;
                        }

                        if (!_resources.ContainsKey(kiri))
                        {
                            return result;
                        }

                        // The caller receives a new ResourceInfo constructed from the stored entry
                        // rather than the entry held in the table.
                        result = new ResourceInfo(_resources[kiri]);

                        return result;
                    }

                    /// <summary>
                    /// Returns a list of every resource.
                    /// </summary>
                    public List<string> GetResources(bool includeHidden)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        List<string> result = new List<string>();

                        // An empty table gives an empty list, never null.
                        if (_resources.Count == 0)
                        {
                            return result;
                        }

                        foreach (KeyValuePair<string, ResourceInfo> pair in _resources)
                        {
                            if (includeHidden || (!includeHidden && !pair.Value.IsHidden))
                            {
                                // The name comes from the entry's Kiri field rather than the key;
                                // UpdateResourceInLists sets both to the same value when it
                                // re-keys an entry, so they agree. These results are full kiris,
                                // unlike the folder-scoped overloads below.
                                result.Add(pair.Value.Kiri);
                            }
                        }

                        result.Sort();

                        return result;
                    }

                    /// <summary>
                    /// Gets a list of all resources in a folder.
                    /// </summary>
                    public List<string> GetResources(string kiri, bool includeHidden)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        List<string> result = new List<string>();

                        // Validate kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            return result;
                        }

                        if (_folders.Count == 0)
                        {
                            return result;
                        }

                        if (_resources.Count == 0)
                        {
                            return result;
                        }

                        // The folder must be catalogued in _folders; after that kiri is used as a
                        // plain text prefix of resource keys, so a remainder is a bare name only
                        // when kiri ends with the separator.
                        if (!_folders.ContainsKey(kiri))
                        {
                            return result;
                        }

                        foreach (KeyValuePair<string, ResourceInfo> pair in _resources)
                        {
                            if (includeHidden || (!includeHidden && !pair.Value.IsHidden))
                            {
                                // Keys ending in "/" are skipped, and a key no longer than the
                                // folder kiri cannot have a name after it.
                                if ((!pair.Key.EndsWith("/")) && (pair.Key.Length > kiri.Length))
                                {
                                    // The prefix comparison ignores case, so "/Docs/a.txt" is
                                    // found under "/docs/".
                                    if (pair.Key.StartsWith(kiri, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Only direct children are listed: with folder "/docs/",
                                        // key "/docs/a.txt" gives "a.txt", which is added, while
                                        // "/docs/img/b.png" gives "img/b.png", which contains a
                                        // slash and is skipped. Results are bare names, not full
                                        // kiris.
                                        string fetched = pair.Key.Substring(kiri.Length);

                                        // Since the prefix match ignores case, keys such as
                                        // "/docs/a.txt" and "/DOCS/a.txt" both yield "a.txt"; the
                                        // Contains check keeps only one of them.
                                        if (!fetched.Contains("/") && !result.Contains(fetched))
                                        {
                                            result.Add(fetched);
                                        }
                                    }
                                }
                            }
                        }

                        result.Sort();

                        return result;
                    }

                    /// <summary>
                    /// Gets a list of all resources in a folder that match the mask.
                    /// </summary>
                    public List<string> GetResources(string kiri, string mask, bool includeHidden)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        // A null or empty mask throws; the plain folder listing is the overload
                        // without a mask.
                        if (string.IsNullOrEmpty(mask))
                        {
                            throw new ArgumentException("mask is null or empty.");
                        }

                        List<string> result = new List<string>();

                        // Validate kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            return result;
                        }

                        if (_folders.Count == 0)
                        {
                            return result;
                        }

                        if (_resources.Count == 0)
                        {
                            return result;
                        }

                        if (!_folders.ContainsKey(kiri))
                        {
                            return result;
                        }

                        // Mask.
                        StringBuilder sb = new StringBuilder("^");
                        // The wildcard mask is turned into an anchored regular expression: "*"
                        // becomes ".*", "?" becomes ".", and each character listed in escapeChars
                        // is preceded by a backslash so it matches itself. For "*.txt" the pattern
                        // is "^.*\.txt$", and for "img?.png" it is "^img.\.png$".
                        string escapeChars = "()[]{}|\\+^$.";

                        foreach (char c in mask)
                        {
                            // appended records whether a branch already wrote the character, so
                            // that the plain copy at the end does not write it again; the branches
                            // do not overlap, because neither '*' nor '?' is in escapeChars.
                            bool appended = false;

                            // Asterisk to Regex code.
                            if (c == '*')
                            {
                                sb.Append(".*");
                                appended = true;
                            }

                            // Question mark to Regex code.
                            if (c == '?')
                            {
                                sb.Append(".");
                                appended = true;
                            }

                            if (escapeChars.Contains(Convert.ToString(c)))
                            {
                                sb.Append("\\");
                                sb.Append(c);
                                appended = true;
                            }

                            if (!appended)
                            {
                                // Characters outside those sets, such as letters, digits and "_",
                                // are copied unchanged and match themselves.
                                sb.Append(c);
                            }
                        }

                        sb.Append("$");
                        // The expression is built with no options, so the mask matches
                        // case-sensitively even though the folder prefix above was compared
                        // ignoring case; "*.TXT" does not match "a.txt".
                        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(sb.ToString());
                        // Don't need anymore, so lets clear it.
                        sb = null;

                        foreach (KeyValuePair<string, ResourceInfo> pair in _resources)
                        {
                            if (includeHidden || (!includeHidden && !pair.Value.IsHidden))
                            {
                                if ((!pair.Key.EndsWith("/")) && (pair.Key.Length > kiri.Length))
                                {
                                    if (pair.Key.StartsWith(kiri, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        string fetched = pair.Key.Substring(kiri.Length);

                                        // The mask is tested only against the bare name after the
                                        // folder prefix, and the anchors make it cover the whole
                                        // name: "*.txt" matches "a.txt" but not "a.txt.bak".
                                        if (!fetched.Contains("/") && !result.Contains(fetched) && reg.IsMatch(fetched))
                                        {
                                            result.Add(fetched);
                                        }
                                    }
                                }
                            }
                        }

                        result.Sort();

                        return result;
                    }

                    /// <summary>
                    /// Gets a list of all resources in a set of roles.
                    /// </summary>
                    public List<string> GetResources(string[] roles, bool includeHidden)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (roles == null)
                        {
                            throw new ArgumentNullException("roles");
                        }

                        List<string> result = new List<string>();

                        // An empty roles array gives an empty list; a null one threw just above.
                        if (roles.Length == 0)
                        {
                            return result;
                        }

                        foreach (string role in roles)
                        {
                            // Role names unknown to _roles are skipped without any status.
                            if (_roles.Contains(role))
                            {
                                Security.CompactRoleInfo cri = _roles[role];

                                if (cri != null)
                                {
                                    // Each role's resource names are kept only if they are keys in
                                    // _resources, so names the role holds that are not in the
                                    // table are not returned.
                                    string[] resources = cri.GetResources();

                                    foreach (string resource in resources)
                                    {
                                        if (_resources.ContainsKey(resource))
                                        {
                                            ResourceInfo ri = _resources[resource];

                                            if (ri != null)
                                            {
                                                if (includeHidden || (!includeHidden && !ri.IsHidden))
                                                {
                                                    // These are full kiris as stored in the role,
                                                    // filtered by the hidden flag of the matching entry.
                                                    result.Add(resource);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        result.Sort();
                        return result;
                    }

                    /// <summary>
                    /// Hashes each resource's stored bytes exactly as they lie in the volume,
                    /// before any decoding, and compares the result with the entry's IntegrityHash;
                    /// the kiris that differ are returned, and an empty array means every entry
                    /// matched or there were no resources.
                    /// </summary>
                    public string[] IntegrityCheck()
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        List<string> results = new List<string>();

                        if (_resources.Count == 0)
                        {
                            return results.ToArray();
                        }

                        FileStream fs = null;
                        byte[] buffer = null;
                        // The buffer is sized for the volume's hash scheme and cleared; if the
                        // scheme matches none of the four branches below, this cleared buffer is
                        // what gets compared.
                        byte[] hashResult = new byte[Security.Hashes.GetHashSchemeByteLength(_schemes.HashScheme)];
                        Security.Hashes.Clear(hashResult);

                        try
                        {
                            // Integrity is checked against the volume's own stored bytes, through the
                            // stream that holds the volume open.
                            fs = _fileStream;

                            foreach (KeyValuePair<string, ResourceInfo> pair in _resources)
                            {
                                // Every entry gets its own seek to its offset, so the order in
                                // which the table is enumerated does not matter.
                                fs.Seek(pair.Value.Offset, SeekOrigin.Begin);
                                buffer = new byte[pair.Value.ProcessedLength];
                                fs.Read(buffer, 0, pair.Value.ProcessedLength);

                                // CRC32 is computed from the bytes alone, while the MD5, Sha256
                                // and Sha512 branches also pass _id.GetHash128(), so those hashes
                                // depend on the volume's id and match only IntegrityHash values
                                // made with the same id.
                                if (_schemes.HashScheme == Security.Hashes.HashScheme.CRC32)
                                {
                                    hashResult = Security.Hashes.CRC32.GetHash(buffer);
                                }

                                if (_schemes.HashScheme == Security.Hashes.HashScheme.MD5)
                                {
                                    hashResult = Security.Hashes.MD5.GetHash(buffer, _id.GetHash128());
                                }

                                if (_schemes.HashScheme == Security.Hashes.HashScheme.Sha256)
                                {
                                    hashResult = Security.Hashes.Sha256.GetHash(buffer, _id.GetHash128());
                                }

                                if (_schemes.HashScheme == Security.Hashes.HashScheme.Sha512)
                                {
                                    hashResult = Security.Hashes.Sha512.GetHash(buffer, _id.GetHash128());
                                }

                                buffer = null;

                                // A resource is reported by its Kiri when Security.Hashes.Equals
                                // finds that the computed hash and the stored IntegrityHash
                                // differ.
                                if (!Security.Hashes.Equals(hashResult, pair.Value.IntegrityHash))
                                {
                                    results.Add(pair.Value.Kiri);
                                }
                            }
                        }
                        catch
                        {
                            // A read that fails checks nothing, so it is not reported as intact.
                            throw;
                        }
                        finally
                        {
                            // The finally block only drops local references; fs aliases
                            // _fileStream, which stays open for later calls, and an exception
                            // still reaches the caller.
                            fs = null;
                            buffer = null;
                            hashResult = null;
                        }

                        return results.ToArray();
                    }

                    /// <summary>
                    /// Checks one resource the same way as the whole-volume check and returns true
                    /// when its hash matches; the kiri is used as given, with no alias resolution
                    /// and no IsValidKiri test.
                    /// </summary>
                    public bool IntegrityCheck(string kiri)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri null or empty.");
                        }

                        bool result = true;
                        // An empty volume reports true. Any exception below, including a kiri that
                        // is not in the volume, makes the result false.
                        if (_resources.Count == 0)
                        {
                            return result;
                        }

                        FileStream fs = null;
                        byte[] buffer = null;
                        byte[] hashResult = new byte[Security.Hashes.GetHashSchemeByteLength(_schemes.HashScheme)];
                        Security.Hashes.Clear(hashResult);

                        try
                        {
                            fs = _fileStream;
                            // The lookup sits inside the try, so its failure is caught below like
                            // a failed read.
                            ResourceInfo info = _resources[kiri];
                            // A null entry skips the check, leaving result true.
                            if (info != null)
                            {
                                fs.Seek(info.Offset, SeekOrigin.Begin);
                                buffer = new byte[info.ProcessedLength];
                                fs.Read(buffer, 0, info.ProcessedLength);

                                if (_schemes.HashScheme == Security.Hashes.HashScheme.CRC32)
                                {
                                    hashResult = Security.Hashes.CRC32.GetHash(buffer);
                                }

                                if (_schemes.HashScheme == Security.Hashes.HashScheme.MD5)
                                {
                                    hashResult = Security.Hashes.MD5.GetHash(buffer, _id.GetHash128());
                                }

                                if (_schemes.HashScheme == Security.Hashes.HashScheme.Sha256)
                                {
                                    hashResult = Security.Hashes.Sha256.GetHash(buffer, _id.GetHash128());
                                }

                                if (_schemes.HashScheme == Security.Hashes.HashScheme.Sha512)
                                {
                                    hashResult = Security.Hashes.Sha512.GetHash(buffer, _id.GetHash128());
                                }

                                buffer = null;

                                // Only a differing hash turns the result false on this path.
                                if (!Security.Hashes.Equals(hashResult, info.IntegrityHash))
                                {
                                    result = false;
                                }
                            }
                        }
                        catch
                        {
                            // Any exception, from the lookup, the read or the hashing, gives
                            // false, unlike the whole-volume check, which rethrows.
                            result = false;
                        }
                        finally
                        {
                            fs = null;
                            buffer = null;
                            hashResult = null;
                        }

                        return result;
                    }

                    /// <summary>
                    /// Reports the IsHidden flag of a resource and accepts an alias; unlike the
                    /// other lookups it does not call IsValidKiri, and an unknown kiri gives false,
                    /// the same answer as a visible resource.
                    /// </summary>
                    public bool IsResourceHidden(string kiri)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        bool result = false;

                        if (kiri.StartsWith("@"))
                        {
                            // An alias is resolved first; an empty mapping gives false.
                            kiri = _aliases[kiri];

                            if (kiri == string.Empty)
                            {
                                return result;
                            }
                        }

                        if (_resources.ContainsKey(kiri))
                        {
                            ResourceInfo ri = _resources[kiri];

                            if (ri != null)
                            {
                                result = ri.IsHidden;
                            }
                        }

                        return result;
                    }

                    /// <summary>
                    /// Changes a resource's kiri, which may also place it in a different existing
                    /// folder, then writes the volume and returns WriteVolume's result.
                    /// </summary>
                    public bool MoveResource(string kiri, string newKiri)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri null or empty.");
                        }

                        if (string.IsNullOrEmpty(newKiri))
                        {
                            throw new ArgumentException("newKiri null or empty.");
                        }

                        // Identical kiris return true before any validity, existence or permission
                        // check, so even a kiri that is not in the volume passes this way.
                        if (kiri == newKiri)
                        {
                            return true;
                        }

                        bool result = false;

                        // Validate requested Kiri.
                        if (!Kymera.IsValidKiri(kiri))
                        {
                            // Both kiris are validated before the table is consulted; the failing
                            // one is recorded as the status source.
                            _methodStatus.Source = kiri;
                            _methodStatus.Status = MethodStatusResult.InvalidKiri;
                            return result;
                        }

                        // Validate the resource rename.
                        if (!Kymera.IsValidKiri(newKiri))
                        {
                            _methodStatus.Source = newKiri;
                            _methodStatus.Status = MethodStatusResult.InvalidKiri;
                            return result;
                        }

                        // Does kiri exist?
                        if (!_resources.ContainsKey(kiri))
                        {
                            // The source must exist; no alias resolution is done here, so an "@"
                            // name is taken literally.
                            _methodStatus.Source = kiri;
                            _methodStatus.Status = MethodStatusResult.ResourceNotFound;
                            return result;
                        }

                        // Does the folder exist that we are trying to move this resouce into?
                        if (!_folders.ContainsKey(Kymera.GetKiriPath(newKiri)))
                        {
                            // The target folder is what Kymera.GetKiriPath gives for newKiri and
                            // must already be in _folders; no folder is created here.
                            _methodStatus.Source = newKiri;
                            _methodStatus.Status = MethodStatusResult.FolderNotFound;
                            return result;
                        }

                        // Is the newname already taken?
                        if (_resources.ContainsKey(newKiri))
                        {
                            // An existing resource under newKiri is never overwritten; the move
                            // fails with ResourceExists.
                            _methodStatus.Source = newKiri;
                            _methodStatus.Status = MethodStatusResult.ResourceExists;
                            return result;
                        }

                        // Role security test
                        if (!_roles.CanUpdateResource(kiri))
                        {
                            // Only update permission on the source kiri is tested, using the same
                            // role-then-password fallback as extraction.
                            if (!_passwords.Contains(kiri) || !_roles.ValidateResource(kiri, _passwords[kiri]))
                            {
                                _methodStatus.Source = kiri;
                                _methodStatus.Status = MethodStatusResult.PasswordFailure;
                                return result;
                            }
                        }

                        // UpdateResourceInLists changes the in-memory lists before WriteVolume
                        // runs, so a false result from WriteVolume does not undo the move in
                        // memory.
                        UpdateResourceInLists(kiri, newKiri);
                        return WriteVolume();
                    }

                    #endregion

                    #region Processing

                    /// <summary>
                    /// Only used for extraction.
                    /// </summary>
                    private byte[] ProcessResource(ResourceInfo resource, byte[] content, Security.FSCID volumeID, Compression.CompressionScheme compressionScheme, Security.Encryption.EncryptionScheme encryptionScheme, ResourceBinaryEncoding binaryEncoding)
                    {
                        // Each argument is required; a null one throws at once. The compression
                        // and encryption schemes apply to the whole volume, while the per-resource
                        // options in resource say which of them were used.
                        if (resource == null)
                        {
                            throw new ArgumentNullException("resource");
                        }

                        if (content == null)
                        {
                            throw new ArgumentNullException("content");
                        }

                        if (volumeID == null)
                        {
                            throw new ArgumentNullException("id");
                        }

                        // First, lets turn that content into a boatload of bytes.
                        MemoryStream ms = null;
                        MemoryStream ms2 = null;
                        // The stored bytes are text: they are read as UTF-8 and then decoded from
                        // Base16 or Base64 according to binaryEncoding.
                        string res = Encoding.UTF8.GetString(content);

                        try
                        {
                            // binaryEncoding must be one of these two; with any other value ms
                            // stays null and the Seek below throws, which ExtractResource reports
                            // as MethodException.
                            if (binaryEncoding == ResourceBinaryEncoding.Base16)
                            {
                                ms = new MemoryStream(Conversion.Base16.StringToBytes(res));
                            }

                            if (binaryEncoding == ResourceBinaryEncoding.Base64)
                            {
                                ms = new MemoryStream(Convert.FromBase64String(res));
                            }

                            // Setting content and res to null only drops this method's references
                            // to the input; from here on the decoded bytes in ms are the data.
                            content = null;
                            res = null;

                            // Now do whatever we have to do to it.
                            ms.Seek(0, SeekOrigin.Begin);
                            // ms2 collects the output of whichever branch below applies.
                            ms2 = new MemoryStream();

                            // Nothing.
                            if (resource.CompressionOption == Compression.CompressionOption.NotCompressed && resource.EncryptionOption == Security.Encryption.EncryptionOption.NotEncrypted)
                            {
                                // With neither option set, the decoded bytes are copied through
                                // unchanged; WriteTo copies the whole buffer regardless of
                                // position.
                                ms.WriteTo(ms2);
                            }

                            // Just compression.
                            if (resource.CompressionOption != Compression.CompressionOption.NotCompressed && resource.EncryptionOption == Security.Encryption.EncryptionOption.NotEncrypted)
                            {
                                // Only the Lzma scheme is handled; with another scheme this branch
                                // writes nothing and the fallback below passes the decoded bytes
                                // on.
                                if (compressionScheme == Compression.CompressionScheme.Lzma)
                                {
                                    Compression.Lzma.DecompressMemoryStream(ms, ms2);
                                }
                            }

                            // Just encryption.
                            if (resource.CompressionOption == Compression.CompressionOption.NotCompressed && resource.EncryptionOption == Security.Encryption.EncryptionOption.Encrypted)
                            {
                                if (encryptionScheme == Security.Encryption.EncryptionScheme.Aes256)
                                {
                                    // Decryption uses volumeID.ToByteArray() and
                                    // volumeID.GetHash128() as its inputs, so the output depends
                                    // on the id of the volume that holds the resource.
                                    Security.Encryption.Aes256.DecryptMemoryStream(ms, ms2, volumeID.ToByteArray(), volumeID.GetHash128());
                                }
                            }

                            // Both.
                            if (resource.CompressionOption != Compression.CompressionOption.NotCompressed && resource.EncryptionOption == Security.Encryption.EncryptionOption.Encrypted)
                            {
                                if (encryptionScheme == Security.Encryption.EncryptionScheme.Aes256)
                                {
                                    if (compressionScheme == Compression.CompressionScheme.Lzma)
                                    {
                                        // When both options are set, one call decrypts and
                                        // decompresses, and only the Aes256 with Lzma pairing is
                                        // handled.
                                        Security.Encryption.Aes256.DecryptAndDecompressMemoryStream(ms, ms2, volumeID.ToByteArray(), volumeID.GetHash128(), Compression.CompressionScheme.Lzma);
                                    }
                                }
                            }

                            // Stream is not modified. Take it how it is and push it forward.
                            if (ms2.Length == 0)
                            {
                                // When no branch wrote anything, because no supported scheme
                                // matched or the branch produced empty output, the decoded bytes
                                // pass through unchanged; a compressed entry in a volume whose
                                // CompressionScheme is not Lzma comes back still compressed.
                                ms.WriteTo(ms2);
                            }

                            ms2.Flush();
                            // ToArray copies the contents out of ms2, so the returned array
                            // remains valid after the streams are disposed in finally.
                            return ms2.ToArray();
                        }
                        finally
                        {
                            // Both streams are closed here whether the method returns or throws.
                            if (ms != null)
                            {
                                ms.Close();
                                ms.Dispose();
                                ms = null;
                            }

                            if (ms2 != null)
                            {
                                ms2.Close();
                                ms2.Dispose();
                                ms2 = null;
                            }
                        }
                    }

                    /// <summary>
                    /// Drops one kiri from the resource table, its role, every dependency group and
                    /// the alias table; it neither writes the volume nor checks permission, so
                    /// callers do both.
                    /// </summary>
                    private void RemoveResourceFromLists(string kiri)
                    {
                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        // A kiri that is not in the table is skipped, so removing the same kiri
                        // twice does not throw at this step.
                        if(_resources.ContainsKey(kiri))
                        {
                            _resources.Remove(kiri);
                        }

                        if (_roles.ContainsResource(kiri))
                        {
                            // The owning role is found by name through GetResourceRole and the
                            // kiri is removed from it.
                            Security.CompactRoleInfo role = _roles[_roles.GetResourceRole(kiri)];

                            if (role != null)
                            {
                                role.Remove(kiri);
                            }
                        }

                        #region DependencyGroup Info
                        // Every group's member array is rebuilt without the kiri; a group whose
                        // only member was kiri is set to an empty array.
                        string[] dependencyGroups = _dependencyGroups.GetGroups(false);

                        foreach (string group in dependencyGroups)
                        {
                            List<string> dependicies = new List<string>();
                            dependicies.AddRange(_dependencyGroups[group]);

                            // List.Remove removes only the first matching entry from each group's
                            // copy.
                            dependicies.Remove(kiri);
                            _dependencyGroups[group] = dependicies.ToArray();

                            dependicies = null;
                        }
                        #endregion

                        #region Alias Info
                        // Alias entries that point at the kiri are dropped through RemoveKiri.
                        _aliases.RemoveKiri(kiri);
                        #endregion
                    }

                    /// <summary>
                    /// Removes a set of resources together with their dependencies and then writes
                    /// the volume. All checks run before anything is removed, so a failure returns
                    /// false with the catalog unchanged in memory.
                    /// </summary>
                    public bool RemoveResources(string[] kiris)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        // A null array throws; an empty one returns false rather than true.
                        if (kiris == null)
                        {
                            throw new ArgumentNullException("kiris");
                        }

                        bool result = false;

                        if (kiris.Length == 0)
                        {
                            return result;
                        }

                        // Resolve aliases and make sure every kiri is valid and may be removed.
                        for (int i = 0; i < kiris.Length; i++)
                        {
                            if (kiris[i].StartsWith("@"))
                            {
                                // The alias is resolved in place, so the caller's array ends up
                                // holding the resolved kiris.
                                kiris[i] = _aliases[kiris[i]];

                                if (kiris[i] == string.Empty)
                                {
                                    return result;
                                }
                            }

                            // A requested kiri need not exist in the table; it only has to be
                            // valid and removable.
                            if (!Kymera.IsValidKiri(kiris[i]))
                            {
                                _methodStatus.Source = kiris[i];
                                _methodStatus.Status = MethodStatusResult.InvalidKiri;
                                return result;
                            }

                            // Role security test
                            if (!_roles.CanRemoveResource(kiris[i]))
                            {
                                // Permission uses the same role-then-password fallback as
                                // elsewhere, here with CanRemoveResource.
                                if (!_passwords.Contains(kiris[i]) || !_roles.ValidateResource(kiris[i], _passwords[kiris[i]]))
                                {
                                    _methodStatus.Source = kiris[i];
                                    _methodStatus.Status = MethodStatusResult.PasswordFailure;
                                    return result;
                                }
                            }
                        }

                        // toClean holds each requested kiri followed by its dependencies; if
                        // GetDependencies returns "/b.txt" for "/a.txt", toClean becomes "/a.txt",
                        // "/b.txt". A kiri named twice or shared by two groups appears more than
                        // once, which RemoveResourceFromLists tolerates for the resource table.
                        List<string> toClean = new List<string>();

                        for(int i = 0; i < kiris.Length; i++)
                        {
                            toClean.Add(kiris[i]);
                            toClean.AddRange(_dependencyGroups.GetDependencies(kiris[i]));
                        }

                        // The dependencies go too, so each must pass the same role security test.
                        foreach (string kiri in toClean)
                        {
                            // Dependencies were not part of the first loop, so they are checked
                            // here before any removal.
                            if (!_roles.CanRemoveResource(kiri) && (!_passwords.Contains(kiri) || !_roles.ValidateResource(kiri, _passwords[kiri])))
                            {
                                _methodStatus.Source = kiri;
                                _methodStatus.Status = MethodStatusResult.PasswordFailure;
                                return result;
                            }
                        }

                        foreach (string kiri in toClean)
                        {
                            // Removal happens only after every entry passed, so the lists change
                            // all at once or not at all.
                            RemoveResourceFromLists(kiri);
                        }

                        // The result is WriteVolume's; the in-memory removal stands either way.
                        return WriteVolume();
                    }

                    /// <summary>
                    /// Moves a folder, its subfolders and the resources beneath them from the kiri
                    /// prefix to newKiri, then writes the volume and returns WriteVolume's result.
                    /// </summary>
                    public bool RenameFolder(string kiri, string newKiri)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        if (string.IsNullOrEmpty(newKiri))
                        {
                            throw new ArgumentException("newKiri is null or empty.");
                        }

                        // Invalid names, a missing source folder or an existing target all return
                        // false without setting _methodStatus.
                        if (!Kymera.IsValidKiri(kiri) || (!Kymera.IsValidKiri(newKiri)))
                        {
                            return false;
                        }

                        if (!_folders.ContainsKey(kiri))
                        {
                            return false;
                        }

                        if (_folders.ContainsKey(newKiri))
                        {
                            return false;
                        }

                        // Role security test, as MoveResource makes it, for every resource the
                        // rename moves.
                        foreach (string res in _resources.Keys)
                        {
                            // The permission check covers every resource whose key begins with the
                            // folder's kiri text, and a refusal aborts before any folder or
                            // resource is touched.
                            if (res.StartsWith(kiri) && !_roles.CanUpdateResource(res) && (!_passwords.Contains(res) || !_roles.ValidateResource(res, _passwords[res])))
                            {
                                _methodStatus.Source = res;
                                _methodStatus.Status = MethodStatusResult.PasswordFailure;
                                return false;
                            }
                        }

                        // Matching keys are gathered into mem first, so the collections are not
                        // changed while they are being enumerated.
                        List<string> mem = new List<string>();

                        foreach (KeyValuePair<string, FolderInfo> pair in _folders)
                        {
                            if (pair.Key == kiri || pair.Key.StartsWith(kiri))
                            {
                                mem.Add(pair.Key);
                            }
                        }

                        // CreateFolder runs before the folders are re-keyed; an entry already
                        // stored under a new key, such as one CreateFolder may add, is replaced by
                        // the moved copy below.
                        CreateFolder(newKiri, false);

                        foreach (string s in mem)
                        {
                            FolderInfo fi = new FolderInfo(_folders[s]);
                            // The old prefix is swapped for the new one: with kiri "/a/" and
                            // newKiri "/b/", "/a/x/" becomes "/b/x/" and "/a/" itself becomes
                            // "/b/".
                            fi.Kiri = newKiri + fi.Kiri.Substring(kiri.Length);
                            // DateTime.Now is local time; Serialize converts it to UTC when
                            // writing.
                            fi.LastWriteTime = DateTime.Now;

                            // The old key is removed before the new one is stored, so each folder
                            // ends up under exactly one key.
                            _folders.Remove(s);

                            if (!_folders.ContainsKey(fi.Kiri))
                            {
                                _folders.Add(fi.Kiri, fi);
                            }
                            else
                            {
                                _folders[fi.Kiri] = fi;
                            }
                        }

                        // mem is reused to collect the resource keys under the old prefix.
                        mem.Clear();

                        foreach (KeyValuePair<string, ResourceInfo> pair in _resources)
                        {
                            if (pair.Key == kiri || pair.Key.StartsWith(kiri))
                            {
                                mem.Add(pair.Key);
                            }
                        }

                        foreach (string res in mem)
                        {
                            // Resources under the folder are re-keyed through the same path as
                            // MoveResource, which also updates aliases, roles and dependency
                            // groups; their permission was checked above.
                            this.UpdateResourceInLists(res, newKiri + res.Substring(kiri.Length));
                        }

                        // Dropping mem only releases the list; the re-keying is already done.
                        mem = null;
                        // The result reflects whether the catalog was written.
                        return WriteVolume();
                    }

                    /// <summary>
                    /// Builds the catalog as one XML string under a Configuration root, with the
                    /// child elements always written in this fixed order.
                    /// </summary>
                    private string Serialize()
                    {
                        StringBuilder sb = new StringBuilder();
                        XmlWriter writer = null;

                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.ConformanceLevel = ConformanceLevel.Document;
                        // No XML declaration is emitted, so the string begins directly with the
                        // Configuration element.
                        settings.OmitXmlDeclaration = true;
                        writer = XmlWriter.Create(sb, settings);

                        writer.WriteStartElement("Configuration");
                        // WriteRaw inserts each fragment without escaping, so every one of these
                        // Serialize calls must return well-formed XML on its own.
                        writer.WriteRaw(_aliases.Serialize());
                        writer.WriteElementString("Comment", _comment);
                        writer.WriteRaw(_dependencyGroups.Serialize());
                        writer.WriteRaw(_encapsulatedFormat.Serialize());

                        writer.WriteStartElement("Folders");
                        foreach (KeyValuePair<string, FolderInfo> pair in _folders)
                        {
                            writer.WriteStartElement("Folder");
                            // Times are written with XmlDateTimeSerializationMode.Utc, which
                            // converts a local DateTime to UTC.
                            writer.WriteAttributeString("creationTime", XmlConvert.ToString(pair.Value.CreationTime, XmlDateTimeSerializationMode.Utc));
                            // bool.ToString writes "True" or "False".
                            writer.WriteAttributeString("isHidden", pair.Value.IsHidden.ToString());
                            writer.WriteAttributeString("lastWriteTime", XmlConvert.ToString(pair.Value.LastWriteTime, XmlDateTimeSerializationMode.Utc));
                            writer.WriteString(pair.Value.Kiri.ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();

                        writer.WriteStartElement("Generator");
                        writer.WriteAttributeString("version", _generatorVersion.ToString());
                        writer.WriteString(_generator);
                        writer.WriteEndElement();

                        writer.WriteElementString("ID", _id.ToString());
                        // LastWriteTime is stamped with the current time on every call, not taken
                        // from any stored value.
                        writer.WriteElementString("LastWriteTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Utc));

                        writer.WriteStartElement("Library");
                        writer.WriteAttributeString("version", _libraryVersion.ToString());
                        writer.WriteString(_library);
                        writer.WriteEndElement();

                        // The roles hash is computed with the volume's id and hash scheme and
                        // written as Base16 text just before the roles themselves.
                        writer.WriteElementString("RolesIntegrityHash", Conversion.Base16.BytesToString(_roles.GetIntegrityHash(_id, _schemes.HashScheme)));
                        writer.WriteRaw(_roles.Serialize());

                        writer.WriteStartElement("Schemes");
                        // Scheme values are written as their enum names.
                        writer.WriteAttributeString("binaryEncoding", _schemes.BinaryEncoding.ToString());
                        writer.WriteAttributeString("compression", _schemes.CompressionScheme.ToString());
                        writer.WriteAttributeString("encryption", _schemes.EncryptionScheme.ToString());
                        writer.WriteAttributeString("hashing", _schemes.HashScheme.ToString());
                        writer.WriteEndElement();

                        writer.WriteEndElement();

                        // Flush pushes everything buffered into the StringBuilder; the end
                        // elements were written explicitly above, so the document is complete when
                        // sb is read.
                        writer.Flush();
                        writer = null;
                        settings = null;
                        return sb.ToString();
                    }

                    /// <summary>
                    /// Sets the hidden flag of one folder; false means the kiri was invalid or not
                    /// catalogued.
                    /// </summary>
                    public bool SetFolderVisibility(string kiri, bool isHidden)
                    {
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        if (!Kymera.IsValidKiri(kiri))
                        {
                            return false;
                        }

                        if (!_folders.ContainsKey(kiri))
                        {
                            return false;
                        }

                        // The flag is set on the live FolderInfo, which the listing methods read
                        // directly.
                        _folders[kiri].IsHidden = isHidden;

                        // WriteVolume's result is ignored, so true is returned once the flag is
                        // set in memory.
                        WriteVolume();
                        return true;
                    }

                    /// <summary>
                    /// Re-keys one resource and moves every reference to it to newKiri; it does no
                    /// checks of its own and expects callers such as MoveResource and RenameFolder
                    /// to have made them.
                    /// </summary>
                    private void UpdateResourceInLists(string kiri, string newKiri)
                    {
                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }

                        if (string.IsNullOrEmpty(newKiri))
                        {
                            throw new ArgumentException("newKiri is null or empty.");
                        }

                        // The table indexer is used directly, so kiri is expected to be present;
                        // callers check this first.
                        ResourceInfo ri = _resources[kiri];

                        if (ri == null)
                        {
                            return;
                        }

                        // Kiri is changed before the entry is re-added, so the new key and the
                        // entry's Kiri field agree.
                        ri.Kiri = newKiri;
                        _resources.Remove(kiri);
                        _resources.Add(ri.Kiri, ri);

                        #region Alias Info
                        if (_aliases.ContainsKiri(kiri))
                        {
                            // The alias that TryGetAlias returns for the old kiri is pointed at
                            // newKiri; an empty string means there is nothing to update.
                            string f = this._aliases.TryGetAlias(kiri);

                            if (f != string.Empty)
                            {
                                _aliases[f] = newKiri;
                            }
                        }
                        #endregion

                        #region Role Info
                        if (_roles.ContainsResource(kiri))
                        {
                            // Role membership moves with the resource: it is removed under the old
                            // kiri and added under the new one, with the role collection passed to
                            // Add.
                            Security.CompactRoleInfo role = _roles[_roles.GetResourceRole(kiri)];
                            if (role != null)
                            {
                                role.Remove(kiri);
                                role.Add(newKiri, _roles);
                            }
                        }
                        #endregion

                        #region DependencyGroup Info
                        string[] dependencyGroups = _dependencyGroups.GetGroups(false);

                        // Every group that contains the old kiri gets the new one instead and is
                        // re-sorted; groups without it are not rewritten.
                        foreach (string group in dependencyGroups)
                        {
                            List<string> dependicies = new List<string>();
                            dependicies.AddRange(_dependencyGroups[group]);

                            if (dependicies.Contains(kiri))
                            {
                                dependicies.Remove(kiri);
                                dependicies.Add(newKiri);
                                // Sorting uses the default string comparer before the array is
                                // stored back.
                                dependicies.Sort();
                                _dependencyGroups[group] = dependicies.ToArray();
                            }
                        }
                        #endregion
                    }
                    #endregion
                    #endregion
                }
            }
        }
    }
}
