using System;

namespace Evrelix
{
    partial class IO
    {
        partial class Storage
        {
            partial class Nanobe
            {
                #region Classes (1)

                /// <summary>
                /// <para>Not Thread safe/operis only guaranteed on a single thread, multiple threads access to this class will make it fail.</para>
                /// <para>Writes Nanobe file header information.</para>
                /// <para>Tightly coupled to to Nanobe writer and reader.</para>
                /// </summary> 
                sealed class ObjectbaseHeader
                {
                    #region Variables (12)

                    // Private Variables
                    private uint _activeCount;
                    /// <summary>
                    /// Field order here does not govern the file layout; Serialize and Deserialize
                    /// fix it. All counters are unsigned 32-bit, so each size tops out at 4 GiB.
                    /// </summary>
                    private uint _activeSize;
                    private uint _deletedCount;
                    private uint _deletedSize;
                    private uint _keyCurrent;
                    private uint _keyHighest;
                    private uint _keyLowest;
                    /// <summary>
                    /// A header that is never deserialized reports its creation time as the last
                    /// compaction.
                    /// </summary>
                    private DateTime _lastCompactDateTime = DateTime.Now;
                    private uint _lastCompactedKey;
                    private uint _linkedKeyEnd;
                    private uint _linkedKeyStart;
                    /// <summary>
                    /// A fixed header size shared by the Nanobe writer and reader. The header uses
                    /// a fixed layout with no length prefix.
                    /// </summary>
                    private static uint _length = 56;

                    // Public Variables

                    #endregion Variables

                    #region Properties (15)

                    // Public Properties

                    /// <summary>
                    /// Gets/Sets the count of active objects.
                    /// </summary>
                    public uint ActiveCount
                    {
                        get { return _activeCount; }
                        set { _activeCount = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the length(in bytes) of active objects.
                    /// </summary>
                    public uint ActiveSize
                    {
                        get { return _activeSize; }
                        set { _activeSize = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the current key.
                    /// </summary>
                    public uint CurrentKey
                    {
                        get { return _keyCurrent; }
                        set { _keyCurrent = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the count of deleted objects.
                    /// </summary>
                    public uint DeletedCount
                    {
                        get { return _deletedCount; }
                        set { _deletedCount = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the length(in bytes) of deleted objects.
                    /// </summary>
                    public uint DeletedSize
                    {
                        get { return _deletedSize; }
                        set { _deletedSize = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the highest key.
                    /// </summary>
                    public uint HighestKey
                    {
                        get { return _keyHighest; }
                        set { _keyHighest = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the date/time of the objectbase's last compact.
                    /// </summary>
                    public DateTime LastCompactDateTime
                    {
                        get { return _lastCompactDateTime; }
                        set { _lastCompactDateTime = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the last compacted key(basically the highest key).
                    /// </summary>
                    public uint LastCompactedKey
                    {
                        get { return _lastCompactedKey; }
                        set { _lastCompactedKey = value; }
                    }

                    /// <summary>
                    /// gets the objectbase header's length.
                    /// </summary>
                    public static uint Length
                    {
                        get { return _length; }
                    }

                    /// <summary>
                    /// Gets/Sets the end key of the linked list.
                    /// </summary>
                    public uint LinkedKeyEnd
                    {
                        get { return _linkedKeyEnd; }
                        set { _linkedKeyEnd = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the start of the linked list.
                    /// </summary>
                    public uint LinkedKeyStart
                    {
                        get { return _linkedKeyStart; }
                        set { _linkedKeyStart = value; }
                    }

                    /// <summary>
                    /// Gets/Sets the lowest key.
                    /// </summary>
                    public uint LowestKey
                    {
                        get { return _keyLowest; }
                        set { _keyLowest = value; }
                    }

                    /// <summary>
                    /// Gets the keyvalue to determine if the objectbase should be compacted.
                    /// </summary>
                    public bool ShouldCompact
                    {
                        // Compaction is advised only when more than 1 MiB (1048576 bytes) is
                        // deleted and deleted space exceeds 10% of active space. For example, 2
                        // MiB deleted against 10 MiB active gives a ratio of 0.2, which returns
                        // true. 2 MiB deleted against 40 MiB active gives 0.05, which returns
                        // false.
                        get
                        {
                            // If there is nothing to compact return false
                            if (_deletedSize == 0 || _activeSize == 0)
                                return false;

                            // create an arbitrary fragmentation level threshhold based on the size of the deleted space 
                            if (_deletedSize > (1048576) && decimal.Divide(_deletedSize, _activeSize) > .10M)
                                return true;

                            return false;
                        }
                    }

                    // Private Properties

                    #endregion Properties

                    #region Constructors (2)

                    // Public Constructors

                    /// <summary>
                    /// ctor.
                    /// </summary>
                    public ObjectbaseHeader()
                    {
                    }

                    /// <summary>
                    /// Copy constructor.
                    /// </summary>
                    /// <param name="header">Objectbase header</param>
                    public ObjectbaseHeader(ObjectbaseHeader header)
                    {
                        // Copies every persisted field, so the copy serializes to the same bytes
                        // as the source.
                        if (header == null)
                            throw new ArgumentNullException("header");

                        _activeCount = header.ActiveCount;
                        _activeSize = header.ActiveSize;
                        _deletedCount = header.DeletedCount;
                        _deletedSize = header.DeletedSize;
                        _keyCurrent = header.CurrentKey;
                        _keyHighest = header.HighestKey;
                        _keyLowest = header.LowestKey;
                        _lastCompactDateTime = header.LastCompactDateTime;
                        _lastCompactedKey = header.LastCompactedKey;
                        _linkedKeyEnd = header.LinkedKeyEnd;
                        _linkedKeyStart = header.LinkedKeyStart;
                    }

                    // Private Constructors

                    #endregion Constructors

                    #region Methods (4)

                    // Public Methods (2) 

                    /// <summary>
                    /// Deserializes the objectbase header.
                    /// </summary>
                    /// <param name="reader">Binary reader</param>
                    public void Deserialize(System.IO.BinaryReader reader)
                    {
                        if (reader == null)
                            throw new ArgumentNullException("reader");

                        // The read order must match Serialize exactly: seven uints, an Int64 date,
                        // then three uints. Any reordering shifts every later field.
                        _activeCount = reader.ReadUInt32();
                        _activeSize = reader.ReadUInt32();
                        _deletedCount = reader.ReadUInt32();
                        _deletedSize = reader.ReadUInt32();
                        _keyCurrent = reader.ReadUInt32();
                        _keyHighest = reader.ReadUInt32();
                        _keyLowest = reader.ReadUInt32();
                        // The date is stored through DateTime.ToBinary, so its Kind survives the
                        // round trip.
                        _lastCompactDateTime = DateTime.FromBinary(reader.ReadInt64());
                        _lastCompactedKey = reader.ReadUInt32();
                        _linkedKeyEnd = reader.ReadUInt32();
                        _linkedKeyStart = reader.ReadUInt32();
                    }

                    /// <summary>
                    /// Serializes the objectbase header.
                    /// </summary>
                    /// <param name="writer">Binary writer</param>
                    public void Serialize(System.IO.BinaryWriter writer)
                    {
                        if (writer == null)
                            throw new ArgumentNullException("writer");

                        // The write order is the on-disk layout and must stay in step with
                        // Deserialize. A new field belongs at the end, and both methods must
                        // change together.
                        writer.Write(_activeCount);

                        writer.Write(_activeSize);

                        writer.Write(_deletedCount);

                        writer.Write(_deletedSize);

                        writer.Write(_keyCurrent);

                        writer.Write(_keyHighest);

                        writer.Write(_keyLowest);

                        // Written as the 64-bit ToBinary form and read back with
                        // DateTime.FromBinary.
                        writer.Write(_lastCompactDateTime.ToBinary());

                        writer.Write(_lastCompactedKey);

                        writer.Write(_linkedKeyEnd);

                        writer.Write(_linkedKeyStart);
                    }

                    #endregion Methods
                }

                #endregion Classes
            }
        }
    }
}
