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
                /// Container for index entry items.
                /// </summary>
                sealed internal partial class ObjectbaseIndexEntry
                {
                    #region Variables (8)

                    // Private Variables
                    private bool _isActive;
                    /// <summary>
                    /// Keys are unsigned 32-bit. NextKey and PreviousKey chain entries into the
                    /// linked list whose ends the objectbase header records as LinkedKeyStart and
                    /// LinkedKeyEnd.
                    /// </summary>
                    private uint _key;
                    private uint _length;
                    private uint _nextKey;
                    /// <summary>
                    /// Position and Length locate the item's bytes inside the container, and each
                    /// is limited to uint range.
                    /// </summary>
                    private uint _position;
                    private uint _previousKey;

                    // Public Variables

                    #endregion Variables

                    #region Properties (7)

                    // Public Properties

                    /// <summary>
                    /// Gets the length of an index entry.
                    /// </summary>
                    public static uint EntryLength
                    {
                        // The index entry has a fixed size shared by every entry, so an entry's
                        // place in the index can be found by multiplying by this length.
                        get
                        {
                            return _entryLength;
                        }
                    }

                    /// <summary>
                    /// Get/Sets the content nuggethost state.
                    /// </summary> 
                    public bool IsActive
                    {
                        // An inactive entry's bytes presumably count toward the deleted figures in
                        // the header rather than the active ones.
                        get
                        {
                            return _isActive;
                        }
                        set
                        {
                            _isActive = value;
                        }
                    }

                    /// <summary>
                    /// Get/Sets the internal the key value.
                    /// </summary>
                    public uint Key
                    {
                        get
                        {
                            return _key;
                        }
                        set
                        {
                            _key = value;
                        }
                    }

                    /// <summary>
                    /// Gets/Sets the length of an item in the container.
                    /// </summary> 
                    public uint Length
                    {
                        get
                        {
                            return _length;
                        }
                        set
                        {
                            _length = value;
                        }
                    }

                    /// <summary>
                    /// Gets/Sets the next key in the linked list.
                    /// </summary>
                    public uint NextKey
                    {
                        get
                        {
                            return _nextKey;
                        }
                        set
                        {
                            _nextKey = value;
                        }
                    }

                    /// <summary>
                    /// Gets/Sets the internal container position of the item.
                    /// </summary>
                    public uint Position
                    {
                        get
                        {
                            return _position;
                        }
                        set
                        {
                            _position = value;
                        }
                    }
                    #endregion Properties
                }

                #endregion Classes
            }
        }
    }
}
