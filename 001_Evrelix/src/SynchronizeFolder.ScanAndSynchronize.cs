/*
 * Compares a source folder with a destination folder and makes the destination match it, in two
 * phases joined by an XML script. Scan opens a root element and lets FindOrphans walk the
 * destination and then FindUpdates walk the source. It closes that root but leaves the root of a
 * separate exception log open. Synchronize reads the script node by node, carries out CopyFile,
 * CreateFolder, DeleteFile and DeleteFolder entries, logs each failure without stopping, reports
 * percentage progress and closes the log root. ScanAndSynchronize runs both phases through one
 * read-write script file under the output path and removes that file afterwards, while the
 * _cancel, _isBusy and _progress state is shared by all three methods.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Evrelix
{
    public partial class IO
    {
        /// <summary>
        /// Synchronizes the contents (files[recursive] and folders[recursive]) located in two folders and all decendants of those folders, so that they are the same.
        /// </summary>
        public partial class SynchronizeFolder
        {
            /// <summary>
            /// Source and destination start empty; Scan, Synchronize and ScanAndSynchronize each
            /// refuse to run while either is still empty or missing on disk.
            /// </summary>
            private string _destinationPath = string.Empty;
            /// <summary>
            /// Both file names are appended straight to _outputPath by ScanAndSynchronize, so that
            /// path needs a trailing separator: "C:\Out\" gives
            /// "C:\Out\SynchronizeFolder_ErrorLog.xml", while "C:\Out" would give
            /// "C:\OutSynchronizeFolder_ErrorLog.xml".
            /// </summary>
            private string _exceptionLogFilename = "SynchronizeFolder_ErrorLog.xml";
            /// <summary>
            /// Root element name of the exception log; Scan writes its start tag and Synchronize
            /// writes its end tag.
            /// </summary>
            private string _exceptionLogNamespace = "SynchronizeFolderErrorLog";
            private string _scriptFilename = "SynchronizeFolder_Script.xml";
            /// <summary>
            /// Root element name of the script; Scan both opens and closes it, and Synchronize
            /// passes over it because only the four operation names trigger work.
            /// </summary>
            private string _scriptNamespace = "SynchronizeFolderScript";
            private string _outputPath = string.Empty;
            private string _sourcePath = string.Empty;

            /// <summary>
            /// Generates a manifest of actions required to make the destination folder the same as the source folder.
            /// </summary>
            /// <param name="deltaWriter">XmlWriter saving changes that need to be made to sync folders.</param>
            /// <param name="exceptionWriter">XmlWriter saving exceptions that have occurred.</param>
            public void Scan(XmlWriter deltaWriter, XmlWriter exceptionWriter)
            {
                if (deltaWriter == null)
                {
                    throw new ArgumentNullException("deltaWriter");
                }

                if (exceptionWriter == null)
                {
                    throw new ArgumentNullException("exceptionWriter");
                }

                if (_sourcePath == string.Empty)
                {
                    throw new ArgumentException("source is empty.");
                }

                if (_destinationPath == string.Empty)
                {
                    throw new ArgumentException("destination is empty.");
                }

                if (!Directory.Exists(_sourcePath))
                {
                    throw new DirectoryNotFoundException("'" + _sourcePath + "' not found.");
                }

                if (!Directory.Exists(_destinationPath))
                {
                    throw new DirectoryNotFoundException("'" + _destinationPath + "' not found.");
                }

                if (_sourcePath == _destinationPath)
                {
                    throw new ArgumentException("source and destination paths are the same.");
                }

                // A cancel requested beforehand returns before either root element is written, so
                // both writers stay empty.
                if (_cancel)
                {
                    return;
                }

                // _isBusy stays true until the finally block below clears it, even when the scan
                // throws.
                _isBusy = true;
                _progress = 0;

                try
                {
                    // Both roots are opened before any walk, so everything FindOrphans,
                    // FindUpdates and the catch block write lands inside them.
                    deltaWriter.WriteStartElement(_scriptNamespace);
                    exceptionWriter.WriteStartElement(_exceptionLogNamespace);

                    // The count is reset only here; Synchronize adds to it without resetting, so
                    // after ScanAndSynchronize it holds scan and synchronize errors together.
                    _exceptionsCount = 0;

                    // The destination is walked first and the source second, both into the same
                    // script, and Synchronize later replays the entries in that written order.
                    FindOrphans(_destinationPath, deltaWriter);

                    FindUpdates(_sourcePath, deltaWriter);

                    // Returning here still runs the finally block, so a cancelled scan still
                    // leaves a closed script root.
                    if (_cancel)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the walks ends the whole scan and is recorded as one
                    // Exception element of type Scan that holds only the message.
                    _exceptionsCount++;

                    exceptionWriter.WriteStartElement("Exception");
                    exceptionWriter.WriteAttributeString("type", "Scan");
                    exceptionWriter.WriteString(ex.Message);
                    exceptionWriter.WriteEndElement();
                }
                finally
                {
                    // Only the script root is closed; the exception log root stays open so
                    // Synchronize can keep appending to the same log and close it at its end.
                    deltaWriter.WriteEndElement();

                    // Flushing pushes the script into its underlying stream, which
                    // ScanAndSynchronize relies on when it rewinds that stream to read the script
                    // back.
                    deltaWriter.Flush();
                    exceptionWriter.Flush();
                    _isBusy = false;
                }
            }

            /// <summary>
            /// Generates a manifest of actions required to make the destination folder the same as the source folder and then immediately syncs the folders...
            /// </summary>
            public void ScanAndSynchronize()
            {
                // Only this entry point needs an output path, because it creates its own script
                // and log files there.
                if (string.IsNullOrEmpty(_outputPath))
                {
                    throw new ArgumentException("outputPath is null or empty.");
                }

                if (_sourcePath == string.Empty)
                {
                    throw new ArgumentException("source is empty.");
                }

                if (_destinationPath == string.Empty)
                {
                    throw new ArgumentException("destination is empty.");
                }

                if (!Directory.Exists(_sourcePath))
                {
                    throw new DirectoryNotFoundException("'" + _sourcePath + "' not found.");
                }

                if (!Directory.Exists(_destinationPath))
                {
                    throw new DirectoryNotFoundException("'" + _destinationPath + "' not found.");
                }

                if (_sourcePath == _destinationPath)
                {
                    throw new ArgumentException("source and destination paths are the same.");
                }

                // The backslash is added only here and stored back into the field, so it stays for
                // later calls too; for example "D:\Src" becomes "D:\Src\".
                if (!_sourcePath.EndsWith("\\"))
                {
                    _sourcePath = _sourcePath + "\\";
                }

                if (!_destinationPath.EndsWith("\\"))
                {
                    _destinationPath = _destinationPath + "\\";
                }

                // The script and log sit side by side in the output folder, and only the log
                // survives the run.
                string scriptFilename = _outputPath + _scriptFilename;
                string exceptionLogFilename = _outputPath + _exceptionLogFilename;

                // Files left from an earlier run are removed first; File.Delete does not throw
                // when the file is absent.
                File.Delete(scriptFilename);
                File.Delete(exceptionLogFilename);

                FileStream deltaFileStream = null,
                    exceptionLogFileStream = null;
                XmlWriter deltaWriter = null,
                    exceptionWriter = null;
                // Both writers share these settings: indented output and no XML declaration.
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;
                xmlWriterSettings.OmitXmlDeclaration = true;
                XmlReader deltaReader = null;

                try
                {
                    // ReadWrite access lets this same stream be rewound and read as the script
                    // after Scan has written it.
                    deltaFileStream = new FileStream(scriptFilename, FileMode.Create, FileAccess.ReadWrite);
                    deltaWriter = XmlWriter.Create(deltaFileStream, xmlWriterSettings);

                    // The log only needs write access, since nothing in this method reads it back.
                    exceptionLogFileStream = new FileStream(exceptionLogFilename, FileMode.Create, FileAccess.Write);
                    exceptionWriter = XmlWriter.Create(exceptionLogFileStream, xmlWriterSettings);

                    // Scan may throw before writing anything, for example on a missing folder; the
                    // finally block below still closes both streams and deletes the script.
                    Scan(deltaWriter, exceptionWriter);

                    // Only the reference is dropped; the underlying file stream stays open for the
                    // read-back below.
                    deltaWriter = null;

                    // On cancel the script is not replayed; the finally block still closes the log
                    // and deletes the script.
                    if (_cancel)
                    {
                        return;
                    }

                    // Rewinding to offset 0 makes the reader start at the script root that Scan
                    // wrote.
                    deltaFileStream.Seek(0, SeekOrigin.Begin);

                    deltaReader = XmlReader.Create(deltaFileStream);

                    // The same exceptionWriter carries on from Scan, so scan and synchronize
                    // errors share one log root.
                    Synchronize(deltaReader, exceptionWriter);

                    deltaReader = null;
                }
                catch
                {
                    // A failure reaches the caller, after the finally block cleans up.
                    throw;
                }
                finally
                {
                    if (deltaReader != null)
                    {
                        deltaReader = null;
                    }

                    if (deltaWriter != null)
                    {
                        deltaWriter = null;
                    }

                    if (exceptionWriter != null)
                    {
                        // Closing ends any element still open, such as the log root that a
                        // cancelled scan leaves, so the log stays well-formed.
                        exceptionWriter.Close();
                        exceptionWriter = null;
                    }

                    if (deltaFileStream != null)
                    {
                        deltaFileStream.Close();
                        deltaFileStream.Dispose();
                        deltaFileStream = null;
                    }

                    if (exceptionLogFileStream != null)
                    {
                        exceptionLogFileStream.Close();
                        exceptionLogFileStream.Dispose();
                        exceptionLogFileStream = null;
                    }

                    // The script lives for one run only; it is deleted whether the run succeeded,
                    // was cancelled or threw.
                    File.Delete(scriptFilename);
                }
            }

            /// <summary>
            /// Performs the actions in the deltaReader on the destination folder.
            /// </summary>
            /// <param name="deltaReader">XmlReader containing the changes to make to sync folders.</param>
            /// <param name="exceptionWriter">XmlWriter saving exceptions that have occurred.</param>
            public void Synchronize(XmlReader deltaReader, XmlWriter exceptionWriter)
            {
                if (deltaReader == null)
                {
                    throw new ArgumentNullException("deltaReader");
                }

                if (exceptionWriter == null)
                {
                    throw new ArgumentNullException("exceptionWriter");
                }

                if (_sourcePath == string.Empty)
                {
                    throw new ArgumentException("source is empty.");
                }

                if (_destinationPath == string.Empty)
                {
                    throw new ArgumentException("destination is empty.");
                }

                if (!Directory.Exists(_sourcePath))
                {
                    throw new DirectoryNotFoundException("'" + _sourcePath + "' not found.");
                }

                if (!Directory.Exists(_destinationPath))
                {
                    throw new DirectoryNotFoundException("'" + _destinationPath + "' not found.");
                }

                if (_sourcePath == _destinationPath)
                {
                    throw new ArgumentException("source and destination paths are the same.");
                }

                // As in Scan, a cancel requested beforehand returns before any work or log output.
                if (_cancel)
                {
                    return;
                }

                _isBusy = true;
                _progress = 0;

                try
                {
                    // The planned total is fixed before the loop; with 8 planned operations,
                    // progress after the first success is Convert.ToInt32(12.5m), which is 12
                    // because Convert rounds halves to even.
                    int totalOpsCount = _copyFilesCount + _createFoldersCount + _deleteFilesCount + _deleteFoldersCount;
                    int opsCount = 0;


                    // Every node is visited, including the root and whitespace; only elements
                    // named CopyFile, CreateFolder, DeleteFile or DeleteFolder cause work, and
                    // each operation catches its own exception so one failure does not stop the
                    // rest.
                    while (deltaReader.Read())
                    {
                        // Copying files...
                        if (deltaReader.Name == "CopyFile")
                        {
                            // Both attributes are read before the try so the catch block can write
                            // them into the log.
                            string src = deltaReader.GetAttribute("src");
                            string dest = deltaReader.GetAttribute("dest");

                            try
                            {
                                if (File.Exists(src))
                                {
                                    // Overwrite is true, so an existing destination file is
                                    // replaced.
                                    File.Copy(src, dest, true);
                                }
                                else
                                {
                                    // A source gone since the scan is logged, not counted.
                                    throw new FileNotFoundException("'" + src + "' not found.");
                                }

                                // Counters advance only after a successful copy; a failed
                                // operation adds nothing to opsCount, so progress can end below
                                // 100.
                                _copiedFilesCount++;
                                opsCount++;

                                // The byte total is taken from the source file's length after the
                                // copy.
                                FileInfo copiedFileInfo = new FileInfo(src);

                                _copiedBytes += copiedFileInfo.Length;
                            }
                            catch (Exception ex)
                            {
                                _exceptionsCount++;

                                exceptionWriter.WriteStartElement("Exception");
                                exceptionWriter.WriteAttributeString("type", "CopyFile");
                                exceptionWriter.WriteAttributeString("src", src);
                                exceptionWriter.WriteAttributeString("dest", dest);
                                exceptionWriter.WriteString(ex.Message);
                                exceptionWriter.WriteEndElement();
                            }
                        }

                        if (deltaReader.Name == "CreateFolder")
                        {
                            // Read before the try so a failure can be logged with the path.
                            string path = deltaReader.GetAttribute("path");

                            try
                            {
                                // Create the missing folder...
                                if (!Directory.Exists(path))
                                {
                                    Directory.CreateDirectory(path);
                                }

                                // Counted as created even when the folder already existed.
                                _createdFoldersCount++;
                                opsCount++;
                            }
                            catch (Exception ex)
                            {
                                _exceptionsCount++;

                                exceptionWriter.WriteStartElement("Exception");
                                exceptionWriter.WriteAttributeString("type", "CreateFolder");
                                exceptionWriter.WriteAttributeString("path", path);
                                exceptionWriter.WriteString(ex.Message);
                                exceptionWriter.WriteEndElement();
                            }
                        }

                        if (deltaReader.Name == "DeleteFile")
                        {
                            string path = deltaReader.GetAttribute("path");

                            try
                            {
                                // A file already gone is still counted as deleted, since the
                                // counters sit outside this check.
                                if (File.Exists(path))
                                {
                                    // Any option other than NoShred hands the file to ShredFile
                                    // with that option instead of a plain delete.
                                    if (_fileShredOption != ShredOption.NoShred)
                                    {
                                        ShredFile(path, _fileShredOption);
                                    }
                                    else
                                    {
                                        File.Delete(path);
                                    }
                                }

                                _deletedFilesCount++;
                                opsCount++;
                            }
                            catch (Exception ex)
                            {
                                _exceptionsCount++;

                                exceptionWriter.WriteStartElement("Exception");
                                exceptionWriter.WriteAttributeString("type", "DeleteFile");
                                exceptionWriter.WriteAttributeString("path", path);
                                exceptionWriter.WriteString(ex.Message);
                                exceptionWriter.WriteEndElement();
                            }
                        }

                        if (deltaReader.Name == "DeleteFolder")
                        {
                            string path = deltaReader.GetAttribute("path");

                            try
                            {
                                if (Directory.Exists(path))
                                {
                                    // As with files, any option other than NoShred goes to
                                    // ShredFolder with that option.
                                    if (_folderShredOption != ShredOption.NoShred)
                                    {
                                        ShredFolder(path, _folderShredOption);
                                    }
                                    else
                                    {
                                        // The false argument makes this a non-recursive delete,
                                        // which throws IOException if the folder still holds
                                        // anything; that failure is logged like any other.
                                        Directory.Delete(path, false);
                                    }
                                }

                                // A folder already gone is still counted as deleted, as with
                                // files.
                                _deletedFoldersCount++;
                                opsCount++;
                            }
                            catch (Exception ex)
                            {
                                _exceptionsCount++;

                                exceptionWriter.WriteStartElement("Exception");
                                exceptionWriter.WriteAttributeString("type", "DeleteFolder");
                                exceptionWriter.WriteAttributeString("path", path);
                                exceptionWriter.WriteString(ex.Message);
                                exceptionWriter.WriteEndElement();
                            }
                        }

                        // The guard avoids a DivideByZeroException from Decimal.Divide when
                        // nothing was planned; the event fires after every node read, so
                        // successive events can carry the same percentage.
                        if (totalOpsCount > 0)
                        {
                            _progress = Convert.ToInt32(Decimal.Divide(opsCount, totalOpsCount)
                                * 100);
                            RaiseSyncProgressEvent();
                        }

                        // Cancel is checked after each node, so the operation in hand finishes and
                        // the log root is still closed below.
                        if (_cancel)
                        {
                            break;
                        }
                    }

                    // Closes the exception log root that Scan opened, completing the log.
                    exceptionWriter.WriteEndElement();
                    exceptionWriter.Flush();
                }
                catch (Exception ex)
                {
                    // An error outside a single operation, such as a malformed script, ends the
                    // loop and is logged with type Synchronize.
                    _exceptionsCount++;

                    exceptionWriter.WriteStartElement("Exception");
                    exceptionWriter.WriteAttributeString("type", "Synchronize");
                    exceptionWriter.WriteString(ex.Message);
                    exceptionWriter.WriteEndElement();
                    // The second end tag closes the log root, because the normal close above was
                    // skipped.
                    exceptionWriter.WriteEndElement();
                    exceptionWriter.Flush();
                }
                finally
                {
                    // Progress goes back to 0 when finished, so reading it after the call gives 0,
                    // not 100.
                    _isBusy = false;
                    _progress = 0;
                }
            }

            /// <summary>
            /// Represents a method that handles the progress of the scan operation.
            /// </summary>
            public delegate void ScanProgressEventHandler(object sender, EventArgs e);

            /// <summary>
            /// Occurs when there is progress on the scan operation that generates a manifest of actions required to make the destination folder the same as the source folder.
            /// </summary>
            public event ScanProgressEventHandler ScanProgressEvent
            {
                // Synchronized makes add and remove lock on the instance, so two threads
                // subscribing at once apply their changes to ScanProgress one after the other.
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    ScanProgress += value;
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    ScanProgress -= value;
                }
            }

            /// <summary>
            /// Sends this instance and a new empty EventArgs; the arguments carry no data, so a
            /// handler has to get anything it needs from the sender.
            /// </summary>
            protected virtual void RaiseScanProgressEvent()
            {
                if (ScanProgress != null)
                {
                    ScanProgress(this, new EventArgs());
                }
            }

            /// <summary>
            /// Represents a method that handles the progress of the synchronizing operation.
            /// </summary>
            public delegate void SyncProgressEventHandler(object sender, EventArgs e);

            /// <summary>
            /// Occurs when there is progress on the synchronizing of the destination folder so that its contents are the same as the source folder.
            /// </summary>
            public event SyncProgressEventHandler SyncProgressEvent
            {
                // Same instance locking as the scan event, applied to SyncProgress.
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    SyncProgress += value;
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    SyncProgress -= value;
                }
            }

            /// <summary>
            /// Synchronize calls this after each node read, once at least one operation is planned.
            /// </summary>
            protected virtual void RaiseSyncProgressEvent()
            {
                if (SyncProgress != null)
                {
                    SyncProgress(this, new EventArgs());
                }
            }

            /// <summary>
            /// Provides a structure for SynchronizeFolder options.
            /// </summary>
            public sealed class FolderPairInfo
            {
                /// <summary>
                /// Plain holder of settings for one folder pair; nothing in it checks the paths or
                /// ties them to the source and destination fields.
                /// </summary>
                private string _folderA = string.Empty;
                private string _folderB = string.Empty;
                /// <summary>
                /// Left unset, both shred options hold ShredOption's zero value, NoShred, the same
                /// value Clear assigns.
                /// </summary>
                private ShredOption _fileShredOption;
                private ShredOption _folderShredOption;
                /// <summary>
                /// Defaults to the moment the object is created, not to an empty date.
                /// </summary>
                private DateTime _lastRunDate = DateTime.Now;
                private string _name = string.Empty;

                /// <summary>
                /// Gets or sets the ShredOption to use when deleting a file.
                /// </summary>
                public ShredOption FileShredOption
                {
                    get
                    {
                        return _fileShredOption;
                    }
                    set
                    {
                        _fileShredOption = value;
                    }
                }

                /// <summary>
                /// Gets or sets the full path of the first folder to participate in the Scan or Synchronize operations.
                /// </summary>
                public string FolderA
                {
                    get
                    {
                        return _folderA;
                    }
                    set
                    {
                        _folderA = value;
                    }
                }

                /// <summary>
                /// Gets or sets the full path of the second folder to participate in the Scan or Synchronize operations.
                /// </summary>
                public string FolderB
                {
                    get
                    {
                        return _folderB;
                    }
                    set
                    {
                        _folderB = value;
                    }
                }

                /// <summary>
                /// Gets or sets the ShredOption to use when deleting a folder.
                /// </summary>
                public ShredOption FolderShredOption
                {
                    get
                    {
                        return _folderShredOption;
                    }
                    set
                    {
                        _folderShredOption = value;
                    }
                }

                /// <summary>
                /// Gets or sets the last time a Scan or Synchronize operation on the two folders was attempted.
                /// </summary>
                public DateTime LastRunDate
                {
                    get
                    {
                        return _lastRunDate;
                    }
                    set
                    {
                        _lastRunDate = value;
                    }
                }

                /// <summary>
                /// Gets or sets the label or name to associate with the folder pair.
                /// </summary>
                public string Name
                {
                    get
                    {
                        return _name;
                    }
                    set
                    {
                        _name = value;
                    }
                }

                /// <summary>
                /// Clears all configuration settings for synchronizing folders.
                /// </summary>
                public void Clear()
                {
                    // Restores every field to its starting value, except that LastRunDate becomes
                    // the time of this call rather than the construction time.
                    _fileShredOption = ShredOption.NoShred;
                    _folderA = string.Empty;
                    _folderB = string.Empty;
                    _folderShredOption = ShredOption.NoShred;
                    _lastRunDate = DateTime.Now;
                    _name = string.Empty;
                }
            }
        }

        /// <summary>
        /// The shred option to use when deleting a file.
        /// </summary>
        public enum ShredOption
        {
            /// <summary>
            /// Shredding not applied.
            /// </summary>
            NoShred = 0,

            /// <summary>
            /// Simple shred.
            /// </summary>
            Minimal = 1,

            /// <summary>
            /// Standard shred.
            /// </summary>
            Standard = 2,

            /// <summary>
            /// Thorough shred.
            /// </summary>
            Thorough = 3,
        }
    }
}
