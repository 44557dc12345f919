/*
 * Manages a store kept in three files that share a base name: object data (.9obe), a primary index
 * (.indx) and a transient journal (.jrnl). Readers take a read lock and look up fixed-size index
 * records by key. Writers take the write lock, call CreateJournal, record changes such as
 * AddObject or a Compact pass, then call CloseJournal. The journal gathers data commands, a
 * working copy of the header and the changed index entries, and closing it replays it through
 * ProcessJournal. Objects are chained in a doubly linked list in data-file order, which compaction
 * walks to slide live data over deleted space.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;

namespace Evrelix { public partial class IO { public partial class Storage { public partial class Nanobe {
    public partial class Objectbase {
        #region constructors/destructors
        /// <summary>
        /// The index and journal names come from replacing ".9obe", so a name without that
        /// extension gives the same path for all three files. The data and index files must both
        /// exist; those two checks throw before the try block. Failures inside the try block are
        /// rewrapped as a plain Exception.
        /// </summary>
        public Objectbase( String filename, Int32 readTimeout, Int32 writeTimeout ) {
            
            // Check is given file exist
            // If not, throw exception
            if ( String.IsNullOrEmpty( filename ) ) { throw new ArgumentException( "filename null or empty." ); }
            _filenameObjectbase = filename;
            _filenamePrimaryIndex = filename.Replace( ".9obe", ".indx" );
            _filenameJournal = filename.Replace( ".9obe", ".jrnl" );
            _readTimeout = readTimeout;
            _writeTimeout = writeTimeout;

            if ( !File.Exists( _filenameObjectbase ) ) { throw new FileNotFoundException( _filenameObjectbase ); }
            if ( !File.Exists( _filenamePrimaryIndex ) ) { throw new FileNotFoundException( _filenamePrimaryIndex ); }

            FileStream fs = null;
            BinaryReader br = null;
            try {
                // Get Objectbase file length
                fs = new FileStream( _filenameObjectbase, FileMode.Open, FileAccess.Read, FileShare.None );
                // checked makes a data file larger than UInt32.MaxValue throw an OverflowException
                // instead of wrapping to a small size.
                _filesizeObjectbase = checked( (UInt32)fs.Length );
                fs.Close();
                fs.Dispose();

                // Read Index file
                fs = new FileStream( _filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.None );
                br = new BinaryReader( fs );
                // The index is opened with FileShare.None, so no other stream may hold it while
                // this runs. _isOpened is whatever ReadIndexHeader returns.
                _isOpened = ReadIndexHeader( br );
                _filesizeIndex = checked( (UInt32)fs.Length );

				// If Journal file exist, process it
                if ( File.Exists( _filenameJournal ) ) {
                    // A journal left on disk is replayed during construction, so changes that were
                    // journaled but not yet applied are completed before first use. The replay
                    // opens the index itself, so it is released first.
                    fs.Close();
                    ProcessJournal();
                }
            }
            catch ( Exception ex ) {
                // The inner exception's text is folded into the message, and the thrown type is
                // always Exception.
                throw new Exception( "Cannot read objectbase." + ex.ToString() );
            }
            finally {
                if ( br != null ) { br = null; }
                if ( fs != null ) {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// The finalizer closes any journal stream still open and disposes the lock. A journal file
        /// left on disk is not deleted, so the next constructor for the same name replays it.
        /// </summary>
        ~Objectbase() {
            _FSCID = null;
            _header = null;

            if ( _fsJournal != null ) {
                _fsJournal.Close();
                _fsJournal.Dispose();
                _fsJournal = null;
            }

            _journalEntries = null;
            _journalWriter = null;
            if ( _lockManager != null ) {
                if ( _lockManager.IsWriteLockHeld ) {
                    _lockManager.ExitWriteLock();
                    _isWriting = false;
                }
                _lockManager.Dispose();
                _lockManager = null;
                _isWriting = false;
            }
        }

        #endregion constructors/destructors

        #region public member
        /// <summary>
        /// These read the in-memory header. Close sets it to null, so they work only while the
        /// store is open.
        /// </summary>
        public UInt32 ActiveCount { get { return _header.ActiveCount; } }
        public UInt32 ActiveSize { get { return _header.ActiveSize; } }
        public UInt32 CurrentKey { get { return _header.CurrentKey; } }
        public UInt32 DeletedCount { get { return _header.DeletedCount; } }
        public UInt32 DeletedSize { get { return _header.DeletedSize; } }
        internal String FilenameIndex { get { return _filenamePrimaryIndex; } }
        internal String FilenameJournal { get { return _filenameJournal; } }
        internal String FilenameObjectbase { get { return _filenameObjectbase; } }
        /// <summary>
        /// These cache the sizes read in the constructor. The internal setters let other members of
        /// the assembly keep them current.
        /// </summary>
        internal UInt32 FilesizeIndex { get { return _filesizeIndex; } set { _filesizeIndex = value; } }
        internal UInt32 FilesizeObjectbase { get { return _filesizeObjectbase; } set { _filesizeObjectbase = value; } }
        public UInt32 HighestKey { get { return _header.HighestKey; } }
        public UInt32 IndexSize { get { return _filesizeIndex; } }
        public DateTime LastCompactDateTime { get { return _header.LastCompactDateTime; } set { _header.LastCompactDateTime = value; } }
        public UInt32 LowestKey { get { return _header.LowestKey; } }
        public UInt32 ObjectbaseSize { get { return _filesizeObjectbase; } }
        /// <summary>
        /// The number of bytes in front of the header in the index file, added into every record
        /// offset.
        /// </summary>
        public UInt32 PreHeaderLength { get { return _preHeaderLength; } }
        public Int32 ReadTimeout { get { return _readTimeout; } }
        public Int32 WriteTimeout { get { return _writeTimeout; } }

        /// <summary>
        /// Records a new object in the open journal only. The data and index files change when
        /// CloseJournal replays it. Requires an open store, the write lock held by this thread, and
        /// a journal from CreateJournal. Returns the new key, or 0 when the data file would pass
        /// UInt32.MaxValue.
        /// </summary>
        public UInt32 AddObject( Byte[] bytes ) {
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( !_lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Write lock required." ); }
            if ( _journalWriter == null ) { throw new InvalidOperationException( "Journal writer is null." ); }
            if ( bytes == null ) { throw new ArgumentNullException( "bytes" ); }

            UInt32 key = 0;
            ObjectbaseIndexEntry newEntry = new ObjectbaseIndexEntry();
            newEntry.Position = 0;
            newEntry.PreviousKey = 0;
            try {
                // Check if new object will exceed maximum file size
                if ( ( 0 + _filesizeObjectbase + bytes.Length ) > UInt32.MaxValue ) {
                    return 0;
                }

                // Init temp header
                _journalTempHeader.CurrentKey++;
                // The count and size track active objects; the size grows by the raw byte count,
                // e.g. 1200 for a 1200-byte object.
                _journalTempHeader.ActiveCount++;
                _journalTempHeader.ActiveSize += Convert.ToUInt32( bytes.Length );

                // Create new index entry
                ObjectbaseIndexEntry prevEntry;
                // A new key starts an empty linked list, and its data sits at position 0.
                if ( _journalTempHeader.LinkedKeyEnd == 0 ) {
                    _journalTempHeader.LinkedKeyStart = _journalTempHeader.CurrentKey;
                    _journalTempHeader.LinkedKeyEnd = _journalTempHeader.CurrentKey;
                    _journalTempHeader.LowestKey = _journalTempHeader.CurrentKey;
                    _journalTempHeader.HighestKey = _journalTempHeader.CurrentKey;
                }
                else {
                    // The tail entry is read through the indexer, so a tail changed earlier in
                    // this batch is seen in its changed form. The new object is placed right after
                    // it: a tail at 1000 with length 200 puts the new one at 1200.
                    prevEntry = _journalEntries[_journalTempHeader.LinkedKeyEnd];
                    if ( prevEntry == null ) { throw new ArgumentNullException( "prevEntry" ); }
                    newEntry.Position = prevEntry.Position + prevEntry.Length;
                    newEntry.Key = _journalTempHeader.CurrentKey;
                    newEntry.PreviousKey = prevEntry.Key;
                    prevEntry.NextKey = newEntry.Key;
                    // The tail now points forward to the new key, so it is stored back as a
                    // pending entry and written when the journal closes.
                    _journalEntries[prevEntry.Key] = prevEntry;
                    prevEntry = null;
                }

                // Create and add new entry
                newEntry.IsActive = true;
                newEntry.Length = Convert.ToUInt32( bytes.Length );
                newEntry.Key = _journalTempHeader.CurrentKey;
                key = newEntry.Key;
                newEntry.NextKey = 0;
                // The collection's Add throws if the key is already pending.
                _journalEntries.Add( newEntry );

                // Complete journal temp header
                _journalTempHeader.HighestKey = _journalTempHeader.CurrentKey;
                // The new key becomes both the highest key and the list's end, so the next add
                // chains after it.
                _journalTempHeader.LinkedKeyEnd = _journalTempHeader.CurrentKey;

                // Write object
                _journalCommandsCount += 1;
                // A WriteObject command is a command byte, the target position and the length
                // (UInt32 each), then the raw bytes. The running count ends up in the journal
                // header.
                _journalWriter.Write( (Byte)JournalCommand.WriteObject );
                _journalWriter.Write( newEntry.Position );
                _journalWriter.Write( newEntry.Length );
                _journalWriter.BaseStream.Write( bytes, 0, bytes.Length );
            }
            catch ( Exception ex ) {
                throw ex;
            }
            finally {
                newEntry = null;
            }
         
            return key;
        }

        /// <summary>
        /// Marks the store closed and drops the cached names, sizes and header; the lock object and
        /// the files are left as they are. It fails if the calling thread holds a lock, then spins
        /// until no read lock is held and _isWriting is false.
        /// </summary>
        public void Close() {
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( _lockManager.IsReadLockHeld || _lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Cannot close while read or write lock is active." ); }

            // Wait for active read & write to finish
            do {
            } while ( _lockManager.CurrentReadCount > 0 || _isWriting );

            _filenamePrimaryIndex = String.Empty;
            _filenameJournal = String.Empty;
            _filenameObjectbase = String.Empty;
            _filesizeIndex = 0;
            _filesizeObjectbase = 0;
            _FSCID = null;
            _header = null;
            _isOpened = false;
        }

        /// <summary>
        /// Finishes the batch in a fixed order. Pending index entries are appended after the data
        /// commands, the file is trimmed, and the start is rewritten with the final length, the
        /// command count and the working header. Only after the stream is closed does
        /// ProcessJournal apply it.
        /// </summary>
        public void CloseJournal() {
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( !_lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Write lock required." ); }
            if ( _journalWriter == null ) { throw new InvalidOperationException( "Writer is null. Call CreateJournal before this method." ); }

            // Each pending index entry becomes one WriteIndexEntry command, so the number of
            // pending entries is added to the count.
            _journalCommandsCount = _journalCommandsCount + _journalEntries.Count;

            // Persist new indexes
            _journalEntries.Serialize( _journalWriter );

            // Update header
            // The stream was pre-sized larger in CreateJournal, so it is cut to the real number of
            // bytes written, and this length marks where valid content ends.
            _journalWriter.BaseStream.SetLength( _journalWriter.BaseStream.Position );
            _journalWriter.BaseStream.Seek( 0, SeekOrigin.Begin );
            // The real length replaces the 0 that CreateJournal wrote, so a journal still holding
            // 0 here was never closed.
            _journalWriter.Write( (UInt32)_journalWriter.BaseStream.Length );    // File Length
            _journalWriter.Write( _journalCommandsCount );                      // Commands Count

            // Persist temp header
            _journalTempHeader.Serialize( _journalWriter );

            _journalCommandsCount = 0;
            _journalEntries.Clear();
            // The working state is discarded and the writer set to null below, so further adds
            // need a new CreateJournal.
            _journalTempHeader = null;

            _journalWriter.Flush();
            _journalWriter = null;
            _fsJournal.Close();
            _fsJournal.Dispose();
            _fsJournal = null;

            ProcessJournal();
        }

        /// <summary>
        /// Runs one bounded compaction pass in its own journal. Large stores need repeated calls,
        /// each resuming from LastCompactedKey. It returns without work when nothing is deleted or
        /// the write lock is not obtained within the write timeout. It fails if the caller already
        /// holds a lock, because it takes the write lock itself.
        /// </summary>
        public void Compact() {
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( _lockManager.IsReadLockHeld || _lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Cannot compact while read or write lock is active." ); }

            // Check whether we need to compact, i.e. is there any deleted objects
            if ( _header.DeletedSize == 0 ) { return; }

            // Enter write lock
            // If successful, continue, else return
            if ( _lockManager.TryEnterWriteLock( _writeTimeout ) ) {
                // The steps must run in order: CreateJournal sets up the writer and working header
                // that CompactObjectbase fills and CloseJournal applies.
                try {
                    // Create journal file, intialize temp header
                    CreateJournal();

                    // Compact
                    CompactObjectbase();

                    // Update last compact date and time to current
                    _journalTempHeader.LastCompactDateTime = DateTime.Now;

                    // Update, persist & close journal
                    CloseJournal();
                }
                catch ( Exception ex ) {
                    // A pass that fails before its journal is closed applied nothing, so the
                    // journal goes and the next batch can create its own.
                    if ( _fsJournal != null ) {
                        _fsJournal.Close();
                        _fsJournal.Dispose();
                        _fsJournal = null;
                        _journalWriter = null;
                        // CreateJournal opens with CreateNew and would fail while this file
                        // exists, and the next constructor would also replay it, so the unclosed
                        // journal is removed.
                        File.Delete( _filenameJournal );
                    }
                    throw ex;
                }
                finally {
                    // Exit write lock
                    _lockManager.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Walks the linked list from LastCompactedKey. It writes a move command for each live
        /// object not yet packed against the one before it, and zeroes deleted entries into pending
        /// entries. A pass ends early after 10000 entries or once 1 MiB or more has been queued for
        /// moving. A ShrinkObjectbase command is written only when a pass starts with
        /// LastCompactedKey equal to the list's end.
        /// </summary>
        private void CompactObjectbase() {
            // Check whether we need to compact, i.e. is there any deleted objects
            if ( _journalTempHeader.DeletedSize == 0 ) { return; }

            // Check whether the last active object has been compacted
            // If yes, then delete all objects after the last key
            if ( _journalTempHeader.LastCompactedKey == _journalTempHeader.LinkedKeyEnd ) {
                // An emptied store has no last object, and shrinks to nothing.
                ObjectbaseIndexEntry entry = _journalTempHeader.LinkedKeyEnd == 0 ? new ObjectbaseIndexEntry() : GetObjectInfo( _journalTempHeader.LinkedKeyEnd );
                if ( entry != null ) {
                    // Resetting to 0 makes the next compaction start again from the list head.
                    _journalTempHeader.LastCompactedKey = 0;
                    // Every object before it stands compacted, so everything past the last object
                    // goes, and with it every deleted slot.
                    _journalTempHeader.DeletedCount = 0;
                    _journalTempHeader.DeletedSize = 0;

                    _journalCommandsCount += 1;
                    _journalWriter.Write( (Byte)JournalCommand.ShrinkObjectbase );
                    // A zero fills the position slot, so this command keeps the byte, UInt32,
                    // UInt32 layout of WriteObject.
                    _journalWriter.Write( (UInt32)0 );                              // Not used
                    // The new length is the end of the tail object: position 1200 and length 300
                    // give 1500. The cast keeps the write at 4 bytes.
                    _journalWriter.Write( (UInt32)( entry.Position + entry.Length ) ); // New Objectbase Length

                    entry = null;
                }
                return;
            }

            UInt32 sizeCompacted = 0;
            UInt32 prevEOFPosition = 0;
            // Where the previous pass stopped; 0 means start from the list head.
            UInt32 currentKey = _journalTempHeader.LastCompactedKey;

            ObjectbaseIndexEntry entry2 = null;
            FileStream fsObjectbase = null;
            Int64 objectbaseLength = 0;
            try {
                fsObjectbase = new FileStream( _filenameObjectbase, FileMode.Open, FileAccess.Read, FileShare.Read );
                objectbaseLength = fsObjectbase.Length;

                if ( currentKey == 0 ) { currentKey = _journalTempHeader.LinkedKeyStart; }
                // A resumed pass starts where the last compacted object already stands; a write that
                // removes or moves that object, or one before it, steps LastCompactedKey back.
                else { prevEOFPosition = GetObjectInfo( currentKey ).Position; }
                // The cap of 10000 entries, and the 1 MiB check further down, bound the work done
                // while Compact holds the write lock.
                for ( Int32 counter = 0; counter < 10000; counter++ ) {

                    // When key is zero, then we have reached the end of linked list
                    if ( currentKey == 0 ) { break; }                                   

                    // Save the last compacted key
                    _journalTempHeader.LastCompactedKey = currentKey;

                    // Get object index entry
                    entry2 = GetObjectInfo( currentKey );
                    // A missing entry ends the pass quietly; the journal still closes with
                    // whatever was queued so far.
                    if ( entry2 == null ) { break; }

                    // prevEOFPosition is where the next live object should start: after objects of
                    // 100 and 50 bytes starting at 0 it is 150, and a live object found at 400 is
                    // queued to move to 150.
                    if ( entry2.IsActive ) {
                        // Process only reference entries
                        if ( entry2.Position > 0 ) {
                            // No need to move if already compacted
                            if ( entry2.Position != prevEOFPosition ) {

                                // Record journal to move object
                                _journalCommandsCount += 1;
                                // The move is a WriteObject command whose bytes are copied
                                // straight from the data file into the journal. The moved entry,
                                // with its new position, joins the pending entries and is written
                                // when the journal closes.
                                _journalWriter.Write( (Byte)JournalCommand.WriteObject );
                                _journalWriter.Write( prevEOFPosition );
                                _journalWriter.Write( entry2.Length );
                                // Copy Objectbase to journal
                                fsObjectbase.Seek( entry2.Position, SeekOrigin.Begin );
                                IO.CopyBytes( fsObjectbase, objectbaseLength, _fsJournal, (Int32)entry2.Length );
                                // Update counter
                                sizeCompacted += entry2.Length;

                                // Update index entry for current key
                                entry2.Position = prevEOFPosition;
                                // Added to list. Will be persist when closing journal.
                                _journalEntries.Add( entry2 );
                            }
                        }

                        // Increment previous end of file position
                        prevEOFPosition += entry2.Length;
                    }
                    else {
                        // A deleted entry drops out of the deleted totals and is stored with its
                        // position, length and links zeroed.
                        _journalTempHeader.DeletedCount -= 1;
                        _journalTempHeader.DeletedSize -= entry2.Length;

                        entry2.Position = 0;
                        entry2.Length = 0;
                        entry2.PreviousKey = 0;
                        entry2.NextKey = 0;
                        _journalEntries.Add( entry2 );
                    }

                    // We need to check this here due to the above condition that may
                    // call break from the loop
                    if ( sizeCompacted >= 1048576 ) { break; }

                    // A break before this step leaves LastCompactedKey on the entry just handled,
                    // not on its successor.
                    currentKey = entry2.NextKey;
                    entry2 = null;
                }
            }
            catch ( Exception ex ) {
                throw ex;
            }
            finally {
                if ( fsObjectbase != null ) {
                    fsObjectbase.Close();
                    fsObjectbase.Dispose();
                    fsObjectbase = null;
                }
            }
        }

        /// <summary>
        /// Creates an empty data file and an index holding the format signature, the bytes of a new
        /// FSCID and a blank header; no journal is made. Both files use CreateNew, so an existing
        /// index also makes it fail, after the data file has already been created. It returns true
        /// or throws.
        /// </summary>
        public static Boolean Create( String filename ) {
            if ( String.IsNullOrEmpty( filename ) ) { throw new ArgumentException( "filename is null or empty." ); }
            if ( File.Exists( filename ) ) { throw new ArgumentException( "'" + filename + "' already exists." ); }

            FileStream fs = null;
            BinaryWriter bw = null;
            try {
                fs = new FileStream( filename, FileMode.CreateNew, FileAccess.Write, FileShare.None );
                fs.Close();
                fs.Dispose();
                fs = null;

                fs = new FileStream( filename.Replace( ".9obe", ".indx" ), FileMode.CreateNew, FileAccess.Write, FileShare.None );
                bw = new BinaryWriter( fs );
                bw.Write( _formatSignature );
                Security.FSCID fscid = new Security.FSCID();
                bw.Write( fscid.ToByteArray() );
                fscid = null;

                ObjectbaseHeader header = new ObjectbaseHeader();
                header.Serialize( bw );
                header = null;

                bw.Flush();
                bw = null;
                return true;
            }
            catch ( Exception ex ) {
                throw ex;
            }
            finally {
                if ( bw != null ) { bw = null; }
                if ( fs != null ) {
                    fs.Close();
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Starts a write batch and requires the write lock. It copies the live header into the
        /// working header and creates the journal, failing if one already exists. It then writes a
        /// placeholder length of 0, a command count of 0 and the working header; commands follow
        /// from there. The file is pre-sized to 1,000,000 bytes and trimmed in CloseJournal.
        /// </summary>
        public void CreateJournal() {
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( !_lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Write lock required." ); }

            // Reset
            _journalCommandsCount = 0;
            _journalTempHeader = new ObjectbaseHeader( _header );

            // Open journal file & write header
            _fsJournal = new FileStream( _filenameJournal, FileMode.CreateNew, FileAccess.Write, FileShare.None );
            _fsJournal.SetLength( 1000000 );
            _journalWriter = new BinaryWriter( _fsJournal );
            _journalWriter.Write( (UInt32)0 );   // File length
            _journalWriter.Write( _journalCommandsCount );  // Commands count

            // Write temp header
            _journalTempHeader.Serialize( _journalWriter );

            // Init new index entry collection
            _journalEntries = new ObjectbaseIndexEntryCollection( this );
        }

        /// <summary>
        /// Removes the data, index and journal files. File.Delete does not throw for a file that is
        /// missing, so any of them may be absent. Returns true or throws.
        /// </summary>
        public static Boolean Delete( String filename ) {
            Boolean result = true;
            if ( String.IsNullOrEmpty( filename ) ) { throw new ArgumentException( "filename is null or empty." ); }
            try {
                File.Delete( filename );
                File.Delete( filename.Replace( ".9obe", ".indx" ) );
                File.Delete( filename.Replace( ".9obe", ".jrnl" ) );
            }
            catch ( Exception ex ) {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Takes the lock within the configured timeout and returns false instead of throwing.
        /// ReaderWriterLockSlim ties a held lock to the thread that took it, so every Is...Held
        /// check in this class refers to the calling thread.
        /// </summary>
        public Boolean EnterReadLock() {
            if ( _lockManager.TryEnterReadLock( _readTimeout ) ) { return true; }
            return false;
        }

        /// <summary>
        /// Only the write lock sets _isWriting, which Close waits on.
        /// </summary>
        public Boolean EnterWriteLock() {
            if ( _lockManager.TryEnterWriteLock( _writeTimeout ) ) {
                _isWriting = true;
                return true;
            }
            return false;
        }

        public void ExitReadLock() {
            if ( !_lockManager.IsReadLockHeld ) { throw new InvalidOperationException( "Read lock required." ); }
            _lockManager.ExitReadLock();
        }

        /// <summary>
        /// Throws if the calling thread does not hold the write lock. Clears _isWriting after
        /// releasing it.
        /// </summary>
        public void ExitWriteLock() {
            if ( !_lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Write lock required." ); }
            _lockManager.ExitWriteLock();
            _isWriting = false;
        }

        /// <summary>
        /// Reads the key's fixed-size record straight from the index file and returns its active
        /// flag; pending journal entries are not consulted. Keys outside the header's
        /// lowest-to-highest range return false without opening the file.
        /// </summary>
        public Boolean Exists( UInt32 key ) {
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( !_lockManager.IsReadLockHeld && !_lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Read or write lock required." ); }
            if ( key == 0 )                                     { throw new ArgumentOutOfRangeException( "key is zero." ); }
            if ( key < _header.LowestKey || key > _header.HighestKey )              { return false; }

            FileStream fs = null;
            BinaryReader br = null;
            ObjectbaseIndexEntry entry = null;
            try {
                // Key 3, for example, lies at 2 × 17 bytes plus the pre-header and the header
                // length.
                UInt32 offset = ObjectbaseIndexEntry.CalculateEntryPosition( key, _preHeaderLength );
                fs = new FileStream( _filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read );
                if ( offset > fs.Length )                       { return false; }
                br = new BinaryReader( fs );
                br.BaseStream.Seek( offset, SeekOrigin.Begin );

                entry = new ObjectbaseIndexEntry();
                entry.Deserialize( br, key );
                return entry.IsActive;
            }
            catch ( Exception ex ) {
                throw new Exception( "Cannot read index." + ex.ToString() );
            }
            finally {
                if ( entry != null )    { entry = null; }
                if ( br != null )       { br = null; }
                if ( fs != null ) {
                    fs.Close(); 
                    fs.Dispose(); 
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Scans index records forward from the key after the given one, or from LowestKey if the
        /// given key is below it. Returns the first active key, or 0 if there is none up to
        /// CurrentKey.
        /// </summary>
        public UInt32 FindNextKey( UInt32 key ) {
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( !_lockManager.IsReadLockHeld && !_lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Read or write lock required." ); }
            // key + 1 > CurrentKey means nothing lies beyond it: key 10 with CurrentKey 10 returns
            // 0 at once.
            if ( key > _header.HighestKey || key + 1 > _header.CurrentKey || _header.ActiveCount == 0 ) { return 0; }
            if ( key < _header.LowestKey ) { key = _header.LowestKey; } else { key++; }

            FileStream fs = null;
            BinaryReader br = null;
            UInt32 result = 0;
            try {
                UInt32 offset = ObjectbaseIndexEntry.CalculateEntryPosition( key, _preHeaderLength );
                fs = new FileStream( _filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read );
                if ( offset > fs.Length ) { return 0; }
                br = new BinaryReader( fs );
                br.BaseStream.Seek( offset, SeekOrigin.Begin );

                ObjectbaseIndexEntry entry = new ObjectbaseIndexEntry();
                // Records are contiguous, so each Deserialize moves the reader on to the next
                // key's record without a seek.
                for ( UInt32 i = key; i <= _header.CurrentKey; i++ ) {
                    entry.Deserialize( br, key );
                    if ( entry.IsActive ) {
                        result = i;
                        break;
                    }
                }
                entry = null;

                return result;
            }
            catch ( Exception ex ) {
                throw new Exception( "Cannot read index." + ex.ToString() );
            }
            finally {
                if ( br != null )       { br = null; }
                if ( fs != null ) {
                    fs.Close(); 
                    fs.Dispose(); 
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Same scan as FindNextKey, but collects up to count active keys in ascending order. An
        /// empty list means none were found.
        /// </summary>
        public List<UInt32> FindNextKeys( UInt32 key, UInt32 count ){
            if ( !_isOpened ) { throw new InvalidOperationException( "Objectbase is not open." ); }
            if ( !_lockManager.IsReadLockHeld && !_lockManager.IsWriteLockHeld ) { throw new InvalidOperationException( "Read or write lock required." ); }
            if ( count == 0 ) { throw new ArgumentOutOfRangeException( "count is zero." ); }
            if ( key > _header.HighestKey || key + 1 > _header.CurrentKey || _header.ActiveCount == 0 ) { return new List<UInt32>(); }
            if ( key < _header.LowestKey ) { key = _header.LowestKey; } else { key++; }

            FileStream fs = null;
            BinaryReader br = null;
            List<UInt32> result = new List<UInt32>( );
            try {
                UInt32 offset = ObjectbaseIndexEntry.CalculateEntryPosition( key, _preHeaderLength );
                fs = new FileStream( _filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read );
                if ( offset > fs.Length ) { return result; }
                br = new BinaryReader( fs );
                br.BaseStream.Seek( offset, SeekOrigin.Begin );

                ObjectbaseIndexEntry entry = new ObjectbaseIndexEntry();
                for ( UInt32 i = key; i <= _header.CurrentKey; i++ ) {
                    // Each pass reads one record, so a scan ends after count matches or at
                    // CurrentKey.
                    entry.Deserialize( br, i );
                    if ( entry.IsActive ) {
                        result.Add( i );
                    }
                    if ( result.Count == count ) { break; }
                }
                entry = null;

                return result;
            }
            catch ( Exception ex ) {
                throw new Exception( "Cannot read index." + ex.ToString() );
            }
            finally {
                if ( br != null )       { br = null; }
                if ( fs != null ) {
                    fs.Close(); 
                    fs.Dispose(); 
                    fs = null;
                }
            }
        }
        #endregion

        #region private member
        // File Format Signature
        private const UInt32 _formatSignature = 188876801;

        // Filenames
        private String _filenamePrimaryIndex = String.Empty;
        private String _filenameJournal = String.Empty;
        private String _filenameObjectbase = String.Empty;

        // Storage indicators
        private UInt32 _filesizeIndex = 0;
        private UInt32 _filesizeObjectbase = 0;
        private Security.FSCID _FSCID = new Security.FSCID();
        private ObjectbaseHeader _header = new ObjectbaseHeader();
        /// <summary>
        /// The length of the index's leading block before the header; CalculateEntryPosition adds
        /// it to every record offset.
        /// </summary>
        private UInt32 _preHeaderLength = 28;

        // Journal indicators
        private FileStream _fsJournal = null;
        /// <summary>
        /// Set from ReadIndexHeader in the constructor and cleared by Close; the object operations
        /// check it first.
        /// </summary>
        private Boolean _isOpened = false;
        /// <summary>
        /// This member is being used inside class to allow read even if state is changed to writing.
        /// When lock manager is put to write lock state, all attempts to queue for read lock are blocked.
        /// This member is put to true to allow read during writing and false to block read.
        /// </summary>
        internal Boolean _isWriting = false;
        /// <summary>
        /// Commands written to the current journal, stored as the journal's second header field.
        /// </summary>
        private UInt32 _journalCommandsCount = 0;
        private ObjectbaseIndexEntryCollection _journalEntries = null;
        /// <summary>
        /// Working copy of the header for the open journal. AddObject and compaction change only
        /// this copy, and CloseJournal writes it into the journal.
        /// </summary>
        private ObjectbaseHeader _journalTempHeader = new ObjectbaseHeader();
        private BinaryWriter _journalWriter = null;
        private UInt32 _linkedKeyEnd = 0;
        private UInt32 _linkedKeyStart = 0;

        // Locking
        private ReaderWriterLockSlim _lockManager = new ReaderWriterLockSlim();
        /// <summary>
        /// Timeouts in milliseconds for TryEnterReadLock and TryEnterWriteLock, replaced by the
        /// constructor's arguments.
        /// </summary>
        private Int32 _readTimeout = 10000;
        private Int32 _writeTimeout = 10000;
        #endregion private member
   }
} } } }
