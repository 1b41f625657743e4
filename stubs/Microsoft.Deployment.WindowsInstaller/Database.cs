// Stands in for the WiX DTF library's Database, View and Record over the package database of an
// install session: tables held in memory, read and written with the installer's SQL in its
// plainest form: SELECT columns FROM table [WHERE column = 'text' | number | ? [AND ...]] and
// INSERT INTO table (columns) VALUES ('text' | number | ?, ...) [TEMPORARY]. The session's
// database is read-only, as the installer opens the package: only TEMPORARY rows (kept for the
// session alone) may be added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public sealed class Record : IDisposable
    {
        private readonly object[] _fields;

        public Record(int fieldCount)
        {
            _fields = new object[fieldCount + 1];
        }

        public Record(params object[] fields)
            : this(fields.Length)
        {
            Array.Copy(fields, 0, _fields, 1, fields.Length);
        }

        public int FieldCount => _fields.Length - 1;

        /// <summary>Field 1..FieldCount; field 0 is the record's format text.</summary>
        public object this[int field]
        {
            get { return _fields[field]; }
            set { _fields[field] = value; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A table of the package: its name and column names, in order.</summary>
    public sealed class TableInfo
    {
        internal readonly List<object[]> Rows = new List<object[]>();

        public TableInfo(string name, params string[] columns)
        {
            Name = name;
            Columns = columns;
        }

        public string Name { get; }

        public IList<string> Columns { get; }

        public string SqlInsertString =>
            string.Format("INSERT INTO `{0}` ({1}) VALUES ({2})", Name,
                string.Join(", ", Columns.Select(c => "`" + c + "`")), string.Join(", ", Columns.Select(c => "?")));

        internal int ColumnIndex(string column)
        {
            int index = Columns.IndexOf(column);
            if (index < 0)
                throw new InvalidOperationException(string.Format("Column '{0}' is not in table '{1}'", column, Name));
            return index;
        }
    }

    public sealed class TableCollection
    {
        private readonly Dictionary<string, TableInfo> _tables = new Dictionary<string, TableInfo>(StringComparer.Ordinal);

        internal TableCollection(IEnumerable<TableInfo> tables)
        {
            foreach (var table in tables)
                _tables.Add(table.Name, table);
        }

        /// <summary>The table, or null when the package has none of that name.</summary>
        public TableInfo this[string table] => _tables.TryGetValue(table, out var info) ? info : null;
    }

    public sealed class Database
    {
        /// <summary>The package with <paramref name="tables"/>, read-only as in an install session.</summary>
        public Database(params TableInfo[] tables)
        {
            Tables = new TableCollection(tables);
        }

        public TableCollection Tables { get; }

        public View OpenView(string sqlFormat, params object[] args)
        {
            return new View(this, Format(sqlFormat, args));
        }

        /// <summary>Every field of every row the query gives, in order.</summary>
        public IList ExecuteQuery(string sqlFormat, params object[] args)
        {
            var view = OpenView(sqlFormat, args);
            view.Execute();
            var values = new ArrayList();
            foreach (var row in view.Result)
                values.AddRange(row);
            view.Close();
            return values;
        }

        private static string Format(string sqlFormat, object[] args)
        {
            return args == null || args.Length == 0 ? sqlFormat : string.Format(CultureInfo.InvariantCulture, sqlFormat, args);
        }
    }

    public sealed class View : IDisposable
    {
        private static readonly Regex Select = new Regex(@"^\s*SELECT\s+(?<columns>.+?)\s+FROM\s+`?(?<table>\w+)`?(\s+WHERE\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Insert = new Regex(@"^\s*INSERT\s+INTO\s+`?(?<table>\w+)`?\s*\((?<columns>[^)]*)\)\s*VALUES\s*\((?<values>[^)]*)\)(?<temporary>\s+TEMPORARY)?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Condition = new Regex(@"^`?(?<column>\w+)`?\s*=\s*(?<value>.+)$", RegexOptions.Singleline);
        private static readonly Regex Value = new Regex(@"'(?<text>[^']*)'|(?<number>-?\d+)|(?<parameter>\?)", RegexOptions.Singleline);

        private readonly Database _database;
        private readonly string _sql;

        internal View(Database database, string sql)
        {
            _database = database;
            _sql = sql;
        }

        internal List<object[]> Result { get; } = new List<object[]>();

        public void Execute(Record executeParams = null)
        {
            int parameter = 0;
            object Bind(string literal)
            {
                var match = Value.Match(literal.Trim());
                if (!match.Success || match.Length != literal.Trim().Length)
                    throw new InvalidOperationException("Bad query syntax: " + _sql);
                if (match.Groups["text"].Success) return match.Groups["text"].Value;
                if (match.Groups["number"].Success) return int.Parse(match.Groups["number"].Value, CultureInfo.InvariantCulture);
                return executeParams[++parameter];
            }

            Result.Clear();
            var select = Select.Match(_sql);
            if (select.Success)
            {
                var table = Table(select.Groups["table"].Value);
                var columns = select.Groups["columns"].Value.Trim() == "*"
                    ? Enumerable.Range(0, table.Columns.Count).ToArray()
                    : select.Groups["columns"].Value.Split(',').Select(c => table.ColumnIndex(c.Trim().Trim('`'))).ToArray();
                var conditions = new List<KeyValuePair<int, object>>();
                if (select.Groups["where"].Success)
                    foreach (var part in Regex.Split(select.Groups["where"].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                    {
                        var condition = Condition.Match(part.Trim());
                        if (!condition.Success)
                            throw new InvalidOperationException("Bad query syntax: " + _sql);
                        conditions.Add(new KeyValuePair<int, object>(table.ColumnIndex(condition.Groups["column"].Value), Bind(condition.Groups["value"].Value)));
                    }
                lock (table.Rows)
                    Result.AddRange(table.Rows
                        .Where(row => conditions.All(c => Equals(Convert.ToString(row[c.Key], CultureInfo.InvariantCulture), Convert.ToString(c.Value, CultureInfo.InvariantCulture))))
                        .Select(row => columns.Select(c => row[c]).ToArray()));
                return;
            }

            var insert = Insert.Match(_sql);
            if (!insert.Success)
                throw new InvalidOperationException("Bad query syntax: " + _sql);
            var target = Table(insert.Groups["table"].Value);
            if (!insert.Groups["temporary"].Success)
                throw new InvalidOperationException("The database is read-only: " + _sql);
            var names = insert.Groups["columns"].Value.Split(',').Select(c => target.ColumnIndex(c.Trim().Trim('`'))).ToArray();
            var values = insert.Groups["values"].Value.Split(',');
            if (names.Length != values.Length)
                throw new InvalidOperationException("Bad query syntax: " + _sql);
            var newRow = new object[target.Columns.Count];
            for (int i = 0; i < names.Length; i++)
                newRow[names[i]] = Bind(values[i]);
            lock (target.Rows)
                target.Rows.Add(newRow);
        }

        private TableInfo Table(string name)
        {
            return _database.Tables[name] ?? throw new InvalidOperationException(string.Format("Table '{0}' is not in the database", name));
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}
