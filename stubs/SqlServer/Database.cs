// Part of the stand-in for Microsoft SQL Server (see Program.cs): tables held in memory and the statements that run on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
	/// <summary>
	/// A column's declared type: bigint, bit, decimal(precision, scale) or nvarchar(length).
	/// </summary>
	public record ColumnType(string Name, int Length = 0, byte Precision = 0, byte Scale = 0);

	public record Column(string Name, ColumnType Type, bool Nullable);

	/// <summary>
	/// A table, a table type or a table-valued parameter: its columns and its rows.
	/// </summary>
	public class Table
	{
		public Table(string name, List<Column> columns, string? primaryKey = null)
		{
			Name = name;
			Columns = columns;
			PrimaryKey = primaryKey;
		}

		public string Name { get; }

		public List<Column> Columns { get; }

		public string? PrimaryKey { get; }

		public List<object?[]> Rows { get; set; } = new();

		public int ColumnIndex(string name)
		{
			int index = Columns.FindIndex(column => string.Equals(column.Name, name, StringComparison.OrdinalIgnoreCase));
			return index >= 0 ? index : throw new Exception($"Invalid column name '{name}'.");
		}
	}

	/// <summary>
	/// The rows a statement returns, with their columns.
	/// </summary>
	public record ResultSet(List<Column> Columns, List<object?[]> Rows);

	/// <summary>
	/// The schemas, tables and table types of one database, and the statements that _1099_MISC_DatabaseOperations sends.
	/// </summary>
	public class Database
	{
		public const string NAME = @"(?:\[[^\]]+\]|[\w-]+)";
		public const string TABLE = NAME + @"\." + NAME;
		public const string COLUMN_REFERENCE = @"(?:\w+\.)?" + NAME;
		public const string JOIN = @" FROM (?<table>" + TABLE + @") (?<tableAlias>\w+) INNER JOIN @(?<source>\w+) (?<sourceAlias>\w+) ON (?<left>" + COLUMN_REFERENCE + @") = (?<right>" + COLUMN_REFERENCE + @")$";
		public const RegexOptions OPTIONS = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

		private static readonly Regex ColumnDefinition = new(@"^(?<name>" + NAME + @") (?<type>BIGINT|BIT|NVARCHAR ?\((?<length>\d+)\)|DECIMAL ?\((?<precision>\d+) ?, ?(?<scale>\d+)\))(?<notNull> NOT NULL| NULL)?(?<key> PRIMARY KEY)?$", OPTIONS);
		private static readonly Regex CreateSchema = new(@"^CREATE SCHEMA (?<name>" + NAME + @")$", OPTIONS);
		private static readonly Regex CreateTable = new(@"^CREATE (?<kind>TABLE|TYPE) (?<name>" + TABLE + @")(?: AS TABLE)? ?\((?<columns>.*)\)$", OPTIONS);
		private static readonly Regex CatalogQuery = new(@"^SELECT c\.name AS ColumnName FROM sys\.table_types tt .* WHERE tt\.name ?= ?@(?<type>\w+) AND s\.name ?= ?@(?<schema>\w+) ORDER BY tt\.name, c\.column_id$", OPTIONS);
		private static readonly Regex Insert = new(@"^INSERT INTO (?<table>" + TABLE + @") ?\((?<columns>[^)]*)\) ?SELECT (?<values>.*) FROM @(?<source>\w+)$", OPTIONS);
		private static readonly Regex Update = new(@"^UPDATE (?<alias>\w+) SET (?<assignments>.*)" + JOIN, OPTIONS);
		private static readonly Regex Select = new(@"^SELECT (?<columns>.*)" + JOIN, OPTIONS);
		private static readonly Regex Delete = new(@"^DELETE (?<alias>\w+)" + JOIN, OPTIONS);

		private readonly HashSet<string> _schemas = new(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Table> _tables = new(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Table> _tableTypes = new(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Runs a T-SQL script of CREATE SCHEMA, CREATE TABLE and CREATE TYPE ... AS TABLE statements, in batches split by GO.
		/// </summary>
		public void RunScript(string script)
		{
			script = Regex.Replace(script, "--[^\n]*", string.Empty);
			foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | OPTIONS).Select(Normalize).Where(batch => batch.Length > 0))
			{
				Match match;
				if ((match = CreateSchema.Match(batch)).Success)
				{
					_schemas.Add(Unquote(match.Groups["name"].Value));
				}
				else if ((match = CreateTable.Match(batch)).Success)
				{
					string name = QualifiedName(match.Groups["name"].Value);
					if (!_schemas.Contains(name.Split('.')[0]))
					{
						throw new Exception($"The specified schema name \"{name.Split('.')[0]}\" either does not exist or you do not have permission to use it.");
					}
					Table table = ParseColumns(name, match.Groups["columns"].Value);
					(match.Groups["kind"].Value.Equals("TABLE", StringComparison.OrdinalIgnoreCase) ? _tables : _tableTypes)[name] = table;
				}
				else
				{
					throw new Exception($"Statement not supported: {batch}");
				}
			}
		}

		/// <summary>
		/// The rows of every table, copied, to be put back by Restore.
		/// </summary>
		public Dictionary<string, List<object?[]>> Snapshot()
		{
			return _tables.ToDictionary(table => table.Key, table => table.Value.Rows.Select(row => (object?[])row.Clone()).ToList());
		}

		public void Restore(Dictionary<string, List<object?[]>> snapshot)
		{
			foreach (KeyValuePair<string, List<object?[]>> table in snapshot)
			{
				_tables[table.Key].Rows = table.Value;
			}
		}

		/// <summary>
		/// The table type that a table-valued parameter names, holding the parameter's rows converted to its column types.
		/// </summary>
		public Table TableValue(string schema, string typeName, List<object?[]> rows)
		{
			string name = schema + "." + typeName;
			if (!_tableTypes.TryGetValue(name, out Table? type))
			{
				throw new Exception($"Cannot find data type {name}.");
			}
			if (rows.Any(row => row.Length != type.Columns.Count))
			{
				throw new Exception($"The table-valued parameter does not have the {type.Columns.Count} columns of {name}.");
			}
			return new(name, type.Columns) { Rows = rows.Select(row => ConvertRow(row, type.Columns)).ToList() };
		}

		/// <summary>
		/// Runs one statement with its parameters (strings or tables); returns its result set, if any, and the rows it affected.
		/// </summary>
		public (ResultSet? Result, int RowCount) Execute(string sql, Dictionary<string, object?> parameters)
		{
			sql = Normalize(sql);
			Match match;
			if ((match = CatalogQuery.Match(sql)).Success)
			{
				string name = Parameter<string>(parameters, match.Groups["schema"].Value) + "." + Parameter<string>(parameters, match.Groups["type"].Value);
				List<object?[]> rows = _tableTypes.TryGetValue(name, out Table? type) ? type.Columns.Select(column => new object?[] { column.Name }).ToList() : new();
				return (new(new() { new("ColumnName", new("nvarchar", 128), false) }, rows), rows.Count);
			}
			if ((match = Insert.Match(sql)).Success)
			{
				return (null, RunInsert(FindTable(match.Groups["table"].Value), Parameter<Table>(parameters, match.Groups["source"].Value), SplitList(match.Groups["columns"].Value), SplitList(match.Groups["values"].Value)));
			}
			// Only a few fixed statement shapes are recognised here: a catalog query on table-type
			// columns, INSERT ... SELECT from a parameter, and SELECT, UPDATE or DELETE joining
			// one table to one parameter on a single equality. Anything else throws, even where
			// SQL Server would run it.
			Match join = Regex.Match(sql, JOIN, OPTIONS);
			if (!join.Success)
			{
				throw new Exception($"Statement not supported: {sql}");
			}
			Table table = FindTable(join.Groups["table"].Value);
			Table source = Parameter<Table>(parameters, join.Groups["source"].Value);
			Dictionary<string, Table> aliases = new(StringComparer.OrdinalIgnoreCase)
			{
				[join.Groups["tableAlias"].Value] = table,
				[join.Groups["sourceAlias"].Value] = source
			};
			List<(object?[] Row, object?[] Source)> matches = Join(table, source, aliases, join.Groups["left"].Value, join.Groups["right"].Value);
			if ((match = Select.Match(sql)).Success)
			{
				List<(Table Table, int Index)> columns = SplitList(match.Groups["columns"].Value).Select(column => Resolve(aliases, column)).ToList();
				List<object?[]> rows = matches.Select(pair => columns.Select(column => column.Table == table ? pair.Row[column.Index] : pair.Source[column.Index]).ToArray()).ToList();
				return (new(columns.Select(column => column.Table.Columns[column.Index]).ToList(), rows), rows.Count);
			}
			if ((match = Update.Match(sql)).Success && aliases.GetValueOrDefault(match.Groups["alias"].Value) == table)
			{
				return (null, RunUpdate(table, aliases, matches, SplitList(match.Groups["assignments"].Value)));
			}
			if ((match = Delete.Match(sql)).Success && aliases.GetValueOrDefault(match.Groups["alias"].Value) == table)
			{
				HashSet<object?[]> deleted = matches.Select(pair => pair.Row).ToHashSet();
				table.Rows = table.Rows.Where(row => !deleted.Contains(row)).ToList();
				return (null, deleted.Count);
			}
			throw new Exception($"Statement not supported: {sql}");
		}

		private int RunInsert(Table table, Table source, List<string> columns, List<string> values)
		{
			if (columns.Count != values.Count)
			{
				throw new Exception("There are fewer columns in the INSERT statement than values specified in the VALUES clause.");
			}
			Dictionary<string, Table> aliases = new() { [string.Empty] = source };
			List<int> targets = columns.Select(column => table.ColumnIndex(Unquote(column))).ToList();
			List<int> sources = values.Select(value => Resolve(aliases, value).Index).ToList();
			List<object?[]> inserted = source.Rows.Select(sourceRow =>
			{
				object?[] row = new object?[table.Columns.Count];
				for (int i = 0; i < targets.Count; i++)
				{
					row[targets[i]] = sourceRow[sources[i]];
				}
				return ConvertRow(row, table.Columns);
			}).ToList();
			if (table.PrimaryKey != null)
			{
				int key = table.ColumnIndex(table.PrimaryKey);
				HashSet<object?> keys = table.Rows.Select(row => row[key]).ToHashSet();
				foreach (object?[] row in inserted)
				{
					if (!keys.Add(row[key]))
					{
						throw new Exception($"Violation of PRIMARY KEY constraint 'PK_{table.Name}'. Cannot insert duplicate key in object '{table.Name}'. The duplicate key value is ({row[key]}).");
					}
				}
			}
			table.Rows.AddRange(inserted);
			return inserted.Count;
		}

		private static int RunUpdate(Table table, Dictionary<string, Table> aliases, List<(object?[] Row, object?[] Source)> matches, List<string> assignments)
		{
			List<(int Target, (Table Table, int Index) Value)> sets = assignments.Select(assignment =>
			{
				string[] sides = assignment.Split('=');
				(Table target, int index) = Resolve(aliases, sides[0].Trim());
				return target == table ? (index, Resolve(aliases, sides[^1].Trim())) : throw new Exception($"The column {sides[0].Trim()} cannot be updated.");
			}).ToList();
			List<(object?[] Row, object?[] Values)> changes = matches.Select(pair =>
			{
				object?[] values = (object?[])pair.Row.Clone();
				foreach ((int target, (Table source, int index)) in sets)
				{
					values[target] = source == table ? pair.Row[index] : pair.Source[index];
				}
				return (pair.Row, ConvertRow(values, table.Columns));
			}).ToList();
			foreach ((object?[] row, object?[] values) in changes)
			{
				values.CopyTo(row, 0);
			}
			return changes.Count;
		}

		/// <summary>
		/// The pairs of a table's rows and a parameter's rows whose values in the two columns of the ON clause are equal.
		/// </summary>
		private static List<(object?[] Row, object?[] Source)> Join(Table table, Table source, Dictionary<string, Table> aliases, string left, string right)
		{
			(Table Table, int Index) leftColumn = Resolve(aliases, left);
			(Table Table, int Index) rightColumn = Resolve(aliases, right);
			(int tableColumn, int sourceColumn) = leftColumn.Table == source ? (rightColumn.Index, leftColumn.Index) : (leftColumn.Index, rightColumn.Index);
			// Each table row is paired with only the first parameter row whose value is equal
			// (Take(1)). This is unlike SQL Server, whose INNER JOIN returns a row for every
			// matching pair.
			return table.Rows
				.SelectMany(row => source.Rows.Where(sourceRow => row[tableColumn] != null && Equals(row[tableColumn], sourceRow[sourceColumn])).Take(1).Select(sourceRow => (row, sourceRow)))
				.ToList();
		}

		/// <summary>
		/// The table and column index of a column reference such as a.[Id], b.Id or [Id].
		/// </summary>
		private static (Table Table, int Index) Resolve(Dictionary<string, Table> aliases, string reference)
		{
			string[] parts = reference.Split('.', 2);
			// A column reference without an alias binds to aliases.Keys.First(). SQL Server
			// instead binds it to whichever table has that column, and reports an error when both
			// tables have it.
			string alias = parts.Length == 2 ? parts[0] : aliases.Keys.First();
			if (!aliases.TryGetValue(alias, out Table? table))
			{
				throw new Exception($"The multi-part identifier \"{reference}\" could not be bound.");
			}
			return (table, table.ColumnIndex(Unquote(parts[^1])));
		}

		private Table FindTable(string name)
		{
			name = QualifiedName(name);
			return _tables.TryGetValue(name, out Table? table) ? table : throw new Exception($"Invalid object name '{name}'.");
		}

		private static T Parameter<T>(Dictionary<string, object?> parameters, string name) where T : class
		{
			return parameters.TryGetValue(name, out object? value) && value is T typed ? typed : throw new Exception($"Must declare the variable \"@{name}\".");
		}

		private static Table ParseColumns(string name, string definitions)
		{
			List<Column> columns = new();
			string? primaryKey = null;
			foreach (string definition in SplitList(definitions))
			{
				Match match = ColumnDefinition.Match(definition);
				if (!match.Success)
				{
					throw new Exception($"Column definition not supported: {definition}");
				}
				string column = Unquote(match.Groups["name"].Value);
				string type = match.Groups["type"].Value.ToLowerInvariant();
				ColumnType columnType = type.StartsWith("nvarchar") ? new("nvarchar", int.Parse(match.Groups["length"].Value))
					: type.StartsWith("decimal") ? new("decimal", 0, byte.Parse(match.Groups["precision"].Value), byte.Parse(match.Groups["scale"].Value))
					: new(type);
				bool key = match.Groups["key"].Success;
				primaryKey = key ? column : primaryKey;
				columns.Add(new(column, columnType, !key && !match.Groups["notNull"].Value.Contains("NOT", StringComparison.OrdinalIgnoreCase)));
			}
			return new(name, columns, primaryKey);
		}

		private static object?[] ConvertRow(object?[] values, List<Column> columns)
		{
			return values.Select((value, i) => value == null && !columns[i].Nullable
				? throw new Exception($"Cannot insert the value NULL into column '{columns[i].Name}'; column does not allow nulls.")
				: ConvertValue(value, columns[i].Type)).ToArray();
		}

		/// <summary>
		/// A value converted to a declared type, as SQL Server converts nvarchar to it.
		/// </summary>
		private static object? ConvertValue(object? value, ColumnType type)
		{
			if (value == null)
			{
				return null;
			}
			string text = Convert.ToString(value, CultureInfo.InvariantCulture)!.Trim();
			switch (type.Name)
			{
				case "bigint" when long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number):
					return number;
				case "bit" when text is "1" or "0" || bool.TryParse(text, out _):
					return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
				case "decimal" when decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount):
					amount = Math.Round(amount, type.Scale, MidpointRounding.AwayFromZero);
					if (Math.Abs(amount) >= (decimal)Math.Pow(10, type.Precision - type.Scale))
					{
						throw new Exception("Arithmetic overflow error converting nvarchar to data type numeric.");
					}
					return amount;
				case "nvarchar":
					string result = Convert.ToString(value, CultureInfo.InvariantCulture)!;
					return result.Length <= type.Length ? result : throw new Exception("String or binary data would be truncated.");
				default:
					throw new Exception($"Conversion failed when converting the nvarchar value '{text}' to data type {type.Name}.");
			}
		}

		/// <summary>
		/// The items of a comma-separated list, commas inside parentheses left alone.
		/// </summary>
		private static List<string> SplitList(string list)
		{
			List<string> items = new();
			int depth = 0;
			int start = 0;
			for (int i = 0; i <= list.Length; i++)
			{
				if (i == list.Length || (list[i] == ',' && depth == 0))
				{
					items.Add(list[start..i].Trim());
					start = i + 1;
				}
				else
				{
					depth += list[i] == '(' ? 1 : list[i] == ')' ? -1 : 0;
				}
			}
			return items.Where(item => item.Length > 0).ToList();
		}

		private static string Normalize(string sql)
		{
			return Regex.Replace(sql, @"\s+", " ").Trim().TrimEnd(';').Trim();
		}

		private static string QualifiedName(string name)
		{
			return string.Join(".", Regex.Matches(name, NAME).Select(part => Unquote(part.Value)));
		}

		private static string Unquote(string name)
		{
			return name.Trim().TrimStart('[').TrimEnd(']');
		}
	}
}
