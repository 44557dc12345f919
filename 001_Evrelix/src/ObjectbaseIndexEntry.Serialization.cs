/*
 * A fixed-size index record for one object: an active flag, the object's length and position in
 * the data file, and the previous and next keys of the data-ordered list. The key is not stored in
 * the record. It comes from the record's place in the index, which CalculateEntryPosition derives.
 */
using System;
using System.IO;

namespace Evrelix { public partial class IO { public partial class Storage { public partial class Nanobe {
    internal sealed partial class ObjectbaseIndexEntry {
        // Total length of the entry in bytes
        private static UInt32 _entryLength = 17;

        #region constructors/destructors
        public ObjectbaseIndexEntry() {
        }

        public ObjectbaseIndexEntry( Boolean isActive, UInt32 length, UInt32 position, UInt32 key, UInt32 previousKey, UInt32 nextKey ) {
            _isActive = isActive;
            _key = key;
            _length = length;
            _position = position;
            _previousKey = previousKey;
            _nextKey = nextKey;
        }
        #endregion constructors/destructors
        #region public member

        /// <summary>
        /// Offsets count from key 1: key 1 sits right after the pre-header and header, and key 2
        /// one EntryLength later. Inside checked, key 0 throws, because 0 - 1 overflows in unsigned
        /// arithmetic.
        /// </summary>
        public static UInt32 CalculateEntryPosition( UInt32 key, UInt32 preHeaderLength ) {
            return checked( ( ( key - 1 ) * EntryLength ) + preHeaderLength + ObjectbaseHeader.Length );
        }

        /// <summary>
        /// Copies every field, including the key, so the copy can be changed without touching the
        /// source.
        /// </summary>
        public void Copy( ObjectbaseIndexEntry entry ) {
            if ( entry == null ) { throw new ArgumentNullException( "entry" ); }
            _isActive = entry.IsActive;
            _key = entry.Key;
            _length = entry.Length;
            _nextKey = entry.NextKey;
            _position = entry.Position;
            _previousKey = entry.PreviousKey;
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them, leaving the reader at the start of the
        /// next record.
        /// </summary>
        public void Deserialize(BinaryReader reader, UInt32 key) {
            if ( reader == null ) { throw new ArgumentNullException( "reader" ); }

            _isActive = reader.ReadBoolean();
            _key = key;
            _length = reader.ReadUInt32();
            _position = reader.ReadUInt32();
            _previousKey = reader.ReadUInt32();
            _nextKey = reader.ReadUInt32();
        }

        public UInt32 PreviousKey { get { return _previousKey; } set { _previousKey = value; } }

        /// <summary>
        /// Writes 1 + 4 × 4 = 17 bytes, matching _entryLength. The key is left out, which is why
        /// Deserialize takes it as an argument.
        /// </summary>
        public void Serialize(BinaryWriter writer) {
            if ( writer == null ) { throw new ArgumentNullException( "writer" ); }

            writer.Write( _isActive );
            writer.Write( _length );
            writer.Write( _position );
            writer.Write( _previousKey );
            writer.Write( _nextKey );
        }
        #endregion Public Members
    }
} } } }
