/*
 * Compares a source folder tree with a destination tree and writes the differences as XML
 * commands, keeping the counters, options and paths for that run. FindUpdates walks the source
 * tree parents first, writing CreateFolder for missing destination folders and CopyFile for files
 * that are missing, differ in size or are newer. FindOrphans walks the destination tree children
 * first, writing DeleteFile and DeleteFolder for entries with no source counterpart. Both map
 * paths by replacing one root string with the other, add to the shared counters, poll _cancel and
 * raise ScanProgress; settings change only while _isBusy is false.
 */
using System;
using System.IO;
using System.Xml;

namespace Evrelix {
  public partial class IO {
    public partial class SynchronizeFolder {
      /// <summary>
      /// Polled by both walkers between folders and files; setting it stops the recursion early and
      /// leaves the counts gathered so far.
      /// </summary>
      private Boolean _cancel;
      private Int64 _copiedBytes;
      private Int32 _copiedFilesCount;
      /// <summary>
      /// The scan methods here increase _copyFilesCount, _createFoldersCount, _deleteFilesCount and
      /// _deleteFoldersCount once for each command they write.
      /// </summary>
      private Int32 _copyFilesCount;
      private Int32 _createdFoldersCount;
      private Int32 _createFoldersCount;
      /// <summary>
      /// Summed in FindOrphans from the size of each file given a DeleteFile command.
      /// </summary>
      private Int64 _deletedBytes;
      private Int32 _deletedFilesCount;
      private Int32 _deletedFoldersCount;
      private Int32 _deleteFilesCount;
      private Int32 _deleteFoldersCount;
      private Int32 _exceptionsCount;
      private ShredOption _fileShredOption;
      private ShredOption _folderShredOption;
      private Boolean _isBusy;
      private Int32 _progress;
      private Int32 _scannedFilesCount;
      private Int32 _scannedFoldersCount;

      public event ScanProgressEventHandler ScanProgress;
      public event SyncProgressEventHandler SyncProgress;

      #region properties

      public Boolean Cancel {
        get { return _cancel; }
        set { _cancel = value; }
      }



      public Int64 CopiedBytes {
        get { return _copiedBytes; }
      }



      public Int32 CopiedFilesCount {
        get { return _copiedFilesCount; }
      }



      public Int32 CopyFilesCount {
        get { return _copyFilesCount; }
      }



      public Int32 CreatedFoldersCount {
        get { return _createdFoldersCount; }
      }



      public Int32 CreateFoldersCount {
        get { return _createFoldersCount; }
      }



      public Int64 DeletedBytes {
        get { return _deletedBytes; }
      }



      public Int32 DeletedFilesCount {
        get { return _deletedFilesCount; }
      }



      public Int32 DeletedFoldersCount {
        get { return _deletedFoldersCount; }
      }



      public Int32 DeleteFilesCount {
        get { return _deleteFilesCount; }
      }



      public Int32 DeleteFoldersCount {
        get { return _deleteFoldersCount; }
      }



      public String DestinationPath {
        get { return _destinationPath; }
        // While a run is busy the assignment is silently ignored, so paths and options stay fixed
        // for the whole run.
        set { if (!_isBusy) { _destinationPath = value; } }
      }



      public String ExceptionLogPath {
        get { return _outputPath + _exceptionLogFilename; }
      }



      public Int32 ExceptionsCount {
        get { return _exceptionsCount; }
      }



      public ShredOption FileShredOption {
        get { return _fileShredOption; }
        set { if (!_isBusy) { _fileShredOption = value; } }
      }



      public ShredOption FolderShredOption {
        get { return _folderShredOption; }
        set { if (!_isBusy) { _folderShredOption = value; } }
      }



      public Boolean IsBusy {
        get { return _isBusy; }
      }



      public String OutputPath {
        get { return _outputPath; }
        set {
          if (!_isBusy) {
            _outputPath = value;

            // Ensures a trailing backslash so ScriptPath and ExceptionLogPath can append a file
            // name directly, e.g. "C:\out" becomes "C:\out\".
            if (!_outputPath.EndsWith(@"\")) {
              _outputPath += @"\";
            }
          }
        }
      }



      public Int32 Progress {
        get { return _progress; }
      }



      public Int32 ScannedFilesCount {
        get { return _scannedFilesCount; }
      }



      public Int32 ScannedFoldersCount {
        get { return _scannedFoldersCount; }
      }



      public String ScriptPath {
        get { return _outputPath + _scriptFilename; }
      }



      public String SourcePath {
        get { return _sourcePath; }
        set { if (!_isBusy) { _sourcePath = value; } }
      }

      #endregion

      #region methods

      /// <summary>
      /// Children are visited before their parent, so DeleteFile commands for a folder's contents
      /// precede the folder's own DeleteFolder. Paths map by root replacement: with destination
      /// D:\Backup and source C:\Data, D:\Backup\a\b.txt is checked as C:\Data\a\b.txt.
      /// </summary>
      private void FindOrphans(String folder, XmlWriter writer) {
        if (String.IsNullOrEmpty(folder)) {
          throw new ArgumentException("folder is null or empty.");
        }

        if (writer == null) {
          throw new ArgumentNullException("deltaWriter");
        }

        String[] directories = Directory.GetDirectories(folder);

        foreach (String directory in directories) {
          if (_cancel) {
            break;
          }

          this.FindOrphans(directory, writer);
        }

        String[] files = Directory.GetFiles(folder);

        foreach (String file in files) {
          _scannedFilesCount++;
          String newFile = file.Replace(_destinationPath, _sourcePath);

          if (!File.Exists(newFile)) {
            writer.WriteStartElement("DeleteFile");
            writer.WriteAttributeString("path", file);
            writer.WriteEndElement();
            _deleteFilesCount++;

            FileInfo fi = new FileInfo(file);
            _deletedBytes += fi.Length;
          }

          if (_cancel) {
            break;
          }
        }

        // The folder is tested only after its contents, which keeps DeleteFolder after the
        // commands for everything inside it.
        String folder2 = folder.Replace(_destinationPath, _sourcePath);

        if (!Directory.Exists(folder2)) {
          writer.WriteStartElement("DeleteFolder");
          writer.WriteAttributeString("path", folder);
          writer.WriteEndElement();
          _deleteFoldersCount++;
        }

        // A cancelled walk neither counts this folder nor raises a progress event for it.
        if (_cancel) {
          return;
        }

        _scannedFoldersCount++;
        this.RaiseScanProgressEvent();
      }



      /// <summary>
      /// Parents are handled before children, so a CreateFolder command precedes the CopyFile
      /// commands into that folder and its subfolders.
      /// </summary>
      private void FindUpdates(String folder, XmlWriter writer) {
        if (String.IsNullOrEmpty(folder)) {
          throw new ArgumentException("folder is null or empty.");
        }

        if (writer == null) {
          throw new ArgumentNullException("deltaWriter");
        }

        String folder2 = folder.Replace(_sourcePath, _destinationPath);

        if (!Directory.Exists(folder2)) {
          writer.WriteStartElement("CreateFolder");
          writer.WriteAttributeString("path", folder.Replace(_sourcePath, _destinationPath));
          writer.WriteEndElement();
          _createFoldersCount++;
        }

        String[] files = Directory.GetFiles(folder);

        foreach (String file in files) {
          _scannedFilesCount++;
          String newFile = file.Replace(_sourcePath, _destinationPath);

          if (!File.Exists(newFile)) {
            writer.WriteStartElement("CopyFile");
            writer.WriteAttributeString("src", file);
            writer.WriteAttributeString("dest", newFile);
            writer.WriteEndElement();
            _copyFilesCount++;
            // Progress is raised for each missing file; changed files below are reported only
            // through the per-folder event.
            this.RaiseScanProgressEvent();
          }

          else {
            FileInfo fi1 = new FileInfo(file);
            FileInfo fi2 = new FileInfo(newFile);

            // A file is copied when sizes differ or the source was written later, e.g. equal sizes
            // with the source modified at 10:05 and the destination at 10:00.
            if (fi1.Length != fi2.Length || DateTime.Compare(fi1.LastWriteTime, fi2.LastWriteTime) > 0) {
              writer.WriteStartElement("CopyFile");
              writer.WriteAttributeString("src", file);
              writer.WriteAttributeString("dest", newFile);
              writer.WriteEndElement();
              _copyFilesCount++;
            }
          }

          if (_cancel) {
            break;
          }
        }

        if (_cancel) {
          return;
        }

        _scannedFoldersCount++;
        this.RaiseScanProgressEvent();

        String[] directories = Directory.GetDirectories(folder);

        foreach (String directory in directories) {
          if (_cancel) {
            return;
          }

          this.FindUpdates(directory, writer);
        }
      }

      #endregion

      /// <summary>
      /// Clears only the counters, not _cancel, paths or shred options. The scan methods only add
      /// to the counters, so without a reset a new run adds to the previous totals.
      /// </summary>
      public void Reset() {
        _copiedBytes = 0;
        _copiedFilesCount = 0;
        _copyFilesCount = 0;
        _createdFoldersCount = 0;
        _createFoldersCount = 0;
        _deletedBytes = 0;
        _deletedFilesCount = 0;
        _deletedFoldersCount = 0;
        _deleteFilesCount = 0;
        _deleteFoldersCount = 0;
        _exceptionsCount = 0;
        _progress = 0;
        _scannedFilesCount = 0;
        _scannedFoldersCount = 0;
      }
    }
  }
}
