// Stand-in for SQL Server, not a database engine of its own: it runs the T-SQL that the
// archiver sends (batches, stored procedures, sp_executesql) on SQLite through Mono.Data.Sqlite,
// translating only what SQLite lacks: TOP, + between strings, CAST to datetime, (max) types,
// OFFSET/FETCH, ISNULL, YEAR/MONTH/DAY, INFORMATION_SCHEMA views (SCHEMATA lists the database
// files), and the procedure statements CREATE/DROP PROCEDURE, DECLARE, SET and EXEC. Procedures
// are kept in the table tsql_procedures of the same SQLite file.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	public enum ColumnType { Int, Float, DateTime, Bit, NVarChar, VarBinary }

	/// <summary>
	/// One result set: column names, their types and the rows (object arrays, DBNull for null).
	/// </summary>
	public class ResultSet
	{
		public string[] Names;
		public ColumnType[] Types;
		public ArrayList Rows = new ArrayList();
	}

	/// <summary>
	/// A parameter of an RPC call; TypeInfo is the parameter's TDS type, sent back with an
	/// output value.
	/// </summary>
	public class SqlParam
	{
		public string Name;
		public object Value;
		public bool Output;
		public bool IsString;
		public byte[] TypeInfo;
	}

	/// <summary>
	/// An error reported to the client as an ERROR token.
	/// </summary>
	public class TSqlException : Exception
	{
		public int Number;

		public TSqlException(int number, string message) : base(message)
		{
			Number = number;
		}
	}

	public class TSqlRunner : IDisposable
	{
		public const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
		private static readonly Regex reCreateProc = new Regex(@"^CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static readonly Regex reDropProc = new Regex(@"^DROP\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static readonly Regex reDeclare = new Regex(@"^DECLARE\s+(@\w+)\s+(?:AS\s+)?(\w+(?:\s*\([^)]*\))?)\s*(?:=\s*(.*))?$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static readonly Regex reSet = new Regex(@"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static readonly Regex reExec = new Regex(@"^EXEC(?:UTE)?\s*\((.*)\)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static readonly Regex reParam = new Regex(@"^(@\w+)\s+(?:AS\s+)?(\w+(?:\s*\([^)]*\))?)\s*(?:=\s*(.*?))?\s*(OUT|OUTPUT)?$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static readonly Regex reToken = new Regex(@"\G(?:(?<ws>\s+|--[^\n]*)|(?<str>'(?:[^']|'')*')|(?<id>\[[^\]]*\]|""[^""]*"")|(?<var>@@?\w+)|(?<num>\d+(?:\.\d+)?)|(?<word>\w+)|(?<sym><=|>=|<>|!=|\|\||.))", RegexOptions.Singleline);

		private static bool bFunctionsRegistered = false;
		private SqliteConnection conn;
		private string strDataDir;

		public TSqlRunner(string strFile)
		{
			lock (typeof(TSqlRunner))
			{
				if (!bFunctionsRegistered)
				{
					SqliteFunction.RegisterFunction(typeof(YearFunction));
					SqliteFunction.RegisterFunction(typeof(MonthFunction));
					SqliteFunction.RegisterFunction(typeof(DayFunction));
					SqliteFunction.RegisterFunction(typeof(DateTimeFunction));
					SqliteFunction.RegisterFunction(typeof(FullTextFunction));
					bFunctionsRegistered = true;
				}
			}
			strDataDir = System.IO.Path.GetDirectoryName(strFile);
			conn = new SqliteConnection("Data Source=" + strFile + ";Version=3;");
			conn.Open();
			Exec("PRAGMA busy_timeout = 10000");
			Exec("CREATE TABLE IF NOT EXISTS tsql_procedures (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT)");
		}

		public void Dispose()
		{
			conn.Close();
		}

		private void Exec(string sql)
		{
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			cmd.ExecuteNonQuery();
			cmd.Dispose();
		}

		#region Batches and procedures

		/// <summary>
		/// Runs a SQL batch; CREATE PROCEDURE must stand alone in its batch, as on SQL Server.
		/// </summary>
		public void ExecuteBatch(string sql, ArrayList results)
		{
			Match m = reCreateProc.Match(sql.Trim());
			if (m.Success)
			{
				if (FindProcedure(m.Groups[1].Value) != null)
					throw new TSqlException(2714, "There is already an object named '" + m.Groups[1].Value + "' in the database.");
				SqliteCommand cmd = new SqliteCommand("INSERT INTO tsql_procedures (name, definition) VALUES (@name, @def)", conn);
				cmd.Parameters.Add(new SqliteParameter("@name", m.Groups[1].Value));
				cmd.Parameters.Add(new SqliteParameter("@def", sql.Trim()));
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				results.Add(null);
				return;
			}
			Run(sql, NewScope(), NewScope(), results);
		}

		/// <summary>
		/// Runs a stored procedure, or sp_executesql, with the RPC's parameters; output values
		/// are written back into the parameters.
		/// </summary>
		public void ExecuteProcedure(string strName, ArrayList parameters, ArrayList results)
		{
			Hashtable vars = NewScope();
			Hashtable stringVars = NewScope();
			string body;
			int iFirst = 0;
			if (String.Compare(strName, "sp_executesql", true) == 0)
			{
				body = (string)((SqlParam)parameters[0]).Value;
				iFirst = 2;
			}
			else
			{
				string def = FindProcedure(strName);
				if (def == null)
					throw new TSqlException(2812, "Could not find stored procedure '" + strName + "'.");
				Match m = reCreateProc.Match(def);
				body = m.Groups[3].Value;
				ArrayList declared = SplitTopLevel(m.Groups[2].Value.Trim().TrimStart('(').TrimEnd(')'), ',');
				for (int i = 0; i < declared.Count; i++)
				{
					Match p = reParam.Match(((string)declared[i]).Trim());
					if (!p.Success)
						continue;
					vars[p.Groups[1].Value] = p.Groups[3].Success && p.Groups[3].Value.Length > 0 ? Eval(p.Groups[3].Value, NewScope(), NewScope()) : null;
					if (IsStringType(p.Groups[2].Value))
						stringVars[p.Groups[1].Value] = true;
				}
			}
			for (int i = iFirst; i < parameters.Count; i++)
			{
				SqlParam prm = (SqlParam)parameters[i];
				vars[prm.Name] = prm.Value;
				if (prm.IsString)
					stringVars[prm.Name] = true;
			}
			Run(body, vars, stringVars, results);
			foreach (SqlParam prm in parameters)
			{
				if (prm.Output)
					prm.Value = vars[prm.Name];
			}
		}

		private string FindProcedure(string strName)
		{
			SqliteCommand cmd = new SqliteCommand("SELECT definition FROM tsql_procedures WHERE name = @name", conn);
			cmd.Parameters.Add(new SqliteParameter("@name", strName));
			object def = cmd.ExecuteScalar();
			cmd.Dispose();
			return def as string;
		}

		private static Hashtable NewScope()
		{
			return new Hashtable(StringComparer.OrdinalIgnoreCase);
		}

		private static bool IsStringType(string strType)
		{
			strType = strType.ToLower();
			return strType.IndexOf("char") >= 0 || strType.IndexOf("text") >= 0;
		}

		/// <summary>
		/// Runs the statements of a batch or procedure body.
		/// </summary>
		private void Run(string body, Hashtable vars, Hashtable stringVars, ArrayList results)
		{
			foreach (string strStatement in SplitTopLevel(body, ';'))
			{
				string stmt = strStatement.Trim();
				if (stmt.Length == 0)
					continue;
				Match m;
				if ((m = reDeclare.Match(stmt)).Success)
				{
					if (IsStringType(m.Groups[2].Value))
						stringVars[m.Groups[1].Value] = true;
					vars[m.Groups[1].Value] = m.Groups[3].Success && m.Groups[3].Value.Length > 0 ? Eval(m.Groups[3].Value, vars, stringVars) : null;
				}
				else if ((m = reSet.Match(stmt)).Success)
				{
					vars[m.Groups[1].Value] = Eval(m.Groups[2].Value, vars, stringVars);
				}
				else if ((m = reExec.Match(stmt)).Success)
				{
					Run(Convert.ToString(Eval(m.Groups[1].Value, vars, stringVars)), NewScope(), NewScope(), results);
				}
				else if ((m = reDropProc.Match(stmt)).Success)
				{
					if (FindProcedure(m.Groups[1].Value) == null)
						throw new TSqlException(3701, "Cannot drop the procedure '" + m.Groups[1].Value + "', because it does not exist or you do not have permission.");
					SqliteCommand cmd = new SqliteCommand("DELETE FROM tsql_procedures WHERE name = @name", conn);
					cmd.Parameters.Add(new SqliteParameter("@name", m.Groups[1].Value));
					cmd.ExecuteNonQuery();
					cmd.Dispose();
					results.Add(null);
				}
				else
				{
					RunSql(stmt, vars, stringVars, results);
				}
			}
		}

		private object Eval(string expr, Hashtable vars, Hashtable stringVars)
		{
			ArrayList results = new ArrayList();
			RunSql("SELECT " + expr, vars, stringVars, results);
			ResultSet rs = (ResultSet)results[0];
			object value = ((object[])rs.Rows[0])[0];
			return value == DBNull.Value ? null : value;
		}

		/// <summary>
		/// Runs one translated statement on SQLite: a result set for a query, a row count for
		/// INSERT, UPDATE and DELETE.
		/// </summary>
		private void RunSql(string stmt, Hashtable vars, Hashtable stringVars, ArrayList results)
		{
			string sql = Translate(stmt, stringVars, strDataDir);
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			foreach (DictionaryEntry variable in vars)
			{
				if (Regex.IsMatch(sql, Regex.Escape((string)variable.Key) + @"\b", RegexOptions.IgnoreCase))
					cmd.Parameters.Add(new SqliteParameter((string)variable.Key, ToSqlite(variable.Value)));
			}
			SqliteDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				if (reader.FieldCount > 0)
				{
					ResultSet rs = new ResultSet();
					rs.Names = new string[reader.FieldCount];
					rs.Types = new ColumnType[reader.FieldCount];
					string[] declared = new string[reader.FieldCount];
					for (int i = 0; i < reader.FieldCount; i++)
					{
						rs.Names[i] = reader.GetName(i);
						declared[i] = reader.GetDataTypeName(i);
					}
					while (reader.Read())
					{
						object[] row = new object[reader.FieldCount];
						for (int i = 0; i < row.Length; i++)
							row[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
						rs.Rows.Add(row);
					}
					for (int i = 0; i < rs.Types.Length; i++)
						rs.Types[i] = ColumnTypeOf(declared[i], rs.Rows, i);
					results.Add(rs);
				}
				else if (Regex.IsMatch(stmt, @"^(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase))
					results.Add(reader.RecordsAffected);
				else
					results.Add(null);
			}
			catch (SqliteException ex)
			{
				// Every SQLite failure becomes error 50000 with SQLite's own message, while SQL
				// Server raises its specific numbers, such as 208 for an unknown object.
				throw new TSqlException(50000, ex.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
				cmd.Dispose();
			}
		}

		private static object ToSqlite(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is DateTime)
				return ((DateTime)value).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
			if (value is bool)
				return (bool)value ? 1L : 0L;
			return value;
		}

		/// <summary>
		/// The column's type from its declared type, or, for an expression, from its values.
		/// </summary>
		private static ColumnType ColumnTypeOf(string strDeclared, ArrayList rows, int iColumn)
		{
			string decl = strDeclared == null ? "" : strDeclared.ToLower();
			if (decl.IndexOf("char") >= 0 || decl.IndexOf("text") >= 0) return ColumnType.NVarChar;
			if (decl.IndexOf("int") >= 0) return ColumnType.Int;
			if (decl == "float" || decl == "real" || decl == "double" || decl.StartsWith("decimal") || decl.StartsWith("numeric") || decl == "money") return ColumnType.Float;
			if (decl == "bit") return ColumnType.Bit;
			if (decl.IndexOf("date") >= 0) return ColumnType.DateTime;
			if (decl.IndexOf("binary") >= 0 || decl == "image" || decl == "blob") return ColumnType.VarBinary;
			foreach (object[] row in rows)
			{
				object value = row[iColumn];
				if (value is long || value is int) return ColumnType.Int;
				if (value is double || value is decimal || value is float) return ColumnType.Float;
				if (value is bool) return ColumnType.Bit;
				if (value is DateTime) return ColumnType.DateTime;
				if (value is byte[]) return ColumnType.VarBinary;
				if (value is string)
					return Regex.IsMatch((string)value, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$") ? ColumnType.DateTime : ColumnType.NVarChar;
			}
			return ColumnType.NVarChar;
		}

		/// <summary>
		/// Splits at the separator where it stands outside quotes, brackets and parentheses.
		/// </summary>
		private static ArrayList SplitTopLevel(string text, char separator)
		{
			ArrayList parts = new ArrayList();
			int iDepth = 0;
			int iStart = 0;
			for (Match m = reToken.Match(text); m.Success; m = m.NextMatch())
			{
				if (m.Value == "(") iDepth++;
				else if (m.Value == ")") iDepth--;
				else if (iDepth == 0 && m.Value == separator.ToString())
				{
					parts.Add(text.Substring(iStart, m.Index - iStart));
					iStart = m.Index + 1;
				}
			}
			parts.Add(text.Substring(iStart));
			return parts;
		}

		#endregion

		#region Translation

		/// <summary>
		/// Rewrites the T-SQL that SQLite lacks into SQLite's own forms.
		/// </summary>
		public static string Translate(string sql, Hashtable stringVars, string strDataDir)
		{
			ArrayList tokens = new ArrayList();
			for (Match m = reToken.Match(sql); m.Success; m = m.NextMatch())
			{
				if (m.Groups["ws"].Success)
				{
					if (tokens.Count == 0 || (string)tokens[tokens.Count - 1] != " ")
						tokens.Add(" ");
				}
				else
					tokens.Add(m.Value);
			}
			string strLimit = null;
			for (int i = 0; i < tokens.Count; i++)
			{
				string tok = (string)tokens[i];
				string upper = tok.ToUpper();
				if (upper == "ISNULL" && Next(tokens, i) == "(")
					tokens[i] = "IFNULL";
				else if (tok == "(" && Next(tokens, i).ToUpper() == "MAX" && Next(tokens, NextIndex(tokens, i)) == ")")
				{
					int iEnd = NextIndex(tokens, NextIndex(tokens, i));
					tokens.RemoveRange(i, iEnd - i + 1);
					i--;
				}
				else if (tok == "+" && (IsStringOperand(Previous(tokens, i), stringVars) || IsStringOperand(Next(tokens, i), stringVars)))
					tokens[i] = "||";
				else if (upper == "TOP" && Regex.IsMatch(Next(tokens, i), @"^\d+$"))
				{
					strLimit = Next(tokens, i);
					tokens.RemoveRange(i, NextIndex(tokens, i) - i + 1);
					i--;
				}
				else if (upper == "CAST" && Next(tokens, i) == "(")
					TranslateCast(tokens, i);
				else if (upper == "OFFSET" && Regex.IsMatch(Next(tokens, i), @"^\d+$"))
					TranslateOffset(tokens, i);
				else if (upper == "INFORMATION_SCHEMA" && Next(tokens, i) == ".")
				{
					int iView = NextIndex(tokens, NextIndex(tokens, i));
					string strView = ((string)tokens[iView]).ToUpper();
					tokens.RemoveRange(i, iView - i + 1);
					// SCHEMATA lists the database files as catalogs here, while on SQL Server it
					// lists the schemas of the current database. Every view but SCHEMATA and
					// ROUTINES, COLUMNS included, gives the table list, unlike SQL Server.
					if (strView == "SCHEMATA")
						tokens.Insert(i, Databases(strDataDir));
					else if (strView == "ROUTINES")
						tokens.Insert(i, "(SELECT name AS ROUTINE_NAME, 'PROCEDURE' AS ROUTINE_TYPE FROM tsql_procedures)");
					else
						tokens.Insert(i, "(SELECT name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'tsql\\_%' ESCAPE '\\')");
				}
			}
			string result = String.Join("", (string[])tokens.ToArray(typeof(string))).Trim();
			// The limit is put at the end of the whole statement, so TOP n inside a subquery
			// limits the outer query here, while SQL Server limits the subquery. TOP (n) in
			// parentheses is left as it stands and fails on SQLite, while SQL Server accepts it.
			if (strLimit != null)
				result += " LIMIT " + strLimit;
			return result;
		}

		/// <summary>
		/// The databases are the SQLite files of the data folder.
		/// </summary>
		private static string Databases(string strDataDir)
		{
			StringBuilder sb = new StringBuilder("(SELECT 'master' AS CATALOG_NAME");
			foreach (string strFile in System.IO.Directory.GetFiles(strDataDir, "*.sqlite"))
			{
				string strName = System.IO.Path.GetFileNameWithoutExtension(strFile);
				if (strName != "master")
					sb.Append(" UNION ALL SELECT '" + strName.Replace("'", "''") + "'");
			}
			return sb.Append(")").ToString();
		}

		/// <summary>
		/// Only a literal or a variable declared as a string counts. So + between two string
		/// columns stays +, which SQLite adds as numbers, while SQL Server concatenates them.
		/// </summary>
		private static bool IsStringOperand(string tok, Hashtable stringVars)
		{
			return tok.StartsWith("'") || (tok.StartsWith("@") && stringVars.ContainsKey(tok));
		}

		private static int NextIndex(ArrayList tokens, int i)
		{
			i++;
			while (i < tokens.Count && (string)tokens[i] == " ")
				i++;
			return i;
		}

		private static string Next(ArrayList tokens, int i)
		{
			i = NextIndex(tokens, i);
			return i < tokens.Count ? (string)tokens[i] : "";
		}

		private static string Previous(ArrayList tokens, int i)
		{
			i--;
			while (i >= 0 && (string)tokens[i] == " ")
				i--;
			return i >= 0 ? (string)tokens[i] : "";
		}

		/// <summary>
		/// CAST(x AS datetime) becomes tsql_datetime(x), which reads a date written as text.
		/// </summary>
		private static void TranslateCast(ArrayList tokens, int iCast)
		{
			int iDepth = 0;
			for (int i = NextIndex(tokens, iCast); i < tokens.Count; i++)
			{
				string tok = (string)tokens[i];
				if (tok == "(") iDepth++;
				else if (tok == ")" && --iDepth == 0) return;
				else if (iDepth == 1 && tok.ToUpper() == "AS" && Next(tokens, i).ToLower().IndexOf("date") >= 0)
				{
					tokens[iCast] = "tsql_datetime";
					tokens.RemoveRange(i, NextIndex(tokens, i) - i + 1);
					return;
				}
			}
		}

		/// <summary>
		/// OFFSET n ROWS FETCH NEXT m ROWS ONLY becomes LIMIT m OFFSET n.
		/// </summary>
		private static void TranslateOffset(ArrayList tokens, int iOffset)
		{
			string[] words = new string[7];
			int i = iOffset;
			for (int w = 0; w < 7; w++)
			{
				i = NextIndex(tokens, i);
				words[w] = i < tokens.Count ? ((string)tokens[i]).ToUpper() : "";
			}
			if (words[1] != "ROWS" || words[2] != "FETCH" || words[5] != "ROWS" || words[6] != "ONLY")
				return;
			tokens.RemoveRange(iOffset, i - iOffset + 1);
			tokens.Insert(iOffset, "LIMIT " + words[4] + " OFFSET " + words[0]);
		}

		#endregion

		#region SQLite functions that T-SQL has

		public static DateTime ParseDate(object value)
		{
			if (value is DateTime)
				return (DateTime)value;
			return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// YEAR, MONTH or DAY of a date, as T-SQL returns them; null stays null.
		/// </summary>
		private static object DatePart(object value, string strPart)
		{
			if (value == null || value is DBNull)
				return DBNull.Value;
			DateTime dt = ParseDate(value);
			return (long)(strPart == "Year" ? dt.Year : strPart == "Month" ? dt.Month : dt.Day);
		}

		[SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class YearFunction : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				return DatePart(args[0], "Year");
			}
		}

		[SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class MonthFunction : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				return DatePart(args[0], "Month");
			}
		}

		[SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class DayFunction : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				return DatePart(args[0], "Day");
			}
		}

		[SqliteFunction(Name = "tsql_datetime", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class DateTimeFunction : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				return args[0] == null || args[0] is DBNull ? (object)DBNull.Value : ParseDate(args[0]).ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// There is no full-text engine behind the stand-in: every property answers 0.
		/// </summary>
		[SqliteFunction(Name = "FULLTEXTSERVICEPROPERTY", Arguments = 1, FuncType = FunctionType.Scalar)]
		public class FullTextFunction : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				return 0L;
			}
		}

		#endregion
	}
}
