/*
 * Turns an object into a byte array and back. Serialize writes the last-update time as a 64-bit
 * binary date, then lets the subclass write its own fields, then pads the result. Deserialize
 * reads the same layout and passes the reader, positioned just after the timestamp, to the
 * subclass. DeserializeObject must therefore read fields in exactly the order SerializeObject
 * wrote them. Serializing clears IsUpdated.
 */
using System;
using System.IO;

namespace Evrelix { public partial class IO { public partial class Storage { public partial class Nanobe {
	public abstract class CustomObjectBase {
        #region constructors/destructors
        public CustomObjectBase() { }

        #endregion constructors/destructors
        #region public member
        public Boolean IsUpdated { get { return _isUpdated; } protected set { _isUpdated = value; } }

        /// <summary>
        /// Key zero is rejected. An empty array returns at once and leaves the object untouched,
        /// key included. The key is assigned before any reading, so it stays set even if the
        /// timestamp or payload then fails to parse.
        /// </summary>
        public void Deserialize( UInt32 key, byte[] bytes ) {
            if ( key == 0 ) { throw new ArgumentOutOfRangeException( "key is zero." ); }
            if ( bytes.Length == 0 ) { return; }

            MemoryStream ms = null;
            BinaryReader br = null;
            try {
                ms = new MemoryStream( bytes );
                br = new BinaryReader( ms );
                _key = key;
                // The first 8 bytes are always the timestamp, so subclass data starts at offset 8.
                _lastUpdate = DateTime.FromBinary( br.ReadInt64() );
                DeserializeObject( br );
            }
            catch ( Exception ex ) {
                throw ex;
            }
            finally {
                br = null;
                ms.Close();
                ms.Dispose();
                ms = null;
            }
        }
        /// <summary>
        /// Zero is refused here as in Deserialize.
        /// </summary>
        public UInt32 Key { get { return _key; } protected set { if ( value == 0 ) { throw new ArgumentOutOfRangeException( "key is zero." ); } _key = value; } }

        public DateTime LastUpdate { get { return _lastUpdate; } protected set { _lastUpdate = value; } }

        public byte[] Serialize() {
            MemoryStream ms = null;
            BinaryWriter bw = null;
            try {
                ms = new MemoryStream();
                bw = new BinaryWriter( ms );
                bw.Write( _lastUpdate.ToBinary() );
                SerializeObject( bw );
                bw.Flush();
                // Cleared once the subclass has written its fields, before padding. An exception
                // thrown by SerializeObject leaves the flag as it was.
                _isUpdated = false;

                // 10% bytes padding
                UInt32 newLength = Convert.ToUInt32(Math.Max( ms.Length * 1.1, ms.Length + 100 ));
                // The stream grows by 10% or by 100 bytes, whichever is more: 500 bytes become
                // 600, and 2000 bytes become 2200. SetLength fills the added space with zero
                // bytes, so the returned array ends with zeros after the serialized data.
                ms.SetLength( newLength );

                return ms.ToArray();
            }
            catch ( Exception ex ) {
                throw ex;
            }
            finally {
                bw = null;
                ms.Close();
                ms.Dispose();
                ms = null;
            }
        }

        #endregion public member
        #region protected member
        protected abstract void DeserializeObject( BinaryReader reader );
        protected abstract void SerializeObject( BinaryWriter writer );
        #endregion protected member
        #region private member
        private Boolean _isUpdated = false;
        private UInt32 _key = 0;
        /// <summary>
        /// A new object starts with its creation time, in local time, as its last-update stamp.
        /// </summary>
        private DateTime _lastUpdate = DateTime.Now;
        #endregion private member
    }
} } } }
