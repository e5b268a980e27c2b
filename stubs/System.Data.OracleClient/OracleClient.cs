// Stand-in for the Oracle client and the EZSHOPFLOOR server, which can't be had here:
// only the members that src/Sync.cs calls, handing the work on to SQLite through Microsoft.Data.Sqlite.
// The connection string's Data Source names the SQLite database file, found anew from the working folder
// at each Open (no pooling); User and Password go unused.
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection
    {
        internal readonly SqliteConnection conSqlite;

        public OracleConnection(string strConnection)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = strConnection };
            conSqlite = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = (string)builder["Data Source"],
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString());
        }

        public ConnectionState State { get { return conSqlite.State; } }
        public void Open() { conSqlite.Open(); }
        public void Close() { conSqlite.Close(); }
    }

    /// <summary>
    /// Empty in this stub, while the Oracle client's transaction has Commit and Rollback.
    /// </summary>
    public sealed class OracleTransaction
    {
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string strName, object objValue)
        {
            ParameterName = strName;
            Value = objValue;
        }

        public string ParameterName { get; }
        public object Value { get; }
    }

    public sealed class OracleCommand
    {
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public string CommandText { get; set; }
        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

        /// <summary>
        /// Transaction is never passed on to SQLite here, unlike the Oracle client, which runs the
        /// command inside the transaction it is given.
        /// </summary>
        public OracleDataReader ExecuteReader()
        {
            SqliteCommand cmdSqlite = Connection.conSqlite.CreateCommand();
            cmdSqlite.CommandText = CommandText;
            foreach (OracleParameter param in Parameters)
            {
                cmdSqlite.Parameters.AddWithValue(param.ParameterName, param.Value);
            }
            return new OracleDataReader(cmdSqlite.ExecuteReader());
        }
    }

    public sealed class OracleDataReader : IDisposable
    {
        readonly SqliteDataReader drSqlite;

        internal OracleDataReader(SqliteDataReader dr) { drSqlite = dr; }

        public bool HasRows { get { return drSqlite.HasRows; } }
        public bool Read() { return drSqlite.Read(); }
        public int GetOrdinal(string strName) { return drSqlite.GetOrdinal(strName); }
        public int GetInt32(int i) { return drSqlite.GetInt32(i); }
        public long GetBytes(int i, long lOffset, byte[] buffer, int iBufferOffset, int iLength)
        {
            return drSqlite.GetBytes(i, lOffset, buffer, iBufferOffset, iLength);
        }
        public void Dispose() { drSqlite.Dispose(); }
    }
}
