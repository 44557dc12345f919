using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace Evrelix
{
    partial class IO
    {
        partial class Storage
        {
            public sealed partial class Sql
            {
                #region Methods (15)

                // Public Methods (13) 

                /// <summary>
                /// Creates a configured SqlCommand object.
                /// </summary>
                /// <param name="type">Sql command type</param>
                /// <param name="text">Sql query text</param>
                /// <param name="connectionString">Target database connection string</param>
                /// <returns>SqlCommand</returns>
                public static SqlCommand CreateCommand(CommandType type, string text, string connectionString)
                {
                    if (string.IsNullOrEmpty(text))
                        throw new ArgumentException("text is null or empty.");

                    if (string.IsNullOrEmpty(connectionString))
                        throw new ArgumentException("connectionString is null or empty.");

                    // The command owns this new connection. The Execute* helpers open and then
                    // dispose it, so each command built here can run only once.
                    SqlConnection connection = new SqlConnection(connectionString);
                    SqlCommand command = connection.CreateCommand();

                    command.CommandType = type;
                    command.CommandText = text;

                    return command;
                }

                /// <summary>
                /// <para>Rapidly Creates a SqlParameter for an object type that does not require a size definition</para>
                /// </summary>
                /// <param name="command">Command</param>
                /// <param name="parameterName">Parameter name</param>
                /// <param name="dbType">Sql data type</param>
                /// <param name="value">Value</param>
                public static void CreateParameter(SqlCommand command, string parameterName, SqlDbType dbType, object value)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    if (string.IsNullOrEmpty(parameterName))
                        throw new ArgumentException("parameterName is null or empty.");

                    if (value == null)
                        throw new ArgumentNullException("value");

                    // The value is required; a database NULL must be passed as DBNull.Value,
                    // because a null value throws.
                    SqlParameter parameter = command.CreateParameter();
                    parameter.ParameterName = parameterName;
                    parameter.SqlDbType = dbType;
                    parameter.Value = value;
                    command.Parameters.Add(parameter);
                }

                /// <summary>
                /// <para>Rapidly Creates a SqlParameter for an object type that does require a size definition</para>
                /// </summary>
                /// <param name="command">Command</param>
                /// <param name="parameterName">Parameter name</param>
                /// <param name="dbType">Sql data type</param>
                /// <param name="size">Parameter size</param>
                /// <param name="value">Value</param>
                public static void CreateParameter(SqlCommand command, string parameterName, SqlDbType dbType, int size, object value)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    if (string.IsNullOrEmpty(parameterName))
                        throw new ArgumentException("parameterName null or empty.");

                    if (value == null)
                        throw new ArgumentNullException("value");

                    // Only zero is rejected; other sizes are passed through as given.
                    if (size == 0)
                        throw new ArgumentOutOfRangeException("size zero.");

                    SqlParameter parameter = command.CreateParameter();
                    parameter.ParameterName = parameterName;
                    parameter.SqlDbType = dbType;
                    parameter.Size = size;
                    parameter.Value = value;
                    command.Parameters.Add(parameter);
                }

                /// <summary>
                /// <para>Executes a batch sql file.</para>
                /// <para>This will allow a database to be built in a very simple manner with only the use of SSMS or any other Sql query editor.</para>
                /// </summary>
                /// <param name="batchFile">Filename of the default batch file to execute</param>
                /// <param name="connectionString">Connection string</param>
                /// <returns>Returns true if no failures were returned during execution.</returns>
                public static bool ExecuteBatchFile(string batchFile, string connectionString)
                {
                    if (string.IsNullOrEmpty(batchFile))
                        throw new ArgumentException("batchFile is null or empty.");

                    if (string.IsNullOrEmpty(connectionString))
                        throw new ArgumentException("connectionString is null or empty.");

                    if (!File.Exists(batchFile))
                        throw new FileNotFoundException("'" + batchFile + "' not found.");

                    bool returnVal;

                    try
                    {
                        returnVal = true;

                        using (StreamReader reader = new StreamReader(batchFile))
                        {
                            string line;
                            StringBuilder builder = new StringBuilder();

                            while ((line = reader.ReadLine()) != null || builder.Length > 0)
                            {
                                // Only a line that is exactly "GO" ends a batch, with no trimming
                                // or case folding. The end of the file ends the last batch too.
                                if (line == "GO" || line == null)
                                {
                                    // A batch with no text, as before a leading GO or between two
                                    // GO lines, is skipped.
                                    if (builder.ToString().Trim().Length == 0)
                                    {
                                        builder.Remove(0, builder.Length);
                                        continue;
                                    }

                                    SqlCommand command = CreateCommand(CommandType.Text, builder.ToString(), connectionString);
                                    int returnValue = 0;

                                    // Each batch runs on a new connection and inside its own
                                    // transaction through ExecuteNonQuery.
                                    ExecuteNonQuery(command, out returnValue);

                                    command.Dispose();

                                    // A nonzero procedure return value marks the whole run as
                                    // failed, but the remaining batches still execute.
                                    if (returnValue != 0)
                                        returnVal = false;

                                    // The builder is cleared so the next batch starts empty.
                                    builder.Remove(0, builder.Length);
                                }
                                else
                                {
                                    builder.AppendLine(line);
                                }
                            }
                        }
                    }
                    catch
                    {
                        throw;
                    }

                    return returnVal;
                }

                /// <summary>
                /// Executes a sql command that contains an integer type output parameter.This query always returns a Boolean value.
                /// </summary>
                /// <param name="command">SqlCommand with Stored Procedure configuration</param>
                /// <param name="returnValue">Return value</param>
                /// <returns>Boolean</returns>
                public static bool ExecuteBooleanQuery(SqlCommand command, out int returnValue)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard output parameter for all app stored procedures
                    SqlParameter booleanResultParm = command.CreateParameter();
                    // The stored procedure must declare an @boolResult output parameter. Only a
                    // value of exactly 1 counts as true.
                    booleanResultParm.ParameterName = "@boolResult";
                    booleanResultParm.SqlDbType = SqlDbType.Int;
                    booleanResultParm.Direction = ParameterDirection.Output;
                    command.Parameters.Add(booleanResultParm);

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    // The return-value parameter is added to every call, so callers must not add
                    // their own @SProc_Return_Value.
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    try
                    {
                        command.Connection.Open();
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    // Output and return values are read after the connection is closed; ADO.NET
                    // has already filled them in by then.
                    returnValue = (int)returnValueParm.Value;

                    // NULL, missing and any value other than 1 all map to false.
                    if (booleanResultParm.Value == DBNull.Value || booleanResultParm.Value == null || Convert.ToInt32(booleanResultParm.Value) != 1)
                        return false;
                    else
                        return true;
                }

                /// <summary>
                /// Executes a sql command that contains a byte[] type return parameter, representing a binary serialized object.  That serialized image is then deserialized and issued back to the consumer of the method.
                /// </summary>
                /// <param name="command">SqlCommand with Stored Procedure configuration</param>
                /// <param name="returnValue">Return value</param>
                /// <param name="byteArray">byteArray return by Sql Server. Queries that only return the Key and Image do not populate this variable.</param>
                /// <param name="byteArrayHash">byteArray hash return by Sql Server. Query that only return the Key and Image do not populate this variable.</param>
                public static void ExecuteBinaryQuery(SqlCommand command, out int returnValue, out byte[] byteArray, out byte[] byteArrayHash)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);
                    
                    byteArray = new byte[0];
                    byteArrayHash = new byte[0];

                    DataTable table = new DataTable();

                    try
                    {
                        command.Connection.Open();

                        // SequentialAccess streams the columns in order, so column 0 must be read
                        // before column 1.
                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess);

                        // When several rows come back, only the last row's values are kept. With
                        // no rows the outputs stay as empty arrays.
                        while (reader.Read())
                        {
                            // A NULL column reads as an empty array.
                            byteArray = reader.IsDBNull(0) ? new byte[0] : (byte[])reader.GetValue(0);

                            if (reader.FieldCount > 1)
                                byteArrayHash = reader.IsDBNull(1) ? new byte[0] : (byte[])reader.GetValue(1);
                        }

                        reader.Close();
                        reader.Dispose();

                        // The return value is only available once the reader has been closed,
                        // which is why it is read here and not inside the loop.
                        returnValue = (int)returnValueParm.Value;
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        table.Dispose();
                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;
                }

                /// <summary>
                /// Executes a sql command that contains an integer parameter. Iteger representing a string that identifies an object in Sql Server for the object, the string that represents the key is converted to an integer and issued as the method return.
                /// </summary>
                /// <param name="command">SqlCommand with Stored Procedure configuration</param>
                /// <param name="returnValue">Return value</param>
                public static int ExecuteInt32Query(SqlCommand command, out int returnValue)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard output id parameter that returns the requested object key, converted to an integer.
                    SqlParameter int32ResultParm = command.CreateParameter();
                    // The stored procedure must declare @int32Result as an output parameter. NULL
                    // becomes 0.
                    int32ResultParm.ParameterName = "@int32Result";
                    int32ResultParm.SqlDbType = SqlDbType.Int;
                    int32ResultParm.Value = 0;
                    int32ResultParm.Direction = ParameterDirection.Output;
                    command.Parameters.Add(int32ResultParm);

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    try
                    {
                        command.Connection.Open();
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;

                    if (int32ResultParm.Value == DBNull.Value || int32ResultParm.Value == null)
                        int32ResultParm.Value = 0;

                    return Convert.ToInt32(int32ResultParm.Value);
                }

                public static long ExecuteInt64Query(SqlCommand command, out int returnValue)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard output id parameter that returns the requested object key, converted to an integer.
                    SqlParameter int64ResultParm = command.CreateParameter();
                    // The stored procedure must declare @int64Result as a bigint output parameter.
                    // NULL becomes 0.
                    int64ResultParm.ParameterName = "@int64Result";
                    int64ResultParm.SqlDbType = SqlDbType.BigInt;
                    int64ResultParm.Value = 0;
                    int64ResultParm.Direction = ParameterDirection.Output;
                    command.Parameters.Add(int64ResultParm);

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    try
                    {
                        command.Connection.Open();
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;

                    if (int64ResultParm.Value == DBNull.Value || int64ResultParm.Value == null)
                        int64ResultParm.Value = 0;

                    return Convert.ToInt64(int64ResultParm.Value);
                }

                /// <summary>
                /// Executes a sql command(non Query).
                /// </summary>
                /// <param name="command">SqlCommand with Stored Procedure configuration</param>
                /// <param name="returnValue">Return value (SProc_Return_Value)</param>
                public static int ExecuteNonQuery(SqlCommand command, out int returnValue)
                {
                    if (command == null)
                        throw new ArgumentException("command");

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    // SQL is now very easy to dead lock not sure why.  Transaction switched on at the suggestion of microsoft.
                    command.Connection.Open();
                    // The command runs inside an explicit transaction. It commits on success and
                    // rolls back before the exception is rethrown.
                    SqlTransaction t = command.Connection.BeginTransaction();
                    command.Transaction = t;

                    int returnVal = 0;

                    try
                    {
                        // This is the affected-row count, separate from the procedure's return
                        // value.
                        returnVal = command.ExecuteNonQuery();
                        t.Commit();
                    }
                    catch
                    {
                        // An error that already ended the transaction leaves nothing to roll back.
                        if (t.Connection != null)
                            t.Rollback();
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;

                    return returnVal;
                }

                /// <summary>
                /// Executes a sql command that returns a byte[] representing a serialized object.
                /// </summary>
                /// <param name="command">SQL command</param>
                /// <param name="returnValue">Return value (SProc_Return_Value)</param>
                /// <param name="objectBytes">Returned object byte[] array.</param>
                public static void ExecuteObjectQuery(SqlCommand command, out int returnValue, out byte[] objectBytes)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);
                    
                    objectBytes = new byte[0];
                    
                    try
                    {
                        command.Connection.Open();

                        SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess);

                        // Only the first column of the last row is returned. With no rows the
                        // result is an empty array.
                        while (reader.Read())
                        {
                            objectBytes = (byte[])reader.GetValue(0);
                        }

                        reader.Close();
                        reader.Dispose();

                        returnValue = (int)returnValueParm.Value;
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;
                }

                /// <summary>
                /// Executes a sql command that returns a DataTable.
                /// </summary>
                /// <param name="command">SQL command</param>
                /// <param name="returnValue">Retrun value (SProc_Return_Value)</param>
                /// <returns>DataTable</returns>
                public static DataTable ExecuteQuery(SqlCommand command, out int returnValue)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    DataTable result = new DataTable();

                    try
                    {
                        command.Connection.Open();

                        SqlDataReader reader = command.ExecuteReader();

                        // Load consumes the reader completely, so the return value read after
                        // closing is set.
                        result.Load(reader);

                        reader.Close();
                        reader.Dispose();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;

                    return result;
                }

                /// <summary>
                /// Executes a sql command that returns a string.
                /// </summary>
                /// <param name="command">SQL command</param>
                /// <param name="returnValue">Return value (SProc_Return_Value)</param>
                /// <returns>string</returns>
                public static string ExecuteScalarQuery(SqlCommand command, out int returnValue)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    string result = string.Empty;

                    try
                    {
                        command.Connection.Open();
                        // NULL and DBNull both become an empty string.
                        result = Convert.ToString(command.ExecuteScalar());
                        if (string.IsNullOrEmpty(result))
                            result = string.Empty;
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;

                    return result;
                }

                /// <summary>
                /// Executes a sql command that returns a string.
                /// </summary>
                /// <param name="command">SQL command</param>
                /// <param name="returnValue">Return value (SProc_Return_Value)</param>
                /// <param name="returnValueMaxSize">Size of result varchar</param>
                /// <returns>string</returns>
                public static string ExecuteStringQuery(SqlCommand command, out int returnValue, int returnValueMaxSize)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // The size is clamped to 1..8000, the varchar limit. Values below 1 default to
                    // 50, and larger values are cut to 8000.
                    if (returnValueMaxSize < 1)
                        returnValueMaxSize = 50;

                    if (returnValueMaxSize > 8000)
                        returnValueMaxSize = 8000;

                    // Standard output id parameter that returns the requested object key, converted to an integer.
                    SqlParameter stringResultParm = command.CreateParameter();
                    stringResultParm.ParameterName = "@stringResult";
                    stringResultParm.SqlDbType = SqlDbType.VarChar;
                    stringResultParm.Value = string.Empty;
                    stringResultParm.Size = returnValueMaxSize;
                    stringResultParm.Direction = ParameterDirection.Output;
                    command.Parameters.Add(stringResultParm);

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    try
                    {
                        command.Connection.Open();
                        command.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;

                    if (stringResultParm.Value == DBNull.Value || stringResultParm.Value == null)
                        stringResultParm.Value = string.Empty;

                    string result = (string)stringResultParm.Value;

                    // Trailing and leading whitespace is removed from the result.
                    return result.Trim();
                }

                /// <summary>
                /// Executes a sql command that contains a Xml type return parameter, representing a Xml serialized object.  That serialized image is then deserialized and issued back to the consumer of the method.
                /// </summary>
                /// <param name="command">SqlCommand with Stored Procedure configuration</param>
                /// <param name="returnValue">Return value</param>
                public static string ExecuteXmlQuery(SqlCommand command, out int returnValue)
                {
                    if (command == null)
                        throw new ArgumentNullException("command");

                    // Standard return value parameter
                    SqlParameter returnValueParm = command.CreateParameter();
                    returnValueParm.ParameterName = "@SProc_Return_Value";
                    returnValueParm.SqlDbType = SqlDbType.Int;
                    returnValueParm.Value = 0;
                    returnValueParm.Direction = ParameterDirection.ReturnValue;
                    command.Parameters.Add(returnValueParm);

                    XmlReader reader = null;
                    string returnVal = string.Empty;

                    try
                    {
                        command.Connection.Open();
                        reader = command.ExecuteXmlReader();

                        if (reader != null)
                        {
                            StringBuilder builder = new StringBuilder();

                            // Each pass appends the outer XML of the node it stands on, which moves
                            // to the next node. Several top-level fragments are concatenated
                            // without a root element.
                            reader.Read();
                            while (!reader.EOF)
                            {
                                builder.Append(reader.ReadOuterXml());
                            }

                            returnVal = builder.ToString();

                            builder = null;
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (command.Connection.State != ConnectionState.Closed)
                            command.Connection.Close();

                        command.Connection.Dispose();
                    }

                    returnValue = (int)returnValueParm.Value;

                    if (returnVal == null)
                        returnVal = string.Empty;

                    return returnVal;
                }
                #endregion Methods
            }
        }
    }
}
