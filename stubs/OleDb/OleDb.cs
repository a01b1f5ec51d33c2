// Stand-in for System.Data.OleDb, which Mono does not implement; the Jet provider is Windows-only.
// Only the members OleDbContentDataProvider calls, handing the work on to SQLite through
// Mono.Data.Sqlite. The connection string's Provider key is dropped and its Data Source names the
// SQLite file; ? placeholders bind by position, as in OLE DB.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date = 7
    }

    public class OleDbConnection
    {
        internal readonly SqliteConnection Sqlite;
        // Closing a connection ends its commands too, as in OLE DB: SQLite keeps the file open while
        // a command still holds a prepared statement.
        internal readonly List<SqliteCommand> Commands = new List<SqliteCommand>();

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            builder.Remove("Provider");
            Sqlite = new SqliteConnection(builder.ConnectionString);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Commands.ForEach(command => command.Dispose());
            Commands.Clear();
            Sqlite.Close();
        }
    }

    public class OleDbParameter
    {
        internal readonly SqliteParameter Sqlite = new SqliteParameter();

        public object Value
        {
            get { return Sqlite.Value; }
            set { Sqlite.Value = value; }
        }
    }

    public class OleDbParameterCollection
    {
        private readonly SqliteCommand command;

        internal OleDbParameterCollection(SqliteCommand command)
        {
            this.command = command;
        }

        // The name is not used: OLE DB binds by position.
        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            OleDbParameter parameter = new OleDbParameter();
            parameter.Sqlite.DbType = DbType.DateTime;
            command.Parameters.Add(parameter.Sqlite);
            return parameter;
        }

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            OleDbParameter parameter = new OleDbParameter();
            parameter.Value = value;
            command.Parameters.Add(parameter.Sqlite);
            return parameter;
        }
    }

    public class OleDbCommand
    {
        internal readonly SqliteCommand Sqlite;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            Sqlite = new SqliteCommand(cmdText, connection.Sqlite);
            connection.Commands.Add(Sqlite);
            Parameters = new OleDbParameterCollection(Sqlite);
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return Sqlite.ExecuteNonQuery();
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            return new SqliteDataAdapter(selectCommand.Sqlite).Fill(dataSet);
        }
    }
}
