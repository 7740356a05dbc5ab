// Stand-in for the Oracle.ManagedDataAccess.Client connection and command (ODP.NET managed driver), which cannot be had
// here: no net48 package of it is served and there is no Oracle server. The connection refuses to open, so every Oracle
// import ends in its report's connection error.
using System;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        public const string NotAvailableMessage = "Oracle client is not available: Oracle.ManagedDataAccess is a stand-in that cannot connect to an Oracle database.";

        private ConnectionState state = ConnectionState.Closed;

        public OracleConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string Database => string.Empty;

        public override string DataSource => string.Empty;

        public override string ServerVersion => string.Empty;

        public override ConnectionState State => this.state;

        public override void Open()
        {
            throw new NotSupportedException(NotAvailableMessage);
        }

        public override void Close()
        {
            this.state = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException(NotAvailableMessage);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException(NotAvailableMessage);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand(null, this);
        }
    }

    public sealed class OracleCommand : DbCommand
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
            this.CommandText = commandText;
            this.DbConnection = connection;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbParameterCollection DbParameterCollection => null;

        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
        }

        public override int ExecuteNonQuery()
        {
            throw new InvalidOperationException(OracleConnection.NotAvailableMessage);
        }

        public override object ExecuteScalar()
        {
            throw new InvalidOperationException(OracleConnection.NotAvailableMessage);
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotSupportedException(OracleConnection.NotAvailableMessage);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            throw new InvalidOperationException(OracleConnection.NotAvailableMessage);
        }
    }
}
