using System;
using System.IO;
using System.Linq;
namespace Evrelix
{
    partial class IO
    {
        partial class Storage
        {
            public sealed partial class Sql
            {
                #region Classes (1)

                /// <summary>
                /// <para>Binary Serialization to/from SQL database objects.</para>
                /// <para>To use this class, create a SQL Stored Procdure to save an for opioptimized binary entity, and return the KEY,
                /// insert the Key from the stored procedure to the SQL command using the InsertImage method.</para>
                /// </summary>
                public abstract class SqlObjectBase
                {
                    #region Variables (4)

                    // Private Variables
                    private bool _isDirty;
                    /// <summary>
                    /// A Key of zero marks an object that is not yet stored in SQL.
                    /// </summary>
                    private int _key;
                    /// <summary>
                    /// A new object reports its construction time as LastUpdate until it is
                    /// deserialized.
                    /// </summary>
                    private DateTime _lastUpdate = DateTime.Now;

                    // Public Variables

                    #endregion Variables

                    #region Properties (4)

                    // Public Properties

                    /// <summary>
                    /// Flags the object as altered, set to false by calling Serialize().
                    /// </summary>
                    public bool IsDirty
                    {
                        get { return _isDirty; }
                        protected set
                        {
                            _isDirty = value;
                        }
                    }

                    /// <summary>
                    /// Key of the object in SQL, this value is 0(zero) for a new object and non zero if the object exists in SQL.
                    /// </summary>
                    public int Key
                    {
                        get { return _key; }
                        protected set
                        {
                            if (value == 0)
                                throw new ArgumentOutOfRangeException("key is zero.");

                            _key = value;
                        }
                    }

                    /// <summary>
                    /// <para>DateTime when the object was last updated in SQL(populated by the base class only).</para>
                    /// <para>If the Sql object supports ownership this can be used for optimistic looping in MS Msmq code segments.</para>
                    /// </summary>
                    public DateTime LastUpdate
                    {
                        get { return _lastUpdate; }
                        protected set
                        {
                            _lastUpdate = value;
                        }
                    }

                    #endregion Properties

                    #region Constructors (1)

                    // Public Constructors

                    /// <summary>
                    /// ctor.
                    /// </summary>
                    public SqlObjectBase()
                    {
                    }

                    // Private Constructors

                    #endregion Constructors

                    #region Methods (3)

                    // Public Methods (2) 

                    /// <summary>
                    /// Deserializes a SQL rowset binaryt image to a Sql object.
                    /// </summary>
                    /// <param name="key">Entity key from Stored Procedure</param>
                    /// <param name="bytes">Binary image from SQL server.</param>
                    public void Deserialize(int key, byte[] bytes)
                    {
                        // Arguments
                        if (key == 0)
                            throw new ArgumentOutOfRangeException("key is zero.");

                        // An empty image returns early and leaves Key and LastUpdate untouched. A
                        // null array throws a NullReferenceException here.
                        if (bytes.Length == 0)
                            return;

                        MemoryStream stream = null;
                        BinaryReader reader = null;

                        try
                        {
                            // Read

                            stream = new MemoryStream(bytes);
                            reader = new BinaryReader(stream);

                            // The key comes from the stored procedure, not from the image.
                            _key = key;

                            // The first 8 bytes of the image are LastUpdate in DateTime.ToBinary
                            // form. The subclass payload follows and must be read in the order
                            // SerializeObject wrote it.
                            _lastUpdate = DateTime.FromBinary(reader.ReadInt64());

                            DeserializeObject(reader);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            reader = null;

                            stream.Close();
                            stream.Dispose();

                            stream = null;
                        }
                    }

                    /// <summary>
                    /// Serializes an SQL Object for storage in a SQL database.
                    /// </summary>
                    /// <returns>byte[]</returns>
                    public byte[] Serialize()
                    {
                        MemoryStream stream = null;
                        BinaryWriter writer = null;

                        try
                        {
                            stream = new MemoryStream();
                            writer = new BinaryWriter(stream);

                            // This 8-byte header is the layout that Deserialize expects at the
                            // start of the image.
                            writer.Write(_lastUpdate.ToBinary());

                            SerializeObject(writer);

                            // IsDirty is cleared as soon as the image is built, before the bytes
                            // reach the database.
                            _isDirty = false;

                            // The writer is flushed before ToArray so that no buffered bytes are
                            // left out of the image.
                            writer.Flush();

                            return stream.ToArray();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            writer = null;

                            stream.Close();
                            stream.Dispose();

                            stream = null;
                        }
                    }

                    // Protected Methods (2) 

                    protected abstract void DeserializeObject(BinaryReader reader);

                    protected abstract void SerializeObject(BinaryWriter writer);

                    #endregion Methods
                }

                #endregion Classes
            }
        }
    }
}
