using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using Stubs.SqlServer;
using Xunit;
using Sql = Evrelix.IO.Storage.Sql;

namespace Evrelix.Tests
{
    public class SqlTests : IDisposable
    {
        private readonly SqlServerStandIn _server = new SqlServerStandIn();

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Minimal stored object whose payload is just Text, written and read through the two
        /// overrides.
        /// </summary>
        private sealed class Note : Sql.SqlObjectBase
        {
            public string Text;

            public Note() { }

            public Note(int key, string text)
            {
                Key = key;
                Text = text;
            }

            protected override void DeserializeObject(BinaryReader reader) { Text = reader.ReadString(); }

            protected override void SerializeObject(BinaryWriter writer) { writer.Write(Text); }
        }

        private SqlCommand Procedure(string name)
        {
            return Sql.CreateCommand(CommandType.StoredProcedure, name, _server.ConnectionString);
        }

        /// <summary>
        /// Runs SaveObject with the image and returns the key the procedure produces.
        /// </summary>
        private int Save(byte[] image)
        {
            SqlCommand command = Procedure("SaveObject");
            Sql.CreateParameter(command, "@image", SqlDbType.Image, image);
            int returnValue;
            int key = Sql.ExecuteInt32Query(command, out returnValue);
            Assert.Equal(0, returnValue);
            return key;
        }

        private SqlCommand WithKey(string name, int key)
        {
            SqlCommand command = Procedure(name);
            Sql.CreateParameter(command, "@key", SqlDbType.Int, key);
            return command;
        }

        [Fact]
        public void StoreAndLoadAnObject()
        {
            Note note = new Note(7, "hello");
            Assert.Equal(7, note.Key);
            byte[] image = note.Serialize();
            // On a fresh server the first save gets key 1, not the 7 set on the object, so the
            // stored key comes from the procedure.
            int key = Save(image);
            Assert.Equal(1, key);

            int returnValue;
            byte[] loaded;
            Sql.ExecuteObjectQuery(WithKey("GetObject", key), out returnValue, out loaded);
            Assert.Equal(0, returnValue);
            Assert.Equal(image, loaded);

            byte[] bytes, hash;
            // The binary variant also returns the SHA-256 of the stored bytes, checked against a
            // hash computed locally.
            Sql.ExecuteBinaryQuery(WithKey("GetObject", key), out returnValue, out bytes, out hash);
            Assert.Equal(image, bytes);
            Assert.Equal(SHA256.Create().ComputeHash(image), hash);

            Note read = new Note();
            // Deserialize takes the key apart from the bytes, and Key is restored from that
            // argument.
            read.Deserialize(key, bytes);
            Assert.Equal(key, read.Key);
            Assert.Equal("hello", read.Text);
            Assert.Equal(note.LastUpdate, read.LastUpdate);

            // An unknown key gives return value 1 and an empty array rather than an exception.
            Sql.ExecuteBinaryQuery(WithKey("GetObject", 99), out returnValue, out bytes, out hash);
            Assert.Equal(1, returnValue);
            Assert.Empty(bytes);
            // Key 0 is rejected as soon as the constructor assigns it.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Note(0, "no key"));
        }

        [Fact]
        public void TypedResults()
        {
            // Both objects go into one fresh server, so first gets key 1 and second key 2, as the
            // XML expectation below spells out.
            byte[] large = CompressionTests.Sample(20000);
            int first = Save(new Note(1, "first").Serialize());
            int second = Save(large);
            int returnValue;

            Assert.True(Sql.ExecuteBooleanQuery(WithKey("ObjectExists", second), out returnValue));
            Assert.False(Sql.ExecuteBooleanQuery(WithKey("ObjectExists", 42), out returnValue));
            // The total is the sum of both stored image lengths: the Note payload plus 20000.
            long total = Sql.ExecuteInt64Query(Procedure("GetTotalBytes"), out returnValue);
            Assert.Equal(new Note(1, "first").Serialize().Length + large.Length, total);
            // GetObjectHash returns the hash as uppercase hex; BitConverter.ToString of 32 bytes
            // gives the same text once its hyphens are removed, 64 characters, the length passed
            // here.
            Assert.Equal(BitConverter.ToString(SHA256.Create().ComputeHash(large)).Replace("-", ""), Sql.ExecuteStringQuery(WithKey("GetObjectHash", second), out returnValue, 64));
            // The scalar result of ListObjects comes back as a string, the first object's key.
            Assert.Equal(first.ToString(), Sql.ExecuteScalarQuery(Procedure("ListObjects"), out returnValue));

            DataTable table = Sql.ExecuteQuery(Procedure("ListObjects"), out returnValue);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(large.Length, table.Rows[1]["Length"]);

            // The Replace turns a compact self-closing tag into the spaced form, so the comparison
            // holds whichever style the XML comes back in.
            Assert.Equal("<Object Key=\"1\" Length=\"" + new Note(1, "first").Serialize().Length + "\" /><Object Key=\"2\" Length=\"20000\" />",
                Sql.ExecuteXmlQuery(Procedure("ListObjectsXml"), out returnValue).Replace("\"/>", "\" />"));

            // The row count is 1 for the first delete and 0 for the repeat, since the object is
            // already gone.
            Assert.Equal(1, Sql.ExecuteNonQuery(WithKey("DeleteObject", first), out returnValue));
            Assert.Equal(0, Sql.ExecuteNonQuery(WithKey("DeleteObject", first), out returnValue));
            Assert.False(Sql.ExecuteBooleanQuery(WithKey("ObjectExists", first), out returnValue));
        }

        [Fact]
        public void RunABatchFile()
        {
            // The script uses CRLF line ends and three batches separated by GO lines, the last
            // with no closing GO.
            string file = TestFiles.Write("build.sql", "CREATE TABLE Objects (ID int)\r\nGO\r\nCREATE PROCEDURE ListObjects AS\r\nSELECT ID FROM Objects\r\nGO\r\nSELECT 1\r\n");
            Assert.True(Sql.ExecuteBatchFile(file, _server.ConnectionString));
            Assert.Equal(new[] { "CREATE TABLE Objects (ID int)" + Environment.NewLine, "CREATE PROCEDURE ListObjects AS" + Environment.NewLine + "SELECT ID FROM Objects" + Environment.NewLine, "SELECT 1" + Environment.NewLine }, _server.Batches.ToArray());
        }

        [Fact]
        public void ErrorsAreRaised()
        {
            int returnValue;
            // Stored procedure failures surface as SqlException rather than through the return
            // value.
            Assert.Throws<SqlException>(() => Sql.ExecuteNonQuery(Procedure("NoSuchProcedure"), out returnValue));
            Save(new byte[] { 1, 2, 3 });
            Assert.Throws<SqlException>(() => Sql.ExecuteBooleanQuery(Procedure("Missing"), out returnValue));
            // An empty command text or an empty connection string is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Sql.CreateCommand(CommandType.Text, "", _server.ConnectionString));
            Assert.Throws<ArgumentException>(() => Sql.CreateCommand(CommandType.Text, "SELECT 1", ""));
            // The total still equals the three bytes saved earlier, so the failed calls left the
            // stored data as it was.
            Assert.Equal(3L, Sql.ExecuteInt64Query(Procedure("GetTotalBytes"), out returnValue));
        }
    }
}
