// Stand-in for Oracle.ManagedDataAccess.Client: no Oracle database can be had, so it hands the PMS queries on to Npgsql and a local PostgreSQL (pms.sql).
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection
    {
        internal readonly NpgsqlConnection connection;

        public OracleConnection(string connectionString)
        {
            connection = new NpgsqlConnection(connectionString);
        }

        public void Close()
        {
            connection.Close();
        }
    }

    public class OracleCommand
    {
        internal readonly NpgsqlCommand command;

        public OracleCommand(string sql, OracleConnection connection)
        {
            command = new NpgsqlCommand(sql, connection.connection);
        }

        public NpgsqlParameterCollection Parameters
        {
            get { return command.Parameters; }
        }
    }

    public class OracleParameter : NpgsqlParameter
    {
        public OracleParameter(string name, object value) : base(name, value)
        {
        }
    }

    public class OracleDataAdapter
    {
        public OracleCommand SelectCommand;

        public int Fill(DataTable table)
        {
            // Fill runs the command on PostgreSQL through Npgsql. The real adapter runs it against
            // an Oracle database.
            return new NpgsqlDataAdapter(SelectCommand.command).Fill(table);
        }
    }
}
