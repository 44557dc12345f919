/*
 * Holds the index entries changed during one journal, sorted by key, and lets journal code read an
 * entry whether it is pending or still on disk. Lookups check the pending set first and fall back
 * to the parent store. Serialize turns each pending entry into a WriteIndexEntry command for
 * CloseJournal.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Evrelix { public partial class IO { public partial class Storage { public partial class Nanobe {
    private class ObjectbaseIndexEntryCollection {
        #region constructors/destructors
        public ObjectbaseIndexEntryCollection( Objectbase parent ) {
            if ( parent == null ) { throw new ArgumentNullException( "objectbase" ); }
            _list = new SortedDictionary<uint, ObjectbaseIndexEntry>();
            _parent = parent;
        }

        ~ObjectbaseIndexEntryCollection() {
            _list.Clear();
            _list = null;
            _parent = null;
        }
        #endregion constructors/destructors
        #region public members
        public ObjectbaseIndexEntry this[UInt32 key] {
            // Returns a copy of a pending entry, so the caller's changes reach the pending set
            // only when stored back. Keys not pending come from the parent, and key 0 yields null.
            get {
                ObjectbaseIndexEntry entry = null;
                if ( key == 0 ) { return entry; }
                if ( _list.ContainsKey( key ) ) {
                    entry = new ObjectbaseIndexEntry();
                    entry.Copy( _list[key] );
                }
                if ( entry == null ) {
                    entry = _parent.GetObjectInfo( key );
                }
                return entry;
            }
            set {
                if ( value == null ) { throw new ArgumentNullException( "value" ); }
                if ( value.Key == 0 ) { throw new ArgumentOutOfRangeException( "Key is zero." ); }
                // The last value stored for a key is kept.
                _list[key] = value;
            }
        }

        public UInt32 Count { get { return checked( (UInt32)_list.Count ); } }

        /// <summary>
        /// Entries with key 0 are skipped without error. A duplicate key throws from
        /// SortedDictionary.Add, whereas the indexer overwrites.
        /// </summary>
        public void Add( ObjectbaseIndexEntry entry ) {
            if ( entry.Key > 0 ) {
                _list.Add( entry.Key, entry );
            }
        }

        public void Clear() {
                _list.Clear();
        }

        public Boolean Contains( UInt32 key ) {
            if ( key == 0 || _list.Count == 0 ) { return false; }
            return _list.ContainsKey( key );
        }

        /// <summary>
        /// Unlike Contains, this falls back to the parent's index, so the caller must hold a lock
        /// there.
        /// </summary>
        public Boolean Exists( UInt32 key ) {
            Boolean result = false;
            if ( key == 0 ) { return result; }
            result = _list.ContainsKey( key );
            if ( !result ) { result = _parent.Exists( key ); }
            return result;
        }

        /// <summary>
        /// Asks the parent for successive candidate keys and returns the first whose pending or
        /// stored entry is active, so a key deleted in this journal is passed over. Returns 0 when
        /// none is found.
        /// </summary>
        public UInt32 GetNextKey( UInt32 key ) {
            UInt32 result = 0;
            if ( key == 0 ) { return result; }

            Boolean found = false;
            while ( !found ) {
                key = _parent.FindNextKey( key );
                if ( key == 0 ) { break; }

                ObjectbaseIndexEntry entry = this[key];
                if ( entry.IsActive ) {
                    result = key;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetNextKey, stepping backward through the parent's FindPreviousKey.
        /// </summary>
        public UInt32 GetPreviousKey( UInt32 key ) {
            UInt32 result = 0;
            if ( key == 0 ) { return result; }

            Boolean found = false;
            while ( !found ) {
                key = _parent.FindPreviousKey( key );
                if ( key == 0 ) { break; }

                ObjectbaseIndexEntry entry = this[key];
                if ( entry.IsActive ) {
                    result = key;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Sorted order writes records by ascending key, and so by ascending index offset. Each
        /// command is a command byte, the record's offset in the index, the record length, then the
        /// record itself.
        /// </summary>
        public void Serialize( BinaryWriter writer ) {
            foreach ( KeyValuePair<uint, ObjectbaseIndexEntry> entry in _list ) {
                writer.Write( (Byte)JournalCommand.WriteIndexEntry);
                writer.Write( ObjectbaseIndexEntry.CalculateEntryPosition( entry.Key, _parent.PreHeaderLength ) );
                writer.Write( ObjectbaseIndexEntry.EntryLength );
                entry.Value.Serialize( writer );
            }
        }
        #endregion public members
        #region private member
        private SortedDictionary<UInt32, ObjectbaseIndexEntry> _list;
        private Objectbase _parent;
        #endregion private member
    }
} } } }
