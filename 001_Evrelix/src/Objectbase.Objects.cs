/*
 * Reads objects from a store made of a primary index file of fixed-size slots and a separate data
 * file, stages removals and updates for a journal, and replays a journal file into both files.
 * Key-based readers check that the store is open and a lock is held. They compute a key's slot
 * with CalculateEntryPosition and deserialize one ObjectbaseIndexEntry, then follow its Position
 * and Length into the data file. RemoveObject and UpdateObject change only _journalEntries and
 * _journalTempHeader, and UpdateObject appends a WriteObject record to _journalWriter.
 * ProcessJournal installs a journaled header into the index and copies each journal record's
 * payload into the files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Web.Security;

namespace Evrelix {
  public partial class IO {
    public partial class Storage {
      // this class isn't thread safe!

      // Nanobe extreme lightweight database
      // max indexed items 1 to 4,294,967,295
      // all key lookups are ultra fast but all key ranges are slow



      public partial class Nanobe {
        public partial class Objectbase {
          static UInt32 _length = 56;



          /// <summary>
          /// Returns the bytes of the object whose key FindNextKey yields; a yielded key of 0 means
          /// there is none and produces an empty array, so callers should test Length rather than
          /// null.
          /// </summary>
          public Byte[] FindNextObject(UInt32 key) {
            UInt32 newKey = this.FindNextKey(key);

            if (newKey == 0)
              return new Byte[0];

            return this.GetObject(newKey);
          }



          /// <summary>
          /// Walks index slots downward from just below key to LowestKey and returns the first
          /// active key, or 0 when there is none. Slots are fixed size, so each candidate is
          /// reached by seeking to its own CalculateEntryPosition rather than by reading backwards.
          /// </summary>
          public UInt32 FindPreviousKey(UInt32 key) {
            if (!_isOpened) {
              throw new InvalidOperationException("Objectbase is not open.");
            }

            if (!_lockManager.IsReadLockHeld && !_lockManager.IsWriteLockHeld) {
              throw new InvalidOperationException("Read or write lock required.");
            }

            if (key == 0) {
              throw new ArgumentOutOfRangeException("key is zero.");
            }

            // Nothing can precede the lowest active key: with LowestKey 3, key 3 gives 2 < 3 and
            // returns 0 at once, as does a store with no active objects.
            if ((key - 1) < _header.LowestKey || _header.ActiveCount == 0) {
              return 0;
            }

            // A key past the highest active key is clamped so the scan starts on a live slot: with
            // HighestKey 20, key 25 starts at 20, while key 10 starts at 9.
            if (key > _header.HighestKey) {
              key = _header.HighestKey;
            }
            else {
              key--;
            }

            FileStream fsIndex = null;
            BinaryReader readerIndex = null;
            UInt32 result = 0;

            try {
              UInt32 position = ObjectbaseIndexEntry.CalculateEntryPosition(key, _preHeaderLength);
              fsIndex = new FileStream(_filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read);

              // A slot beyond the end of the index file was never written, so the key is treated
              // as absent.
              if (position > fsIndex.Length) {
                return 0;
              }

              readerIndex = new BinaryReader(fsIndex);
              readerIndex.BaseStream.Seek(position, SeekOrigin.Begin);

              ObjectbaseIndexEntry entry = new ObjectbaseIndexEntry();

              for (UInt32 i = key; i >= _header.LowestKey; i--) {
                readerIndex.BaseStream.Seek(ObjectbaseIndexEntry.CalculateEntryPosition(i, _preHeaderLength), SeekOrigin.Begin);
                entry.Deserialize(readerIndex, key);

                if (entry.IsActive) {
                  result = i;
                  break;
                }
              }

              entry = null;

              return result;
            }
            catch (Exception ex) {
              // Any failure, including a short read, is rethrown as a plain Exception whose
              // message carries the inner exception text, so callers cannot catch the original
              // exception type.
              throw new Exception("Cannot read index." + ex.ToString());
            }
            finally {
              readerIndex = null;

              // The index stream is closed on every path, including the early return inside the
              // try block.
              if (fsIndex != null) {
                fsIndex.Close();
                fsIndex.Dispose();
                fsIndex = null;
              }
            }
          }



          /// <summary>
          /// Mirror of FindNextObject built on FindPreviousKey, so a key of 0 throws there instead
          /// of returning an empty array.
          /// </summary>
          public Byte[] FindPreviousObject(UInt32 key) {
            UInt32 newKey = this.FindPreviousKey(key);

            if (newKey == 0)
              return new Byte[0];

            return this.GetObject(newKey);
          }



          /// <summary>
          /// RemoveObject sets LowestKey to 0 when the last active object goes; that case returns
          /// an empty array before GetObject's open and lock checks run.
          /// </summary>
          public Byte[] GetFirstObject() {
            if (_header.LowestKey == 0)
              return new Byte[0];

            return this.GetObject(_header.LowestKey);
          }



          /// <summary>
          /// Returns one page of active keys in ascending key order, counting only active slots.
          /// Pages start at 1, so pageNumber 3 with itemsPerPage 10 returns the keys of the 21st
          /// through 30th active entries. Every slot from LowestKey onward is read up to the page,
          /// so later pages cost more.
          /// </summary>
          public List<UInt32> GetKeys(UInt32 pageNumber, UInt32 itemsPerPage) {
            if (!_isOpened) {
              throw new InvalidOperationException("Objectbase is not open.");
            }

            if (!_lockManager.IsReadLockHeld && !_lockManager.IsWriteLockHeld) {
              throw new InvalidOperationException("Read or write lock required.");
            }

            if (pageNumber == 0) {
              throw new ArgumentOutOfRangeException("pageNumber is zero.");
            }

            if (itemsPerPage == 0) {
              throw new ArgumentOutOfRangeException("itemsPerPage is zero.");
            }

            FileStream fsIndex = null;
            BinaryReader readerIndex = null;
            List<UInt32> result = new List<UInt32>();
            UInt32 i = 0;
            UInt32 startOfRange = (pageNumber - 1) * itemsPerPage + 1;
            UInt32 endOfRange = pageNumber * itemsPerPage;

            // A page starting past the active count is empty without opening the file, e.g. page 4
            // of 10 items with 25 active objects starts at 31.
            if (startOfRange > _header.ActiveCount) {
              return result;
            }

            try {
              UInt32 position = ObjectbaseIndexEntry.CalculateEntryPosition(_header.LowestKey, _preHeaderLength);
              fsIndex = new FileStream(_filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read);

              if (position > fsIndex.Length) {
                return result;
              }

              readerIndex = new BinaryReader(fsIndex);
              // The loop below never seeks again, relying on slots lying contiguously in key order
              // after this one seek.
              readerIndex.BaseStream.Seek(position, SeekOrigin.Begin);

              ObjectbaseIndexEntry entry = new ObjectbaseIndexEntry();

              // CurrentKey rather than HighestKey bounds the walk, and the loop stops as soon as
              // the page holds itemsPerPage keys.
              for (UInt32 j = _header.LowestKey; j <= _header.CurrentKey; j++) {
                entry.Deserialize(readerIndex, j);

                if (entry.IsActive) {
                  i++;

                  if (i >= startOfRange && i <= endOfRange) {
                    result.Add(j);
                  }
                }

                if (result.Count == itemsPerPage)
                  break;
              }

              entry = null;

              return result;
            }
            catch (Exception ex) {
              throw new Exception("Cannot read index." + ex.ToString());
            }
            finally {
              readerIndex = null;

              if (fsIndex != null) {
                fsIndex.Close();
                fsIndex.Dispose();
                fsIndex = null;
              }
            }
          }



          public Byte[] GetLastObject() {
            if (_header.HighestKey == 0)
              return new Byte[0];

            return this.GetObject(_header.HighestKey);
          }



          /// <summary>
          /// Reads the slot for key and, when it is active, returns Length bytes from the data file
          /// at the entry's Position. Keys outside LowestKey..HighestKey, an empty store, inactive
          /// slots and slots past the index end all yield an empty array.
          /// </summary>
          public Byte[] GetObject(UInt32 key) {
            if (!_isOpened) {
              throw new InvalidOperationException("Objectbase is not open.");
            }

            if (!_lockManager.IsReadLockHeld && !_lockManager.IsWriteLockHeld) {
              throw new InvalidOperationException("Read or write lock required.");
            }

            if (key == 0) {
              throw new ArgumentOutOfRangeException("key is zero.");
            }

            Byte[] result = new Byte[] {};

            if (key < _header.LowestKey || key > _header.HighestKey || _header.ActiveCount == 0) {
              return result;
            }

            FileStream fsIndex = null;
            BinaryReader readerIndex = null;

            try {
              UInt32 position = ObjectbaseIndexEntry.CalculateEntryPosition(key, _preHeaderLength);
              fsIndex = new FileStream(_filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read);

              if (position > fsIndex.Length) {
                return result;
              }

              readerIndex = new BinaryReader(fsIndex);
              readerIndex.BaseStream.Seek(position, SeekOrigin.Begin);

              ObjectbaseIndexEntry entry = new ObjectbaseIndexEntry();

              entry.Deserialize(readerIndex, key);

              // A removed object keeps its slot with IsActive false, so a key inside the range
              // does not by itself mean the object exists.
              if (!entry.IsActive) {
                return result;
              }

              // The index stream is closed before the same variable is reused for the data file,
              // so the finally block closes whichever stream was opened last.
              readerIndex = null;
              fsIndex.Close();
              fsIndex.Dispose();
              // The buffer is sized to the slot Length, which UpdateObject may have padded with
              // zeros, so the array can be longer than the bytes last passed to UpdateObject.
              result = new Byte[entry.Length];
              fsIndex = new FileStream(_filenameObjectbase, FileMode.Open, FileAccess.Read, FileShare.Read);

              fsIndex.Seek(entry.Position, SeekOrigin.Begin);
              fsIndex.Read(result, 0, (Int32)entry.Length);

              entry = null;

              return result;
            }
            catch (Exception ex) {
              throw new Exception("Cannot read index." + ex.ToString());
            }
            finally {
              readerIndex = null;

              if (fsIndex != null) {
                fsIndex.Close();
                fsIndex.Dispose();
                fsIndex = null;
              }
            }
          }



          /// <summary>
          /// Returns the raw index entry whether active or not, or null when key lies outside
          /// LowestKey..CurrentKey or its slot lies past the index end. Using CurrentKey keeps
          /// inactive slots above HighestKey reachable.
          /// </summary>
          internal ObjectbaseIndexEntry GetObjectInfo(UInt32 key) {
            if (!_isOpened) {
              throw new InvalidOperationException("Objectbase is not open.");
            }

            if (!_lockManager.IsReadLockHeld && !_lockManager.IsWriteLockHeld) {
              throw new InvalidOperationException("Read or write lock required.");
            }

            if (key == 0) {
              throw new ArgumentOutOfRangeException("key is zero.");
            }

            if (key < _header.LowestKey || key > _header.CurrentKey) {
              return null;
            }

            FileStream fsIndex = null;
            BinaryReader readerIndex = null;

            try {
              UInt32 position = ObjectbaseIndexEntry.CalculateEntryPosition(key, _preHeaderLength);
              fsIndex = new FileStream(_filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read);

              if (position > fsIndex.Length) {
                return null;
              }

              readerIndex = new BinaryReader(fsIndex);
              readerIndex.BaseStream.Seek(position, SeekOrigin.Begin);

              ObjectbaseIndexEntry entry = new ObjectbaseIndexEntry();

              entry.Deserialize(readerIndex, key);

              return entry;
            }
            catch (Exception ex) {
              throw new Exception("Cannot read index." + ex.ToString());
            }
            finally {
              if (readerIndex != null) {
                readerIndex = null;
              }

              if (fsIndex != null) {
                fsIndex.Close();
                fsIndex.Dispose();
                fsIndex = null;
              }
            }
          }



          /// <summary>
          /// Same slot read as the internal overload, reduced to length and active flag; true means
          /// the slot was read, not that the object is active. Unlike the other readers it checks
          /// only IsReadLockHeld, so a caller holding just the write lock is refused.
          /// </summary>
          public Boolean GetObjectInfo(UInt32 key, out UInt32 length, out Boolean isActive) {
            if (!_isOpened) {
              throw new InvalidOperationException("Objectbase is not open.");
            }

            if (!_lockManager.IsReadLockHeld) {
              throw new InvalidOperationException("Read lock required.");
            }

            if (key == 0) {
              throw new ArgumentOutOfRangeException("key is zero.");
            }

            // The out values are set before any early return, so a false result always comes with
            // length 0 and isActive false.
            length = 0;
            isActive = false;

            if (key < _header.LowestKey || key > _header.CurrentKey) {
              return false;
            }

            FileStream fsIndex = null;
            BinaryReader readerIndex = null;

            try {
              UInt32 position = ObjectbaseIndexEntry.CalculateEntryPosition(key, _preHeaderLength);
              fsIndex = new FileStream(_filenamePrimaryIndex, FileMode.Open, FileAccess.Read, FileShare.Read);

              if (position > fsIndex.Length) {
                return false;
              }

              readerIndex = new BinaryReader(fsIndex);
              readerIndex.BaseStream.Seek(position, SeekOrigin.Begin);

              ObjectbaseIndexEntry entry = new ObjectbaseIndexEntry();

              entry.Deserialize(readerIndex, key);

              length = entry.Length;
              isActive = entry.IsActive;

              return true;
            }
            catch (Exception ex) {
              throw new Exception("Cannot read index." + ex.ToString());
            }
            finally {
              readerIndex = null;

              if (fsIndex != null) {
                fsIndex.Close();
                fsIndex.Dispose();
                fsIndex = null;
              }
            }
          }



          /// <summary>
          /// Replays a complete journal into the index and data files, then deletes the journal in
          /// the finally block, also when replay returns early. A replay that fails keeps the
          /// journal, so that the next open replays it again.
          /// </summary>
          private Boolean ProcessJournal() {
            if (!File.Exists(_filenameJournal)) {
              return false;
            }

            FileStream fsIndex = null;
            FileStream fsObjectbase = null;
            BinaryWriter writerIndex = null;
            BinaryReader readerJournal = null;
            Int64 journalLength = 0;
            Boolean failed = false;

            try {
              _fsJournal = new FileStream(_filenameJournal, FileMode.Open, FileAccess.Read, FileShare.None);
              readerJournal = new BinaryReader(_fsJournal);
              journalLength = _fsJournal.Length;

              if (_fsJournal.Length == 0) {
                return false;
              }

              // The journal begins with its own total length; a mismatch marks an incompletely
              // written journal, which is not applied.
              if (readerJournal.ReadUInt32() != readerJournal.BaseStream.Length) {
                return false;
              }

              // After the length come the command count and the header to install, then per
              // command a type byte, a UInt32 position, a UInt32 length and, for write commands,
              // length payload bytes.
              _journalCommandsCount = readerJournal.ReadUInt32();
              _header.Deserialize(readerJournal);

              fsIndex = new FileStream(_filenamePrimaryIndex, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
              writerIndex = new BinaryWriter(fsIndex);

              // The journaled header overwrites the index header right after the pre-header,
              // before any command is replayed, so an empty command list still updates the header.
              writerIndex.BaseStream.Seek(_preHeaderLength, SeekOrigin.Begin);
              _header.Serialize(writerIndex);

              if (_journalCommandsCount == 0) {
                return true;
              }

              fsObjectbase = new FileStream(_filenameObjectbase, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
              JournalCommand cmd = JournalCommand.NoOp;
              UInt32 pos;
              UInt32 length;

              for (Int32 i = 1; i <= _journalCommandsCount; i++) {
                cmd = (JournalCommand)readerJournal.ReadByte();
                pos = readerJournal.ReadUInt32();
                length = readerJournal.ReadUInt32();

                // ShrinkObjectbase carries no payload: its length field is the new data file size
                // and its position is unused.
                if ((JournalCommand)cmd == JournalCommand.ShrinkObjectbase) {
                  fsObjectbase.SetLength(length);
                }

                if ((JournalCommand)cmd == JournalCommand.WriteIndexEntry) {
                  if (pos > fsIndex.Length) {
                    if ((fsIndex.Length + pos + length) < 1024) {
                      fsIndex.SetLength(pos + length);
                    }
                  }

                  writerIndex.BaseStream.Seek(pos, SeekOrigin.Begin);
                  IO.CopyBytes(_fsJournal, journalLength, fsIndex, (Int32)length);
                }

                // A target past the end of the data file extends the file first, e.g. pos 5000
                // with length 300 on a 4000-byte file gives 5300 bytes.
                if ((JournalCommand)cmd == JournalCommand.WriteObject) {
                  if (pos > fsObjectbase.Length) {
                    fsObjectbase.SetLength(pos + length);
                  }

                  fsObjectbase.Seek(pos, SeekOrigin.Begin);
                  IO.CopyBytes(_fsJournal, journalLength, fsObjectbase, (Int32)length);
                }

                // Any other command value, such as NoOp or WriteKeyEntry, is skipped by seeking
                // over length payload bytes so the next record starts in place.
                if ((JournalCommand)cmd != JournalCommand.ShrinkObjectbase && (JournalCommand)cmd != JournalCommand.WriteIndexEntry && (JournalCommand)cmd != JournalCommand.WriteObject) {
                  if (length > 0) {
                    readerJournal.BaseStream.Seek(length, SeekOrigin.Current);
                  }
                }
              }

              // The cached file sizes are refreshed from the replayed files; UpdateObject relies
              // on _filesizeObjectbase for its size limit.
              _filesizeIndex = (UInt32)fsIndex.Length;
              _filesizeObjectbase = (UInt32)fsObjectbase.Length;
            }
            catch (Exception ex) {
              failed = true;
              throw ex;
            }
            finally {
              readerJournal = null;

              if (writerIndex != null) {
                // writerIndex wraps fsIndex, so it is flushed before fsIndex is flushed and closed
                // below.
                writerIndex.Flush();
                writerIndex = null;
              }

              if (_fsJournal != null) {
                _fsJournal.Close();
                _fsJournal.Dispose();
                _fsJournal = null;
              }

              if (fsObjectbase != null) {
                fsObjectbase.Flush();
                fsObjectbase.Close();
                fsObjectbase.Dispose();
                fsObjectbase = null;
              }

              if (fsIndex != null) {
                fsIndex.Flush();
                fsIndex.Close();
                fsIndex.Dispose();
                fsIndex = null;
              }

              _journalCommandsCount = 0;

              if (!failed) {
                File.Delete(_filenameJournal);
              }
            }

            return true;
          }



          /// <summary>
          /// Reads the layout WriteIndexHeader writes: a UInt32 format signature at offset 0,
          /// Security.FSCID.Length bytes into _FSCID, then the header. A wrong signature throws
          /// FileLoadException showing the expected and the found value in hex.
          /// </summary>
          private Boolean ReadIndexHeader(BinaryReader reader) {
            if (reader == null) {
              throw new ArgumentNullException("reader");
            }

            Boolean result;
            UInt32 formatSignature;

            try {
              reader.BaseStream.Seek(0, SeekOrigin.Begin);
              formatSignature = reader.ReadUInt32();

              if (formatSignature != _formatSignature) {
                throw new FileLoadException("Wrong format signature.\r" + _formatSignature.ToString("x2") + "\r" + formatSignature.ToString("x2"));
              }

              _FSCID = new Security.FSCID(reader.ReadBytes(Security.FSCID.Length));
              _header.Deserialize(reader);

              result = true;
            }
            catch (Exception ex) {
              throw ex;
            }

            return result;
          }



          /// <summary>
          /// Marks key removed in the journal working set only: _journalEntries and
          /// _journalTempHeader change, and nothing is written to _journalWriter or the files here.
          /// Keys outside LowestKey..CurrentKey return false, while an already inactive key returns
          /// true, so removing twice is harmless.
          /// </summary>
          public Boolean RemoveObject(UInt32 key) {
            if (!_isOpened) {
              throw new InvalidOperationException("Objectbase is not open.");
            }

            if (!_lockManager.IsWriteLockHeld) {
              throw new InvalidOperationException("Write lock required.");
            }

            if (_journalWriter == null) {
              throw new InvalidOperationException("Journal writer is null.");
            }

            if (key == 0) {
              throw new ArgumentOutOfRangeException("key is zero.");
            }

            if (key < _journalTempHeader.LowestKey || key > _journalTempHeader.CurrentKey) {
              return false;
            }

            ObjectbaseIndexEntry previousEntry = null;
            ObjectbaseIndexEntry currentEntry = null;
            ObjectbaseIndexEntry nextEntry = null;

            try {
              currentEntry = _journalEntries[key];

              if (!currentEntry.IsActive) {
                return true;
              }

              currentEntry.IsActive = false;
              _journalEntries[currentEntry.Key] = currentEntry;

              // The object's length moves from the active totals to the deleted totals; its bytes
              // stay in the data file.
              _journalTempHeader.ActiveCount--;
              _journalTempHeader.ActiveSize -= currentEntry.Length;
              _journalTempHeader.DeletedCount++;
              _journalTempHeader.DeletedSize += currentEntry.Length;

              // LowestKey and HighestKey follow the active keys in key order. When the last active
              // entry goes, every bound is reset to 0.
              if (key == _journalTempHeader.LowestKey && _journalTempHeader.ActiveCount > 0) {
                // With active keys 3, 5 and 8, removing 3 steps LowestKey through 4, which is
                // missing or inactive, and stops at 5. ActiveCount > 0 after the decrement means
                // another active key exists to stop on.
                do {
                  _journalTempHeader.LowestKey++;
                  nextEntry = _journalEntries[_journalTempHeader.LowestKey];
                } while (nextEntry == null || !nextEntry.IsActive);
              }

              if (key == _journalTempHeader.HighestKey && _journalTempHeader.ActiveCount > 0) {
                do {
                  _journalTempHeader.HighestKey--;
                  previousEntry = _journalEntries[_journalTempHeader.HighestKey];
                } while (previousEntry == null || !previousEntry.IsActive);
              }

              if (_journalTempHeader.ActiveCount == 0) {
                _journalTempHeader.LinkedKeyStart = 0;
                _journalTempHeader.LinkedKeyEnd = 0;
                _journalTempHeader.LowestKey = 0;
                _journalTempHeader.HighestKey = 0;
              }

              // A resumed compaction must start from an object that still stands compacted, so
              // removing the last compacted object, or one before it, steps back past it.
              if (_journalTempHeader.LastCompactedKey > 0 && currentEntry.Position <= _journalEntries[_journalTempHeader.LastCompactedKey].Position) {
                _journalTempHeader.LastCompactedKey = currentEntry.PreviousKey;
              }

              // PreviousKey and NextKey chain the entries from LinkedKeyStart to LinkedKeyEnd, and
              // UpdateObject places each re-appended entry at the data file end after
              // LinkedKeyEnd. The removed entry is spliced out by linking its neighbours, or by
              // moving a chain end when it was first or last.
              if (currentEntry.PreviousKey > 0) {
                previousEntry = _journalEntries[currentEntry.PreviousKey];
                previousEntry.NextKey = currentEntry.NextKey;
                _journalEntries[previousEntry.Key] = previousEntry;
              }
              else {
                _journalTempHeader.LinkedKeyStart = currentEntry.NextKey;

                if (currentEntry.Key == _journalTempHeader.LowestKey) {
                  _journalTempHeader.LowestKey = _journalEntries.GetNextKey(_journalTempHeader.LowestKey);
                }
              }

              if (currentEntry.NextKey > 0) {
                nextEntry = _journalEntries[currentEntry.NextKey];
                nextEntry.PreviousKey = currentEntry.PreviousKey;
                _journalEntries[nextEntry.Key] = nextEntry;
              }
              else {
                _journalTempHeader.LinkedKeyEnd = currentEntry.PreviousKey;

                if (currentEntry.Key == _journalTempHeader.HighestKey) {
                  _journalTempHeader.HighestKey = _journalEntries.GetPreviousKey(_journalTempHeader.HighestKey);
                }
              }

              // Clearing the links keeps the removed entry from pointing back into the chain.
              currentEntry.IsActive = false;
              currentEntry.PreviousKey = 0;
              currentEntry.NextKey = 0;
              _journalEntries[currentEntry.Key] = currentEntry;

              return true;
            }
            catch (Exception ex) {
              throw new Exception("Cannot read index." + ex.ToString());
            }
            finally {
              currentEntry = null;
            }
          }



          /// <summary>
          /// Stages a rewrite of an active object. Bytes that fit stay in the existing slot; a
          /// larger object grows in place when its entry ends the chain, otherwise it moves to the
          /// end of the data file. Returns false for a missing or inactive key or when growth would
          /// pass the UInt32 file size; the data goes to the journal as one WriteObject record.
          /// </summary>
          public Boolean UpdateObject(UInt32 key, Byte[] bytes) {
            if (!_isOpened) {
              throw new InvalidOperationException("Objectbase is not open.");
            }

            if (!_lockManager.IsWriteLockHeld) {
              throw new InvalidOperationException("Write lock required.");
            }

            if (_journalWriter == null) {
              throw new InvalidOperationException("Journal writer is null.");
            }

            if (bytes == null) {
              throw new ArgumentNullException("bytes");
            }

            if (key == 0) {
              throw new ArgumentOutOfRangeException("key is zero.");
            }

            Boolean result = false;
            UInt32 length = 0;
            ObjectbaseIndexEntry entry = null;

            try {
              entry = _journalEntries[key];

              if (entry == null || !entry.IsActive) {
                return result;
              }

              length = entry.Length;

              // oversize or relocate
              if (bytes.Length > entry.Length) {
                // Growth leaves headroom of 10% or 100 bytes, whichever is larger: 200 bytes gets
                // max(220, 300) = 300, and 2000 bytes gets max(2200, 2100) = 2200.
                length = Convert.ToUInt32(Math.Max(bytes.Length * 1.1, bytes.Length + 100));

                // Positions and lengths are UInt32, so the sum is taken in UInt64 to test whether
                // the grown object still fits below UInt32.MaxValue.
                if ((UInt64)_filesizeObjectbase + length > UInt32.MaxValue) {
                  return result;
                }

                _journalTempHeader.ActiveSize = _journalTempHeader.ActiveSize - entry.Length + length;

                // The entry that ends the chain can grow at its own position; any other entry is
                // unlinked and re-appended after LinkedKeyEnd.
                if (_journalTempHeader.LinkedKeyEnd != entry.Key) {
                  ObjectbaseIndexEntry previousEntry;
                  ObjectbaseIndexEntry nextEntry;

                  if (entry.PreviousKey > 0) {
                    previousEntry = _journalEntries[entry.PreviousKey];
                    previousEntry.NextKey = entry.NextKey;
                    _journalEntries[previousEntry.Key] = previousEntry;
                  }
                  else {
                    _journalTempHeader.LinkedKeyStart = entry.NextKey;
                  }

                  if (entry.NextKey > 0) {
                    nextEntry = _journalEntries[entry.NextKey];
                    nextEntry.PreviousKey = entry.PreviousKey;
                    _journalEntries[nextEntry.Key] = nextEntry;
                  }

                  ObjectbaseIndexEntry lastEntry = _journalEntries[_journalTempHeader.LinkedKeyEnd];
                  lastEntry.NextKey = entry.Key;
                  _journalEntries[lastEntry.Key] = lastEntry;
                  _journalTempHeader.LinkedKeyEnd = entry.Key;
                  // A resumed compaction must start from an object that still stands compacted, so
                  // moving the last compacted object, or one before it, steps back past it.
                  if (_journalTempHeader.LastCompactedKey > 0 && entry.Position <= _journalEntries[_journalTempHeader.LastCompactedKey].Position) {
                    _journalTempHeader.LastCompactedKey = entry.PreviousKey;
                  }
                  // The old slot is left behind for compaction to reclaim.
                  _journalTempHeader.DeletedCount++;
                  _journalTempHeader.DeletedSize += entry.Length;
                  // checked throws OverflowException instead of wrapping if the new position would
                  // pass UInt32.MaxValue.
                  entry.Position = checked(lastEntry.Position + lastEntry.Length);
                  entry.PreviousKey = lastEntry.Key;
                }

                entry.Length = length;
                entry.NextKey = 0;
                _journalEntries[entry.Key] = entry;
              }

              // The record layout matches what ProcessJournal reads: command byte, position,
              // length, then exactly length payload bytes.
              _journalCommandsCount++;
              _journalWriter.Write((Byte)JournalCommand.WriteObject);
              _journalWriter.Write(entry.Position);
              _journalWriter.Write(entry.Length);
              _journalWriter.Write(bytes);

              // The payload is padded with zeros up to the slot length, e.g. 150 bytes into a
              // 300-byte slot adds 150 zeros, so replay copies a fixed length and no old bytes
              // remain in the slot. The subtraction mixes UInt32 and Int32 and is evaluated as
              // Int64, so it cannot wrap below zero.
              if ((length - bytes.Length) > 0) {
                for (Int32 i = 1; i <= (length - bytes.Length); i++) {
                  _journalWriter.BaseStream.WriteByte(0);
                }
              }

              result = true;
            }
            catch (Exception ex) {
              throw ex;
            }
            finally {
              entry = null;
            }

            return result;
          }



          /// <summary>
          /// Writes the index file header at offset 0 in the layout ReadIndexHeader expects:
          /// signature, an FSCID block, then the header.
          /// </summary>
          private Boolean WriteIndexHeader(BinaryWriter writer) {
            if (writer == null) {
              throw new ArgumentNullException("writer");
            }

            try {
              writer.BaseStream.Seek(0, SeekOrigin.Begin);
              writer.Write(_formatSignature);

              Security.FSCID fscid = new Security.FSCID();
              writer.Write(fscid.ToByteArray());

              _header.Serialize(writer);

              return true;
            }
            catch (Exception ex) {
              throw ex;
            }
          }
        }

        /// <summary>
        /// Stored as one byte per journal record; ProcessJournal applies WriteObject,
        /// WriteIndexEntry and ShrinkObjectbase and skips the payload of any other value.
        /// </summary>
        private enum JournalCommand : byte {
          NoOp = 0,
          WriteObject = 1,
          WriteIndexEntry = 2,
          WriteKeyEntry = 3,
          ShrinkObjectbase = 100,
        }
      }
    }
  }
}
