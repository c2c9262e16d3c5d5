// A stand-in for OleDb with the Jet engine, for hosts that lack them (Mono implements no OleDb and
// there is no Jet engine). It holds only what the DownloadBlob sample pages call. The database is
// the file named by "Data Source=": a DataSet written as XML with its schema (see GARBEREX.mdb).
// It runs the statements the pages send: SELECT <columns> FROM <table> [WHERE <column> = ?],
// SELECT MAX(<column>) FROM <table>, and INSERT INTO <table>(<columns>) VALUES (?, ...), which
// OleDbDataAdapter.Update runs for added rows.
using System.Collections;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer = 3,
        VarWChar = 202,
        VarBinary = 204
    }

    public class OleDbConnection
    {
        private readonly string path;
        internal DataSet Database;

        public OleDbConnection(string connectionString)
        {
            this.path = Regex.Match(connectionString, "Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar);
        }

        public void Open()
        {
            if (!File.Exists(this.path))
            {
                throw new FileNotFoundException("Could not find file '" + this.path + "'.", this.path);
            }
            this.Database = new DataSet();
            this.Database.ReadXml(this.path, XmlReadMode.ReadSchema);
        }

        public void Close()
        {
            this.Database = null;
        }

        internal void Save()
        {
            this.Database.WriteXml(this.path, XmlWriteMode.WriteSchema);
        }
    }

    public class OleDbParameter
    {
        public OleDbParameter(string name, OleDbType dataType, int size, string sourceColumn)
        {
            this.SourceColumn = sourceColumn;
        }

        public OleDbParameter(string name, OleDbType dataType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
            : this(name, dataType, size, sourceColumn)
        {
            this.Value = value;
        }

        public string SourceColumn { get; set; }
        public object Value { get; set; }
    }

    public class OleDbParameterCollection : Collection<OleDbParameter>
    {
        public new OleDbParameter Add(OleDbParameter parameter)
        {
            base.Add(parameter);
            return parameter;
        }

        public OleDbParameter Add(string name, OleDbType dataType)
        {
            return Add(new OleDbParameter(name, dataType, 0, null));
        }
    }

    public class OleDbCommand
    {
        private static readonly Regex SelectStatement = new Regex(@"^SELECT\s+(?<columns>.+?)\s+FROM\s+(?<table>\w+)(\s+WHERE\s+(?<key>\w+)\s*=\s*\?)?$", RegexOptions.IgnoreCase);
        private static readonly Regex InsertStatement = new Regex(@"^INSERT\s+INTO\s+(?<table>\w+)\s*\((?<columns>[^)]*)\)\s*VALUES\s*\(\s*\?(\s*,\s*\?)*\s*\)$", RegexOptions.IgnoreCase);
        private readonly string commandText;
        private readonly OleDbConnection connection;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            this.commandText = commandText.Trim();
            this.connection = connection;
            this.Parameters = new OleDbParameterCollection();
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OleDbDataReader(ExecuteSelect().CreateDataReader());
        }

        internal DataTable ExecuteSelect()
        {
            Match match = Parse(SelectStatement);
            DataTable table = Table(match);
            DataRow[] rows = table.Rows.Cast<DataRow>().ToArray();
            if (match.Groups["key"].Success)
            {
                DataColumn key = table.Columns[match.Groups["key"].Value];
                object value = Convert.ChangeType(this.Parameters[0].Value, key.DataType);
                rows = rows.Where(row => row[key].Equals(value)).ToArray();
            }

            DataTable result = new DataTable("Table");
            Match max = Regex.Match(match.Groups["columns"].Value, @"^MAX\((\w+)\)$", RegexOptions.IgnoreCase);
            if (max.Success)
            {
                DataColumn column = table.Columns[max.Groups[1].Value];
                object[] values = rows.Select(row => row[column]).Where(value => value != DBNull.Value).ToArray();
                result.Columns.Add("Expr1000", column.DataType);
                result.Rows.Add(values.Length == 0 ? DBNull.Value : values.Max());
            }
            else
            {
                DataColumn[] columns = Columns(table, match.Groups["columns"].Value);
                foreach (DataColumn column in columns)
                {
                    result.Columns.Add(column.ColumnName, column.DataType);
                }
                foreach (DataRow row in rows)
                {
                    result.Rows.Add(columns.Select(column => row[column]).ToArray());
                }
            }
            result.AcceptChanges();
            return result;
        }

        internal void ExecuteInsert()
        {
            Match match = Parse(InsertStatement);
            DataTable table = Table(match);
            DataColumn[] columns = Columns(table, match.Groups["columns"].Value);
            DataRow row = table.NewRow();
            for (int i = 0; i < columns.Length; i++)
            {
                row[columns[i]] = this.Parameters[i].Value ?? DBNull.Value;
            }
            table.Rows.Add(row);
            this.connection.Save();
        }

        private Match Parse(Regex statement)
        {
            Match match = statement.Match(this.commandText);
            if (!match.Success)
            {
                throw new NotSupportedException("The stand-in for OleDb does not run this statement: " + this.commandText);
            }
            return match;
        }

        private DataTable Table(Match match)
        {
            DataTable table = this.connection.Database.Tables[match.Groups["table"].Value];
            if (table == null)
            {
                throw new InvalidOperationException("The database engine cannot find the input table '" + match.Groups["table"].Value + "'.");
            }
            return table;
        }

        private static DataColumn[] Columns(DataTable table, string names)
        {
            return names.Split(',').Select(name => table.Columns[name.Trim()]).ToArray();
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OleDbCommand selectCommand;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            this.selectCommand = new OleDbCommand(selectCommandText, selectConnection);
            this.MissingSchemaAction = MissingSchemaAction.Add;
        }

        public OleDbCommand InsertCommand { get; set; }
        public MissingSchemaAction MissingSchemaAction { get; set; }

        public int Fill(DataSet dataSet)
        {
            DataTable table = this.selectCommand.ExecuteSelect();
            dataSet.Merge(table, false, this.MissingSchemaAction);
            return table.Rows.Count;
        }

        /// <summary>
        /// Runs the insert command for each added row of the table "Table", each parameter
        /// taken from its source column.
        /// </summary>
        public int Update(DataSet dataSet)
        {
            DataRow[] added = dataSet.Tables["Table"].Select(null, null, DataViewRowState.Added);
            foreach (DataRow row in added)
            {
                foreach (OleDbParameter parameter in this.InsertCommand.Parameters)
                {
                    parameter.Value = row[parameter.SourceColumn];
                }
                this.InsertCommand.ExecuteInsert();
                row.AcceptChanges();
            }
            return added.Length;
        }
    }

    /// <summary>
    /// Reads a result through a DataTableReader.
    /// </summary>
    public class OleDbDataReader : DbDataReader
    {
        private readonly DataTableReader reader;

        internal OleDbDataReader(DataTableReader reader)
        {
            this.reader = reader;
        }

        public override int Depth { get { return this.reader.Depth; } }
        public override int FieldCount { get { return this.reader.FieldCount; } }
        public override bool HasRows { get { return this.reader.HasRows; } }
        public override bool IsClosed { get { return this.reader.IsClosed; } }
        public override int RecordsAffected { get { return this.reader.RecordsAffected; } }
        public override object this[int ordinal] { get { return this.reader[ordinal]; } }
        public override object this[string name] { get { return this.reader[name]; } }
        public override void Close() { this.reader.Close(); }
        public override bool GetBoolean(int ordinal) { return this.reader.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return this.reader.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return this.reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return this.reader.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return this.reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return this.reader.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return this.reader.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return this.reader.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return this.reader.GetDouble(ordinal); }
        public override IEnumerator GetEnumerator() { return this.reader.GetEnumerator(); }
        public override Type GetFieldType(int ordinal) { return this.reader.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return this.reader.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return this.reader.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return this.reader.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return this.reader.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return this.reader.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return this.reader.GetName(ordinal); }
        public override int GetOrdinal(string name) { return this.reader.GetOrdinal(name); }
        public override DataTable GetSchemaTable() { return this.reader.GetSchemaTable(); }
        public override string GetString(int ordinal) { return this.reader.GetString(ordinal); }
        public override object GetValue(int ordinal) { return this.reader.GetValue(ordinal); }
        public override int GetValues(object[] values) { return this.reader.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return this.reader.IsDBNull(ordinal); }
        public override bool NextResult() { return this.reader.NextResult(); }
        public override bool Read() { return this.reader.Read(); }
    }
}
