using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;


namespace Evrelix
{
    public partial class IO
    {
        /// <summary>
        /// The <see cref="Evrelix.IO.Storage"/> class holds the storage types, among them
        /// the <see cref="Evrelix.IO.Storage.Kymera"/> resource volume types.
        /// </summary>
        public partial class Storage
        {
            public partial class Kymera
            {
                /// <summary>
                /// The <see cref="Evrelix.IO.Storage.Kymera.VolumeManager"/> class provides
                /// access to a Kymera resource volume.
                /// </summary>
                public sealed partial class VolumeManager
                {
                    /// <summary>
                    /// Updates the properties of the given resources within the current volume.
                    /// This method does NOT change the contents within the resources themselves.
                    /// </summary>
                    /// <param name="resources">
                    /// An array of resources containing updated properties.  The array must contain
                    /// at least one element.
                    /// </param>
                    /// <returns>
                    /// Returns true if successful; otherwise, returns false.  If false is returned, the volume
                    /// and the resources within remain unchanged.
                    /// </returns>
                    /// <exception cref="System.InvalidOperationException">
                    /// Thrown if the current instance of the class is closed.
                    /// </exception>
                    /// <exception cref="System.ArgumentNullException">
                    /// Thrown if resources is null.
                    /// </exception>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if resources contains no elements.
                    /// </exception>
                    public bool UpdateResources(ResourceInfo[] resources)
                    {
                        // Every failure below is reported in _methodStatus, with Source set to the
                        // offending Kiri, and nothing is modified until all resources pass
                        // validation.
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        // check parameter resources before continuing
                        if (resources == null)
                        {
                            throw new ArgumentNullException("resources");
                        }

                        if (resources.Length == 0)
                        {
                            throw new ArgumentException("Resources contains no resources.");
                        }

                        bool isSuccess = false;

                        // Validation pass. It stops at the first bad resource, so the status
                        // describes only that one and the volume is left untouched.
                        for (int i = 0; i < resources.Length; i++)
                        {
                            if (!IsValidKiri(resources[i].Kiri))
                            {
                                _methodStatus.Source = resources[i].Kiri;
                                _methodStatus.Status = MethodStatusResult.InvalidKiri;

                                return isSuccess;
                            }

                            if (!_resources.ContainsKey(resources[i].Kiri))
                            {
                                _methodStatus.Source = resources[i].Kiri;
                                _methodStatus.Status = MethodStatusResult.ResourceNotFound;

                                return isSuccess;
                            }

                            // A resource the role set will not update directly can still be
                            // updated if a stored password for its Kiri validates. A missing
                            // password and a wrong one produce the same PasswordFailure status.
                            if (!_roles.CanUpdateResource(resources[i].Kiri))
                            {
                                if (!_passwords.Contains(resources[i].Kiri) ||
                                    !_roles.ValidateResource(resources[i].Kiri, _passwords[resources[i].Kiri]))
                                {
                                    _methodStatus.Source = resources[i].Kiri;
                                    _methodStatus.Status = MethodStatusResult.PasswordFailure;

                                    return isSuccess;
                                }
                            }
                        }


                        // Apply pass. Only Culture, IsHidden, MediaType and Metadata are copied
                        // from the caller. Offset, lengths and CreationTime stay as stored, so the
                        // raw bytes at Offset still match the entry when WriteVolume copies them.
                        for (int i = 0; i < resources.Length; i++)
                        {
                            ResourceInfo newResource = _resources[resources[i].Kiri];

                            newResource.Culture = resources[i].Culture;
                            // LastWriteTime is stamped here rather than taken from the caller's
                            // value.
                            newResource.LastWriteTime = DateTime.Now;
                            newResource.IsHidden = resources[i].IsHidden;
                            newResource.MediaType = resources[i].MediaType;
                            newResource.Metadata = resources[i].Metadata;

                            // The modified entry is stored back under its key. This keeps the
                            // change even if ResourceInfo is a value type.
                            _resources[resources[i].Kiri] = newResource;
                        }

                        // The changed properties reach disk only when the whole volume is
                        // rewritten. The contents are copied unchanged from the current file.
                        isSuccess = WriteVolume();

                        return isSuccess;
                    }


                    /// <summary>
                    /// Updates the properties and contents of the given resources within the current volume
                    /// using the given files.
                    /// </summary>
                    /// <param name="resources">
                    /// An array of resources containing updated properties.  The array must contain
                    /// at least one element.
                    /// </param>
                    /// <param name="files">
                    /// An array of file names containing updated contents for the resources listed in
                    /// the parallel array resources.  The array must contain at least one element, and
                    /// the array must have the same number of elements as the resources array.
                    /// </param>
                    /// <returns>
                    /// Returns true if successful; if successful, the properties of the resources
                    /// contained in resources are updated and each resource has the contents of the
                    /// a file contained in files.  Returns false if not successful.
                    /// </returns>
                    /// <exception cref="System.InvalidOperationException">
                    /// Thrown if the current instance of the class is closed.
                    /// </exception>
                    /// <exception cref="System.ArgumentNullException">
                    /// Thrown if any parameter is null.
                    /// </exception>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if resources or files contains no elements.
                    /// </exception>
                    /// <exception cref="System.IO.FileNotFoundException">
                    /// Thrown if any element within files is null or cannot be found.
                    /// </exception>
                    public bool UpdateResources(ResourceInfo[] resources, string[] files)
                    {
                        // This overload relies on files[i] belonging to resources[i]. The two
                        // arrays are each checked for being non-empty, but their lengths are never
                        // compared.
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        // check parameters resources and files before continuing
                        if (resources == null) { throw new ArgumentNullException("resources"); }
                        if (files == null) { throw new ArgumentNullException("files"); }
                        if (resources.Length == 0) { throw new ArgumentException("Resources contains no resources."); }
                        if (files.Length == 0) { throw new ArgumentException("Files contains no files."); }

                        bool isSuccess = false;

                        // This is the same validation pass as in the property-only overload. It
                        // returns false with a status and changes nothing.
                        for (int i = 0; i < resources.Length; i++)
                        {
                            if (!IsValidKiri(resources[i].Kiri))
                            {
                                _methodStatus.Source = resources[i].Kiri;
                                _methodStatus.Status = MethodStatusResult.InvalidKiri;

                                return isSuccess;
                            }

                            if (!_resources.ContainsKey(resources[i].Kiri))
                            {
                                _methodStatus.Source = resources[i].Kiri;
                                _methodStatus.Status = MethodStatusResult.ResourceNotFound;

                                return isSuccess;
                            }

                            if (!_roles.CanUpdateResource(resources[i].Kiri))
                            {
                                if (!_passwords.Contains(resources[i].Kiri) ||
                                    !_roles.ValidateResource(resources[i].Kiri, _passwords[resources[i].Kiri]))
                                {
                                    _methodStatus.Source = resources[i].Kiri;
                                    _methodStatus.Status = MethodStatusResult.PasswordFailure;

                                    return isSuccess;
                                }
                            }
                        }


                        // check that files parameter is valid
                        for (int i = 0; i < files.Length; i++)
                        {
                            if (!File.Exists(files[i]))
                            {
                                throw new FileNotFoundException("'" + files[i] + "' not found.");
                            }

                            // Empty content is refused before any entry is removed.
                            if (new FileInfo(files[i]).Length == 0)
                            {
                                _methodStatus.Source = files[i];
                                _methodStatus.Status = MethodStatusResult.ResourceStreamLength;

                                return isSuccess;
                            }
                        }


                        // empty resources desired to be changed
                        for (int i = 0; i < resources.Length; i++)
                        {
                            _resources.Remove(resources[i].Kiri);
                        }


                        // now perform the actual update
                        isSuccess = WriteVolume(resources, files);

                        return isSuccess;
                    }


                    /// <summary>
                    /// Updates the properties and contents of the given resources within the current volume
                    /// using the given <seealso cref="System.IO.MemoryStream"/> objects.
                    /// </summary>
                    /// <param name="resources">
                    /// An array of resources containing updated properties.  The array must contain
                    /// at least one element.
                    /// </param>
                    /// <param name="streams">
                    /// An array of <seealso cref="System.IO.MemoryStream"/> objects containing updated
                    /// contents for the resources listed in the parallel array resources.  The array must
                    /// contain at least one element, and the array must have the same number of elements
                    /// as the resources array.
                    /// </param>
                    /// <returns>
                    /// Returns true if successful; if successful, the properties of the resources
                    /// contained in resources are updated and each resource has the contents of the
                    /// a <see cref="System.IO.MemoryStream"/> object contained in streams.  Returns
                    /// false if not successful.
                    /// </returns>
                    /// <exception cref="System.InvalidOperationException">
                    /// When the current instance of the class is closed.
                    /// </exception>
                    /// <exception cref="System.ArgumentNullException">
                    /// Thrown if any parameter is null.
                    /// </exception>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if resources contains no elements, if streams contains no elements,
                    /// or if any stream is null or empty.
                    /// </exception>
                    public bool UpdateResources(ResourceInfo[] resources, MemoryStream[] streams)
                    {
                        // This overload relies on streams[i] belonging to resources[i]. Null and
                        // zero-length streams are rejected before anything is removed.
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        // check parameters resources and streams before continuing
                        if (resources == null) { throw new ArgumentNullException("resources"); }
                        if (streams == null) { throw new ArgumentNullException("streams"); }
                        if (resources.Length == 0) { throw new ArgumentException("Resources contains no resources"); }
                        if (streams.Length == 0) { throw new ArgumentException("Streams contains no streams."); }

                        bool isSuccess = false;

                        for (int i = 0; i < resources.Length; i++)
                        {
                            if (!IsValidKiri(resources[i].Kiri))
                            {
                                _methodStatus.Source = resources[i].Kiri;
                                _methodStatus.Status = MethodStatusResult.InvalidKiri;

                                return isSuccess;
                            }

                            if (!_resources.ContainsKey(resources[i].Kiri))
                            {
                                _methodStatus.Source = resources[i].Kiri;
                                _methodStatus.Status = MethodStatusResult.ResourceNotFound;

                                return isSuccess;
                            }

                            if (!_roles.CanUpdateResource(resources[i].Kiri))
                            {
                                if (!_passwords.Contains(resources[i].Kiri) ||
                                    !_roles.ValidateResource(resources[i].Kiri, _passwords[resources[i].Kiri]))
                                {
                                    _methodStatus.Source = resources[i].Kiri;
                                    _methodStatus.Status = MethodStatusResult.PasswordFailure;

                                    return isSuccess;
                                }
                            }
                        }


                        // check that streams parameter is valid
                        for (int i = 0; i < streams.Length; i++)
                        {
                            if (streams[i] == null)
                            {
                                throw new ArgumentException("Stream " + streams[i] + " is null.");
                            }

                            if (streams[i].Length == 0)
                            {
                                throw new ArgumentException("Stream " + streams[i] + " length is zero.");
                            }
                        }


                        // empty resources desired to be changed
                        for (int i = 0; i < resources.Length; i++)
                        {
                            _resources.Remove(resources[i].Kiri);
                        }


                        // now perform the actual update
                        isSuccess = WriteVolume(resources, streams);

                        return isSuccess;
                    }


                    /// <summary>
                    /// Updates the current volume after making changes.
                    /// </summary>
                    /// <returns>
                    /// Returns true if successful; otherwise, returns false.
                    /// </returns>
                    /// <exception cref="System.InvalidOperationException">
                    /// Thrown if the current instance of the class is closed.
                    /// </exception>
                    public bool UpdateVolume()
                    {
                        // UpdateVolume rewrites the volume from the in-memory _resources and the
                        // header data that Serialize() produces. Property changes made since
                        // opening are persisted this way.
                        if (_isClosed)
                        {
                            throw new InvalidOperationException("Volume is closed.");
                        }

                        bool isSuccess = WriteVolume();

                        return isSuccess;
                    }


                    /// <summary>
                    /// WriteNewVolume writes a header-only volume with no resource contents. It
                    /// then replaces _filename with it and reopens the read stream.
                    /// </summary>
                    private bool WriteNewVolume()
                    {
                        VolumeWriter writer = null;
                        bool isSuccess = false;

                        try
                        {
                            // Progress goes 1 → 100 → 0. The final 0 in finally tells listeners
                            // the operation has ended, whether it succeeded or failed.
                            _progress = 1;
                            RaiseProgressEvent();

                            // Closing the writer at once produces the temp file. It must exist
                            // before the original is deleted.
                            writer = new VolumeWriter(_filenameTemp, Serialize(), _schemes, _id, _culture);
                            writer.Close();

                            // Clearing the reference stops finally from closing the writer a
                            // second time.
                            writer = null;

                            // remove original
                            File.Delete(_filename);

                            // rename temp volume to original
                            File.Move(_filenameTemp, _filename);

                            _methodStatus.Source = string.Empty;
                            _methodStatus.Status = MethodStatusResult.Success;

                            _progress = 100;
                            RaiseProgressEvent();

                            isSuccess = true;
                        }
                        catch (Exception methodException)
                        {
                            // The full exception text is kept in the status before the innermost
                            // exception is rethrown. The rethrow discards the outer exception and
                            // its stack.
                            _methodStatus.Source = methodException.ToString();
                            _methodStatus.Status = MethodStatusResult.MethodException;

                            throw methodException.GetBaseException();
                        }
                        finally
                        {
                            if (writer != null)
                            {
                                writer.Close();
                                writer = null;
                            }

                            // A leftover temp file exists only when something failed before the
                            // move. Deleting it leaves the original as the volume.
                            if (File.Exists(_filenameTemp))
                            {
                                File.Delete(_filenameTemp);
                            }

                            // raw file stream used through-out the class; a failure can leave the old one open
                            if (_fileStream != null) { _fileStream.Close(); }
                            _fileStream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.None);

                            _progress = 0;
                            RaiseProgressEvent();
                        }

                        return isSuccess;
                    }


                    /// <summary>
                    /// Rewrites the volume with every entry currently in _resources. Each entry's
                    /// stored, already-processed bytes are copied raw from the open file into a
                    /// temp file, which then replaces the original.
                    /// </summary>
                    private bool WriteVolume()
                    {
                        VolumeWriter writer = null;
                        bool isSuccess = false;

                        try
                        {
                            // The header is serialized before any contents are copied. It
                            // therefore reflects _resources as it stands on entry.
                            writer = new VolumeWriter(_filenameTemp, Serialize(), _schemes, _id, _culture);

                            int resources = 0;

                            // copy contents (resource streams)
                            foreach (KeyValuePair<string, ResourceInfo> resource in _resources)
                            {
                                // ProcessedLength is the stored size, which may differ from
                                // OriginalLength. The bytes are copied as stored and are not
                                // unpacked or repacked.
                                byte[] buffer = new byte[resource.Value.ProcessedLength];

                                _fileStream.Seek(resource.Value.Offset, SeekOrigin.Begin);
                                // The count returned by Read is not checked. The buffer is assumed
                                // to be filled in one call.
                                _fileStream.Read(buffer, 0, resource.Value.ProcessedLength);

                                writer.AddNextRawResource(resource.Value, buffer);

                                buffer = null;

                                resources++;

                                // Progress is the share of entries copied so far. For example, 3
                                // of 8 entries gives 3/8 × 100 = 37.5, which Convert.ToInt32
                                // rounds to even, giving 38. The decimal division avoids the
                                // integer result 0 that int division would give.
                                _progress = Convert.ToInt32(decimal.Divide(resources, _resources.Count) * 100);
                                RaiseProgressEvent();
                            }

                            writer.Close();
                            writer = null;

                            _progress = 100;
                            RaiseProgressEvent();

                            // close up reader
                            _fileStream.Close();
                            _fileStream.Dispose();
                            _fileStream = null;


                            // remove original 
                            File.Delete(_filename);

                            // rename temp volume to original
                            File.Move(_filenameTemp, _filename);

                            _methodStatus.Source = string.Empty;
                            _methodStatus.Status = MethodStatusResult.Success;

                            isSuccess = true;
                        }
                        catch (Exception methodException)
                        {
                            _methodStatus.Source = methodException.ToString();
                            _methodStatus.Status = MethodStatusResult.MethodException;

                            throw methodException.GetBaseException();
                        }
                        finally
                        {
                            if (writer != null)
                            {
                                writer.Close();
                                writer = null;
                            }

                            if (File.Exists(_filenameTemp))
                            {
                                File.Delete(_filenameTemp);
                            }

                            // raw file stream used through-out the class; a failure can leave the old one open
                            if (_fileStream != null) { _fileStream.Close(); }
                            _fileStream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.None);

                            _progress = 0;
                            RaiseProgressEvent();
                        }

                        return isSuccess;
                    }


                    /// <summary>
                    /// Step 1 copies the entries that remain. Those being replaced were removed by
                    /// the caller. Step 2 adds each replacement from files[i].
                    /// </summary>
                    private bool WriteVolume(ResourceInfo[] resources, string[] files)
                    {
                        VolumeWriter writer = null;
                        bool isSuccess = false;

                        try
                        {
                            // Serialize() runs here, before step 2 re-adds the replaced entries to
                            // _resources. The header is built from _resources at that point.
                            writer = new VolumeWriter(_filenameTemp, Serialize(), _schemes, _id, _culture);

                            int progressCount = 0;
                            // Step 2 adds each new entry to _resources, so the total is taken once.
                            int progressTotal = _resources.Count + resources.Length;

                            // step 1: copy contents (resource streams)
                            foreach (KeyValuePair<string, ResourceInfo> resource in _resources)
                            {
                                byte[] buffer = new byte[resource.Value.ProcessedLength];

                                _fileStream.Seek(resource.Value.Offset, SeekOrigin.Begin);
                                _fileStream.Read(buffer, 0, resource.Value.ProcessedLength);

                                writer.AddNextRawResource(resource.Value, buffer);

                                buffer = null;

                                progressCount++;

                                _progress = Convert.ToInt32(decimal.Divide(progressCount, progressTotal) * 100);
                                RaiseProgressEvent();
                            }


                            // step 2: copy files to be added to volume
                            for (int i = 0; i < resources.Length; i++)
                            {
                                // get parameter file's creation Time
                                FileInfo fileInfo = new FileInfo(files[i]);
                                resources[i].CreationTime = fileInfo.CreationTime;
                                resources[i].LastWriteTime = DateTime.Now;

                                // get parameter file's Length
                                resources[i].OriginalLength = checked((int)fileInfo.Length);

                                fileInfo = null;


                                byte[] buffer = File.ReadAllBytes(files[i]);

                                // add to object's Resources collection
                                _resources.Add(resources[i].Kiri, resources[i]);

                                // Unlike step 1, AddNextResource receives the unprocessed bytes.
                                // OriginalLength has already been set from the file size.
                                writer.AddNextResource(resources[i], buffer);
                                buffer = null;

                                progressCount++;

                                _progress = Convert.ToInt32(decimal.Divide(progressCount, progressTotal) * 100);
                                RaiseProgressEvent();
                            }


                            writer.Close();
                            writer = null;


                            _progress = 100;
                            RaiseProgressEvent();


                            // close up reader
                            _fileStream.Close();
                            _fileStream.Dispose();
                            _fileStream = null;


                            // remove original 
                            File.Delete(_filename);

                            // rename temp volume to original
                            File.Move(_filenameTemp, _filename);

                            _methodStatus.Source = string.Empty;
                            _methodStatus.Status = MethodStatusResult.Success;

                            isSuccess = true;
                        }
                        catch (Exception methodException)
                        {
                            _methodStatus.Source = methodException.ToString();
                            _methodStatus.Status = MethodStatusResult.MethodException;

                            return isSuccess;
                        }
                        finally
                        {
                            if (writer != null)
                            {
                                writer.Close();
                                writer = null;
                            }

                            if (File.Exists(_filenameTemp))
                            {
                                File.Delete(_filenameTemp);
                            }

                            // raw file stream used through-out the class; a failure can leave the old one open
                            if (_fileStream != null) { _fileStream.Close(); }
                            _fileStream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.None);

                            _progress = 0;
                            RaiseProgressEvent();
                        }

                        return isSuccess;
                    }


                    /// <summary>
                    /// Same two-step rewrite as the file overload, with contents taken from memory
                    /// streams instead of files.
                    /// </summary>
                    private bool WriteVolume(ResourceInfo[] resources, MemoryStream[] streams)
                    {
                        VolumeWriter writer = null;
                        bool isSuccess = false;

                        try
                        {
                            // The header is serialized before step 2 re-adds the replaced entries
                            // to _resources.
                            writer = new VolumeWriter(_filenameTemp,
                                Serialize(),
                                _schemes,
                                _id,
                                _culture);


                            int progressCount = 0;
                            // Step 2 adds each new entry to _resources, so the total is taken once.
                            int progressTotal = _resources.Count + resources.Length;


                            // step 1: copy contents
                            foreach (KeyValuePair<string, ResourceInfo> resource in _resources)
                            {
                                byte[] buffer = new byte[resource.Value.ProcessedLength];

                                _fileStream.Seek(resource.Value.Offset, SeekOrigin.Begin);
                                _fileStream.Read(buffer, 0, resource.Value.ProcessedLength);

                                writer.AddNextRawResource(resource.Value, buffer);

                                buffer = null;

                                progressCount++;

                                _progress = Convert.ToInt32(decimal.Divide(progressCount, progressTotal) * 100);
                                RaiseProgressEvent();
                            }


                            // step 2: copy streams to be added to volume
                            for (int i = 0; i < resources.Length; i++)
                            {
                                // This LastWriteTime is overwritten a few lines below.
                                // CreationTime is now and not carried over from the replaced
                                // entry.
                                resources[i].LastWriteTime = DateTime.Now;

                                // get parameter stream as byte[]
                                byte[] buffer = streams[i].ToArray();
                                // The caller's array slot is cleared after the bytes are copied
                                // out. The MemoryStream itself is not disposed here.
                                streams[i] = null;

                                resources[i].OriginalLength = buffer.Length;
                                resources[i].CreationTime = DateTime.Now;
                                resources[i].LastWriteTime = DateTime.Now;

                                // add to object's Resources collection
                                _resources.Add(resources[i].Kiri, resources[i]);

                                writer.AddNextResource(resources[i], buffer);
                                buffer = null;

                                progressCount++;

                                _progress = Convert.ToInt32(decimal.Divide(progressCount, progressTotal) * 100);
                                RaiseProgressEvent();
                            }


                            writer.Close();
                            writer = null;


                            _progress = 100;
                            RaiseProgressEvent();


                            // close up reader
                            _fileStream.Close();
                            _fileStream.Dispose();
                            _fileStream = null;


                            // remove original 
                            File.Delete(_filename);

                            // rename temp volume to original
                            File.Move(_filenameTemp, _filename);

                            _methodStatus.Source = string.Empty;
                            _methodStatus.Status = MethodStatusResult.Success;

                            isSuccess = true;
                        }
                        catch (Exception methodException)
                        {
                            _methodStatus.Source = methodException.ToString();
                            _methodStatus.Status = MethodStatusResult.MethodException;

                            return isSuccess;
                        }
                        finally
                        {
                            if (writer != null)
                            {
                                writer.Close();
                                writer = null;
                            }

                            if (File.Exists(_filenameTemp))
                            {
                                File.Delete(_filenameTemp);
                            }

                            // raw file stream used through-out the class; a failure can leave the old one open
                            if (_fileStream != null) { _fileStream.Close(); }
                            _fileStream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.None);

                            _progress = 0;
                            RaiseProgressEvent();
                        }

                        return isSuccess;
                    }


                    // events
                    /// <summary>
                    /// Represents the method or methods that handle the progress event.
                    /// </summary>
                    /// <param name="sender">The object that raised the event.</param>
                    /// <param name="e">An <see cref="System.EventArgs"/> that contains the event information.</param>
                    public delegate void ProgressEventHandler(object sender, EventArgs e);
                    /// <summary>
                    /// Occurs when a progress event is raised.
                    /// </summary>
                    public event ProgressEventHandler ProgressEvent
                    {
                        // Handlers are stored in _progressEventHandler. The add and remove
                        // accessors only forward to it.
                        add { _progressEventHandler += value; }
                        remove { _progressEventHandler -= value; }
                    }
                    /// <summary>
                    /// A helper method for raising events that automatically checks for event registration
                    /// prior to raising the event.
                    /// </summary>
                    public void RaiseProgressEvent()
                    {
                        // The null check covers the case of no subscribers. EventArgs carries no
                        // data, so listeners must read the progress value from the volume
                        // themselves.
                        if (_progressEventHandler != null)
                        {
                            _progressEventHandler(this, new EventArgs());
                        }
                    }

                }





                /// <summary>
                /// The <see cref="Evrelix.IO.Storage.Kymera.MethodStatusInfo"/> class represents
                /// the status of the last method called.  Data from this class can be used for
                /// debugging in the event of an exception.
                /// </summary>
                public sealed class MethodStatusInfo
                {
                    /// <summary>
                    /// Gets the source of an exception (if one occurred during the last method call).
                    /// </summary>
                    /// <value>The source of an exception.</value>
                    public string Source { get { return _source; } internal set { _source = value; } }

                    /// <summary>
                    /// Gets whether the last method call succeeded or failed and with what result.
                    /// </summary>
                    /// <value>
                    /// Whether the last method call succeeded or failed and with what result.
                    /// </value>
                    public MethodStatusResult Status { get { return _status; } internal set { _status = value; } }

                    private string _source = string.Empty;
                    private MethodStatusResult _status;
                }





                /// <summary>
                /// The <see cref="Evrelix.IO.Storage.Kymera.VolumeInfo"/> class represents general
                /// meta-data and information about a Kymera volume.
                /// </summary>
                public sealed class VolumeInfo
                {
                    /// <summary>
                    /// Defaults apply until the internal setters fill in values read from a volume.
                    /// </summary>
                    private Security.FSCID _id = new Security.FSCID();
                    private String _library = string.Empty;
                    private Version _libraryVersion = new Version();
                    private Compression.CompressionScheme _packingScheme = Compression.CompressionScheme.Lzma;


                    /// <summary>
                    /// Gets the ID of the volume.
                    /// </summary>
                    /// <value>The ID of the volume.</value>
                    public Security.FSCID ID { get { return _id; } internal set { _id = value; } }
                    /// <summary>
                    /// Gets the library used to create the volume.
                    /// </summary>
                    /// <value>The library used to create the volume.</value>
                    public string Library { get { return _library; } internal set { _library = value; } }

                    /// <summary>
                    /// Gets the version of the library used to create the volume.
                    /// </summary>
                    /// <value>The version of the library used to create the volume.</value>
                    public Version LibraryVersion { get { return _libraryVersion; } internal set { _libraryVersion = value; } }
                    /// <summary>
                    /// Gets the packing scheme of the volume.
                    /// </summary>
                    /// <value>The packing scheme of the volume.</value>
                    public Compression.CompressionScheme PackingScheme { get { return _packingScheme; } internal set { _packingScheme = value; } }

                    /// <summary>
                    /// Garbage Collector.
                    /// </summary>
                    ~VolumeInfo()
                    {
                        // Clearing a field in a finalizer does not affect collection. The object
                        // is already unreachable when this runs.
                        _id = null;
                    }
                }





                /// <summary>
                /// <para>
                /// The <see cref="Evrelix.IO.Storage.Kymera.VolumeSchemes"/> class represents the
                /// binary encoding, compression, encryption, and hash schemes used in a Kymera Volume.
                /// </para>
                /// <para>
                /// The default schemes are
                /// <list type="bullet">
                /// <item>
                /// <description>Base64.</description>
                /// </item>
                /// <item>
                /// <description>Lzma.</description>
                /// </item>
                /// <item>
                /// <description>Aes256.</description>
                /// </item>
                /// <item>
                /// <description>Sha256.</description>
                /// </item>
                /// </list>
                /// </para>
                /// </summary>
                public sealed class VolumeSchemes
                {
                    /// <summary>
                    /// These field initializers are the defaults that the parameterless constructor
                    /// keeps. They match the list in the class summary.
                    /// </summary>
                    private ResourceBinaryEncoding _binaryEncoding = ResourceBinaryEncoding.Base64;
                    private Compression.CompressionScheme _compressionScheme = Compression.CompressionScheme.Lzma;
                    private Security.Encryption.EncryptionScheme _encryptionScheme = Security.Encryption.EncryptionScheme.Aes256;
                    private Security.Hashes.HashScheme _hashScheme = Security.Hashes.HashScheme.Sha256;


                    /// <summary>
                    /// Gets the binary encoding scheme.
                    /// </summary>
                    /// <value>The binary encoding scheme.</value>
                    public ResourceBinaryEncoding BinaryEncoding { get { return _binaryEncoding; } internal set { _binaryEncoding = value; } }
                    /// <summary>
                    /// Gets the compression scheme.
                    /// </summary>
                    /// <value>The compression scheme.</value>
                    public Compression.CompressionScheme CompressionScheme { get { return _compressionScheme; } internal set { _compressionScheme = value; } }
                    /// <summary>
                    /// Gets the encryption scheme.
                    /// </summary>
                    /// <value>The encryption scheme.</value>
                    public Security.Encryption.EncryptionScheme EncryptionScheme { get { return _encryptionScheme; } internal set { _encryptionScheme = value; } }
                    /// <summary>
                    /// Gets the hash scheme.
                    /// </summary>
                    /// <value>The hash scheme.</value>
                    public Security.Hashes.HashScheme HashScheme { get { return _hashScheme; } internal set { _hashScheme = value; } }



                    /// <summary>
                    /// Initializes a new instance of the <see cref="Evrelix.IO.Storage.Kymera.VolumeSchemes"/> class.
                    /// </summary>
                    public VolumeSchemes() { }

                    /// <summary>
                    /// Initializes a new instance of the <see cref="Evrelix.IO.Storage.Kymera.VolumeSchemes"/> class
                    /// using the given binary encoding, compression, encryption, and hash schemes.
                    /// </summary>
                    /// <param name="binaryEncoding">
                    /// The binary encoding scheme to use.  Cannot be <see cref="Evrelix.IO.Storage.Kymera.ResourceBinaryEncoding.None"/>.
                    /// </param>
                    /// <param name="compressionScheme">
                    /// The compression scheme to use.  Cannot be <see cref="Evrelix.IO.Compression.CompressionScheme.None"/>.
                    /// </param>
                    /// <param name="encryptionScheme">
                    /// The encryption scheme to use.  Cannot be <see cref="Evrelix.Security.Encryption.EncryptionScheme.None"/>.
                    /// </param>
                    /// <param name="hashScheme">
                    /// The hash scheme to use.  Cannot be <see cref="Evrelix.Security.Hashes.HashScheme.None"/>.
                    /// </param>
                    /// <exception cref="System.ArgumentOutOfRangeException">
                    /// Thrown if binaryEncoding, compressionScheme, encryptionScheme, or hashScheme is None.
                    /// </exception>
                    public VolumeSchemes(ResourceBinaryEncoding binaryEncoding,
                        Compression.CompressionScheme compressionScheme,
                        Security.Encryption.EncryptionScheme encryptionScheme,
                        Security.Hashes.HashScheme hashScheme)
                    {
                        // No scheme may be None. This constructor always produces a volume that
                        // encodes, compresses, encrypts and hashes.
                        // ArgumentOutOfRangeException(string) takes the parameter name, so each
                        // message lands in ParamName.
                        if (binaryEncoding == ResourceBinaryEncoding.None)
                        {
                            throw new ArgumentOutOfRangeException("binaryEncoding cannot be 'None'.");
                        }

                        if (compressionScheme == Compression.CompressionScheme.None)
                        {
                            throw new ArgumentOutOfRangeException("compressionScheme cannot be 'None'.");
                        }

                        if (encryptionScheme == Security.Encryption.EncryptionScheme.None)
                        {
                            throw new ArgumentOutOfRangeException("encryptionScheme cannot be 'None'.");
                        }

                        if (hashScheme == Security.Hashes.HashScheme.None)
                        {
                            throw new ArgumentOutOfRangeException("hashScheme cannot be 'None'.");
                        }


                        this._binaryEncoding = binaryEncoding;
                        this._compressionScheme = compressionScheme;
                        this._encryptionScheme = encryptionScheme;
                        this._hashScheme = hashScheme;
                    }
                }





                /// <summary>
                /// The <see cref="Evrelix.IO.Storage.Kymera.EncapsulatedFormatInfo"/> class represents
                /// multimedia container type packaging.
                /// </summary>
                public sealed class EncapsulatedFormatInfo
                {
                    /// <summary>
                    /// FormatType is const and has no setter, so Clear and Deserialize never change
                    /// it.
                    /// </summary>
                    private const string _formatType = _KymeraFormatType;

                    private string _developer = "Torlelix";
                    private string _fileExtension = ".kxra";
                    private string _mediaType = _KymeraMediaType;
                    private string _magicNumber = "'FSKXRA' (0x46 0x53 0x4B 0x58 0x52 0x41)";
                    private string _name = "Kymera Extensible Resource Archive";
                    private string _rights = "Copyright (c) 2007-2009 Torlelix. \"Kymera\" is a trademark of Torlelix.";
                    private string _uri = "http://www.torlelix.example";
                    private string _volumeName = "Volume";


                    /// <summary>
                    /// Gets the developer of the format.
                    /// </summary>
                    /// <value>The developer of the format.</value>
                    public string Developer { get { return _developer; } }
                    /// <summary>
                    /// Gets the data file extension associated with the format.
                    /// </summary>
                    /// <value>The data file extension associated with the format.</value>
                    public string FileExtension { get { return _fileExtension; } }
                    /// <summary>
                    /// Gets the format type.
                    /// </summary>
                    /// <value>The format type.</value>
                    public string FormatType { get { return _formatType; } }
                    /// <summary>
                    /// Gets the magic number associated with the format.
                    /// </summary>
                    /// <value>The magic number associated with the format.</value>
                    public string MagicNumber { get { return _magicNumber; } }
                    /// <summary>
                    /// Gets the media type associated with the format.
                    /// </summary>
                    /// <value>The media type associated with the format.</value>
                    public string MediaType { get { return _mediaType; } }
                    /// <summary>
                    /// Gets the name of the format.
                    /// </summary>
                    /// <value>The name of the format.</value>
                    public string Name { get { return _name; } }
                    /// <summary>
                    /// Gets the rights associated with the format.
                    /// </summary>
                    /// <value>The rights associated with the format.</value>
                    public string Rights { get { return _rights; } }
                    /// <summary>
                    /// Gets the URI associated with the format.
                    /// </summary>
                    /// <value>The URI associated with the format.</value>
                    public string Uri { get { return _uri; } }
                    /// <summary>
                    /// Gets the name used when viewing a file of the format inside Windows Explorer.
                    /// </summary>
                    /// <value>The VolumeName.</value>
                    public string VolumeName { get { return _volumeName; } }


                    /// <summary>
                    /// Initializes a new instance of the <see cref="Evrelix.IO.Storage.Kymera.EncapsulatedFormatInfo"/> class.  Sets all
                    /// field values to their defaults.
                    /// </summary>
                    public EncapsulatedFormatInfo() { }

                    /// <summary>
                    /// Initializes a new instance of the <see cref="Evrelix.IO.Storage.Kymera.EncapsulatedFormatInfo"/> class using
                    /// the given values.
                    /// </summary>
                    /// <param name="name">
                    /// The name of the encapsulating file format. Cannot be null or empty.
                    /// </param>
                    /// <param name="developer">
                    /// The developer of the encapsulating format.  Cannot be null or empty.
                    /// </param>
                    /// <param name="fileExtension">
                    /// The file extension associated with the encapsulating file format.  Cannot
                    /// be null or empty and must begin with a period ('.').
                    /// </param>
                    /// <param name="mediaType">
                    /// The media type of the volume as reported by Http MIME.  Cannot be null or empty.
                    /// </param>
                    /// <param name="magicNumber">
                    /// The media magic number associated with the encapsulating file format.
                    /// Cannot be null or empty.
                    /// </param>
                    /// <param name="rights">
                    /// The rights associated with the encapsulating file format.  Cannot be null.
                    /// </param>
                    /// <param name="uri">
                    /// The Uri to associate with the encapsulating file format to be used for
                    /// documentation purposes.  Cannot be null.
                    /// </param>
                    /// <param name="volumeName">
                    /// The name to be used when viewing encapsulated file format files inside
                    /// Windows Explorer.  Cannot be null or empty.
                    /// </param>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if name is null or empty, if developer is null or empty, if
                    /// fileExtension is null or empty, if fileExtension does not start with
                    /// a period ('.'), if magicNumber is null or empty, if mediaType is null
                    /// or empty, or if volumeName is null or empty.
                    /// </exception>
                    /// <exception cref="System.ArgumentNullException">
                    /// Thrown if rights is null or if uri is null.
                    /// </exception>
                    public EncapsulatedFormatInfo(string name,
                        string developer,
                        string fileExtension,
                        string mediaType,
                        string magicNumber,
                        string rights,
                        string uri,
                        string volumeName)
                    {
                        #region Parameter validation
                        // Only rights and uri may be empty strings. All other values must be
                        // non-empty.
                        if (string.IsNullOrEmpty(name)) { throw new ArgumentException("name is null or empty."); }
                        if (string.IsNullOrEmpty(developer)) { throw new ArgumentException("developer is null or empty."); }
                        if (string.IsNullOrEmpty(fileExtension)) { throw new ArgumentException("fileExtension is null or empty."); }
                        // StartsWith(string) here uses culture-sensitive comparison.
                        if (!fileExtension.StartsWith(".")) { throw new ArgumentException("fileExtension must start with a period."); }
                        if (string.IsNullOrEmpty(magicNumber)) { throw new ArgumentException("magicNumber is null or empty."); }
                        if (string.IsNullOrEmpty(mediaType)) { throw new ArgumentException("mediaType is null or empty."); }
                        // ArgumentNullException(string) treats the text as the parameter name, not
                        // as the message.
                        if (rights == null) { throw new ArgumentNullException("rights is null."); }
                        if (uri == null) { throw new ArgumentNullException("uri is null."); }
                        if (string.IsNullOrEmpty(volumeName)) { throw new ArgumentException("volumeName is null or empty."); }
                        #endregion Parameter validation

                        this._developer = developer;
                        this._fileExtension = fileExtension;
                        this._mediaType = mediaType;
                        this._magicNumber = magicNumber;
                        this._name = name;
                        this._rights = rights;
                        this._uri = uri;
                        this._volumeName = volumeName;
                    }



                    /// <summary>
                    /// Clears all currently set values.
                    /// </summary>
                    public void Clear()
                    {
                        // After Clear every value is the empty string. This also goes past the
                        // constructor's rule that most values be non-empty.
                        this._developer = string.Empty;
                        this._fileExtension = string.Empty;
                        this._mediaType = string.Empty;
                        this._magicNumber = string.Empty;
                        this._name = string.Empty;
                        this._rights = string.Empty;
                        this._uri = string.Empty;
                        this._volumeName = string.Empty;
                    }

                    /// <summary>
                    /// Deserializes the given XML-formatted string containing EncapsulatedFormatInfo data.  All
                    /// existing values will be cleared before deserialization.
                    /// </summary>
                    /// <param name="xmlData">An XML-formatted EncapsulatedFormatInfo string.</param>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if xmlData is null or empty.
                    /// </exception>
                    public void Deserialize(string xmlData)
                    {
                        if (string.IsNullOrEmpty(xmlData))
                        {
                            throw new ArgumentException("xmlData is null or empty.");
                        }

                        // The reader is created before Clear. Clear runs before any element is
                        // read, so a failure part-way leaves only the values read up to that
                        // point.
                        StringReader reader = new StringReader(xmlData);
                        XmlReader xmlReader = XmlReader.Create(reader);


                        Clear();

                        try
                        {
                            while (xmlReader.Read())
                            {
                                // Elements are matched by local name wherever they appear, and the
                                // parent element is not checked. Unknown elements are skipped. A
                                // name that appears twice keeps the last value.
                                if (xmlReader.Name == "Developer")
                                {
                                    this._developer = xmlReader.ReadString();
                                }
                                else if (xmlReader.Name == "FileExtension")
                                {
                                    this._fileExtension = xmlReader.ReadString();
                                }
                                else if (xmlReader.Name == "MagicNumber")
                                {
                                    this._magicNumber = xmlReader.ReadString();
                                }
                                else if (xmlReader.Name == "MediaType")
                                {
                                    this._mediaType = xmlReader.ReadString();
                                }
                                else if (xmlReader.Name == "Name")
                                {
                                    this._name = xmlReader.ReadString();
                                }
                                else if (xmlReader.Name == "Rights")
                                {
                                    this._rights = xmlReader.ReadString();
                                }
                                else if (xmlReader.Name == "Uri")
                                {
                                    this._uri = xmlReader.ReadString();
                                }
                                else if (xmlReader.Name == "VolumeName")
                                {
                                    this._volumeName = xmlReader.ReadString();
                                }
                            }
                        }
                        catch (Exception methodException)
                        {
                            // Only the innermost exception is rethrown, which discards the outer
                            // exception and its stack.
                            throw methodException.GetBaseException();
                        }
                        finally
                        {
                            // The XmlReader itself is not closed. Only the underlying StringReader
                            // is.
                            xmlReader = null;

                            reader.Close();
                            reader.Dispose();
                            reader = null;
                        }
                    }

                    /// <summary>
                    /// Returns an XML-formatted string containing the current instance's data.
                    /// </summary>
                    /// <returns>An XML-formatted serialized version of the current instance.</returns>
                    public string Serialize()
                    {
                        XmlWriterSettings xmlSettings = new XmlWriterSettings();
                        // Fragment conformance lets a bare element be written with no XML
                        // declaration. The result can be embedded in a larger document.
                        xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;

                        StringBuilder stringBuilder = new StringBuilder();
                        XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlSettings);

                        // <EncapsulatedFormat>
                        xmlWriter.WriteStartElement("EncapsulatedFormat");

                        // <Developer></Developer>
                        xmlWriter.WriteElementString("Developer", this._developer);

                        // <FileExtension></FileExtension>
                        xmlWriter.WriteElementString("FileExtension", this._fileExtension);

                        // <MagicNumber></MagicNumber>
                        xmlWriter.WriteElementString("MagicNumber", this._magicNumber);

                        // <MediaType></MediaType>
                        xmlWriter.WriteElementString("MediaType", this._mediaType);

                        // <Name></Name>
                        xmlWriter.WriteElementString("Name", this._name);

                        // <Rights></Rights>
                        xmlWriter.WriteElementString("Rights", this._rights);

                        // <Uri></Uri>
                        xmlWriter.WriteElementString("Uri", this._uri);

                        // <VolumeName></VolumeName>
                        xmlWriter.WriteElementString("VolumeName", this._volumeName);


                        // </EncapsulatedFormat>
                        xmlWriter.WriteEndElement();

                        // Flush is required because the writer is never closed. Without it,
                        // buffered output would be missing from the StringBuilder.
                        xmlWriter.Flush();
                        xmlWriter = null;

                        xmlSettings = null;


                        return stringBuilder.ToString();
                    }
                }






                /// <summary>
                /// <para>
                /// The <see cref="Evrelix.IO.Storage.Kymera.DependencyGroupsInfo"/> class represents the
                /// dependencies associated with one or more Kymera volume resources and stored under one or
                /// more arbitrary names called "groups."
                /// </para>
                /// <para>
                /// The main task of this class is to fascilitate the passing-around of Kiris (resource
                /// identifiers) using simple and arbitrary names called "groups."  Grouping certain Kiris
                /// together under a common name is useful for relating and listing the Kiris together.
                /// </para>
                /// <para>
                /// For example, say a volume contains a white paper in .png (pictures) format, in .pdf
                /// (document) format, and in .txt format.  By declaring the three Kiris associated with
                /// each format a single group, e.g., "whitepaperFmats", each time the group is queried for
                /// its assocaited Kiris, all three Kiris get returned.
                /// </para>
                /// <para>
                /// The key of each entry is the group name, and each key, as such, must be unique.  The
                /// Kiris of a group are stored as a single comma-separated value, so the number of kiris
                /// associated with each group is arbitrary.
                /// </para>
                /// </summary>
                public sealed class DependencyGroupsInfo : Evrelix.Collections.AttributesList
                {
                    /// <summary>
                    /// Gets or sets the <seealso cref="System.String"/> array associated with an expicitly
                    /// stated group.  Setting replaces the group's dependencies or adds the group.
                    /// </summary>
                    /// <value>An array of strings representing Kiris.</value>
                    public string[] this[string group]
                    {
                        get
                        {
                            // A missing group and a group with an empty value both yield an empty
                            // array, never null.
                            if (!base.Contains(group) || base[group] == string.Empty)
                            {
                                return new string[0];
                            }


                            // return as string[]
                            string temp = base[group];
                            string[] delimiter = new string[] { "," };

                            // RemoveEmptyEntries drops blanks from doubled commas. For example,
                            // "a,,b" gives ["a", "b"]. A Kiri containing a comma would be split in
                            // two.
                            return temp.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                        }
                        set
                        {
                            // The getter accepts any group, but the setter rejects null or empty
                            // ones.
                            if (string.IsNullOrEmpty(group))
                            {
                                throw new ArgumentException("group is required.");
                            }


                            // override group's dependencies
                            if (base.Contains(group))
                            {
                                // Join of an empty array stores the empty string. The getter then
                                // reports that group as having no Kiris. A null value makes
                                // string.Join throw.
                                base[group] = string.Join(",", value);
                            }
                            else
                            {
                                base.Add(group, string.Join(",", value));
                            }
                        }
                    }




                    /// <summary>
                    /// Adds a group to the current instance of the <see cref="Evrelix.IO.Storage.Kymera.DependencyGroupsInfo"/>
                    /// class with the provided group name and array of kiri strings.
                    /// </summary>
                    /// <param name="group">
                    /// The name of the group to be added.  Cannot be null or empty.
                    /// </param>
                    /// <param name="kiris">
                    /// An array of kiris to be associated with the group.
                    /// </param>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if group is null or empty or if kiris contains no elements.
                    /// </exception>
                    /// <exception cref="System.ArgumentNullException">
                    /// Thrown if kiris is null.
                    /// </exception>
                    public void Add(string group, string[] kiris)
                    {
                        if (string.IsNullOrEmpty(group))
                        {
                            throw new ArgumentException("group is null or empty.");
                        }

                        if (kiris == null)
                        {
                            throw new ArgumentNullException("kiris");
                        }

                        if (kiris.Length == 0)
                        {
                            throw new ArgumentException("kiris is empty.");
                        }


                        // Unlike the indexer setter, Add requires at least one Kiri. Duplicate
                        // group handling is left to the base Add.
                        base.Add(group, string.Join(",", kiris));
                    }


                    /// <summary>
                    /// Determines whether the current instance contains the specified group.
                    /// </summary>
                    /// <param name="group">
                    /// The group to locate in the current instance.
                    /// </param>
                    /// <returns>true if the current instance contains the group;
                    /// otherwise, false.</returns>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if group is null or empty.
                    /// </exception>
                    public override bool Contains(string group)
                    {
                        if (string.IsNullOrEmpty(group))
                        {
                            throw new ArgumentException("group is null or empty.");
                        }

                        bool temp = base.Contains(group);

                        return temp;
                    }


                    /// <summary>
                    /// Determines whether the current instance of the
                    /// <see cref="Evrelix.IO.Storage.Kymera.DependencyGroupsInfo"/> class contains
                    /// the given kiri string within any group or groups.
                    /// </summary>
                    /// <param name="kiri">The kiri string to search for.</param>
                    /// <returns>
                    /// Returns true if kiri was found in any group's kiri collection; otherwise,
                    /// returns false.
                    /// </returns>
                    /// <exception cref="System.ArgumentException">Thrown if kiri is null or empty.</exception>
                    public bool ContainsKiri(string kiri)
                    {
                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri is null or empty.");
                        }


                        bool isFound = false;
                        // GetValues returns the comma-joined value of each group. Each one is
                        // split before matching, so a Kiri matches only as a whole entry and never
                        // as a substring.
                        string[] dependencies = GetValues();

                        // search through dependency groups
                        foreach (string dependency in dependencies)
                        {
                            // return as string
                            string temp = dependency;
                            string[] delimiter = new string[] { "," };
                            string[] groups = temp.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);


                            // search for kiri
                            if (Array.IndexOf(groups, kiri) != -1)
                            {
                                isFound = true;
                                break;
                            }
                        }


                        return isFound;
                    }


                    /// <summary>
                    /// Deserializes the given well-formed, XML-formatted string containing
                    /// DependencyGroupsInfo data.
                    /// </summary>
                    /// <param name="xmlData">An XML-formatted DependencyGroupsInfo string.</param>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if xmlData is null or empty.
                    /// </exception>
                    public void Deserialize(string xmlData)
                    {
                        if (string.IsNullOrEmpty(xmlData))
                        {
                            throw new ArgumentException("xmlData is null or empty.");
                        }


                        StringReader stringReader = new StringReader(xmlData);
                        XmlReader xmlReader = XmlReader.Create(stringReader);


                        // defined in AttributesList base class
                        Deserialize(xmlReader,
                            "DependencyGroups",     // parent
                            "DependencyGroup",     // element value names
                            "name");               // attribute test value


                        // The XmlReader is not closed here. Only the StringReader it reads from is
                        // disposed.
                        xmlReader = null;

                        stringReader.Close();
                        stringReader.Dispose();
                        stringReader = null;
                    }

                    /// <summary>
                    /// Returns the kiris that share a dependency group with the kiri passed in as
                    /// an argument.
                    /// </summary>
                    /// <param name="kiri">
                    /// The kiri for which to return the associated kiris.
                    /// </param>
                    /// <returns>
                    /// A sorted <seealso cref="System.String"/> array containing zero or more elements.
                    /// </returns>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if kiri is null or empty.
                    /// </exception>
                    public string[] GetDependencies(string kiri)
                    {
                        if (string.IsNullOrEmpty(kiri))
                        {
                            throw new ArgumentException("kiri null or empty.");
                        }

                        // ensure valid kiri format
                        if (!IsValidKiri(kiri))
                        {
                            return new string[0];
                        }


                        // records the kiris sharing a dependency group with kiri
                        List<string> groups = new List<string>();

                        // to be deserialized with kiri to be tested
                        string[] temp = GetValues();


                        foreach (string element in temp)
                        {
                            List<string> kiris = new List<string>();
                            kiris.AddRange(element.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                            // Only the queried Kiri is removed. A Kiri that appears in several
                            // groups is listed once, because duplicates are skipped before adding.
                            if (kiris.Contains(kiri))
                            {
                                // List.Remove takes out the first occurrence only. If the Kiri is
                                // stored twice in one group, it is returned as its own dependency.
                                kiris.Remove(kiri);

                                foreach (string newKiri in kiris)
                                {
                                    if (!groups.Contains(newKiri))
                                    {
                                        groups.Add(newKiri);
                                    }
                                }
                            }
                        }


                        // The sort uses the current culture's comparison, not ordinal order.
                        groups.Sort();

                        return groups.ToArray();
                    }

                    /// <summary>
                    /// Gets the group names in the current instance of the
                    /// <see cref="Evrelix.IO.Storage.Kymera.DependencyGroupsInfo"/> class.
                    /// </summary>
                    /// <param name="sort">
                    /// Specifies the group names are to be returned sorted.
                    /// </param>
                    /// <returns>
                    /// A <seealso cref="System.String"/> array containing all group names in
                    /// the current collection.
                    /// </returns>
                    public string[] GetGroups(bool sort)
                    {
                        return GetKeys(sort);
                    }

                    /// <summary>
                    /// Gets the kiris from all groups.
                    /// </summary>
                    public string[] GetGroupsKiris()
                    {
                        // Each element is one group's comma-joined Kiri string and is not split
                        // into single Kiris.
                        return GetValues();
                    }

                    /// <summary>
                    /// Removes the specified group from the class instance.
                    /// </summary>
                    /// <param name="group">The group to remove.</param>
                    /// <returns>
                    /// true if the element is successfully removed; otherwise, false.
                    /// This method also returns false if group was not found in the original
                    /// class instance.
                    /// </returns>
                    /// <exception cref="System.ArgumentException">
                    /// Thrown if group is null or empty.
                    /// </exception>
                    public override bool Remove(string group)
                    {
                        if (string.IsNullOrEmpty(group))
                        {
                            throw new ArgumentException("group is null or empty.");
                        }

                        // variable for return value
                        bool isSuccess = base.Remove(group);

                        return isSuccess;
                    }

                    /// <summary>
                    /// Returns an XML-formatted string of the current instance of the
                    /// <seealso cref="Evrelix.IO.Storage.Kymera.DependencyGroupsInfo"/> class along
                    /// with all group elements.
                    /// </summary>
                    /// <returns>
                    /// An XML-formatted <seealso cref="System.String"/> of all dependency group
                    /// elements.
                    /// </returns>
                    public string Serialize()
                    {
                        XmlWriterSettings xmlSettings = new XmlWriterSettings();
                        xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;


                        StringBuilder stringBuilder = new StringBuilder();
                        XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlSettings);


                        // defined in base class in serialized form
                        base.Serialize(xmlWriter,
                            "DependencyGroups",     // parent
                            "DependencyGroup",     // element value names
                            "name");               // attribute test value


                        // Flush is required because the writer is never closed.
                        xmlWriter.Flush();
                        xmlWriter = null;

                        xmlSettings = null;


                        return stringBuilder.ToString();
                    }

                    /// <summary>
                    /// Serializes the current instance; the given writer and names are not used.
                    /// </summary>
                    /// <param name="writer">
                    /// An <seealso cref="System.Xml.XmlWriter"/> object.
                    /// </param>
                    /// <param name="parentName">
                    /// A <seealso cref="System.String"/> representing the name of the parent element.
                    /// </param>
                    /// <param name="elementName">
                    /// A <seealso cref="System.String"/> representing the element name.
                    /// </param>
                    /// <param name="attributeName">
                    /// A <seealso cref="System.String"/> representing the attribute name.
                    /// </param>
                    public override void Serialize(XmlWriter writer, string parentName, string elementName, string attributeName)
                    {
                        // The overload ignores the writer and its names. The XML string is built
                        // and discarded, and nothing is written to writer.
                        Serialize();
                    }

                    /// <summary>
                    /// Converts the current instance to a <seealso cref="System.String"/> array.
                    /// </summary>
                    /// <param name="seperator">The seperator to be used between attribute values.</param>
                    /// <returns>
                    /// The current instance as a String array.
                    /// </returns>
                    public override string[] ToStrings(string seperator)
                    {
                        return base.ToStrings(seperator);
                    }
                }






                /// <summary>
                /// The <see cref="Evrelix.IO.Storage.Kymera.VolumeWriter"/> class provides
                /// internal write access to a Kymera resource volume.
                /// </summary>
                public sealed partial class VolumeWriter
                {
                    /// <summary>
                    /// Gets the file path of the volume.
                    /// </summary>
                    /// <value>The file path of the volume.</value>
                    public string Filename { get { return _filename; } }



                    private FileStream _fileStream;

                    private Security.FSCID _id;

                    private VolumeSchemes _schemes;

                    private XmlWriter _writer;
                }
            }
        }
    }
}
