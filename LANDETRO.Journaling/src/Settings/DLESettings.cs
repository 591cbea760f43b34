/*
 * Holds the journaling database settings in one table, dledb, with an int id, an int back-end code
 * and string path, server, database, user and password columns. The overrides make the table build
 * dledbRow objects, so the indexer and NewdledbRow can cast safely. To add settings, fill a row
 * from NewdledbRow through its properties, then pass it to AdddledbRow.
 */
using System;
using System.Data;

namespace LANDETRO.Journaling.Settings
{
	/// <summary>
	/// Journaling database settings (back end, Access file, SQL Server connection). Kept as
	/// DataSet XML in the file that appSettings ConfigPath names.
	/// </summary>
	[Serializable]
	public class DLESettings : DataSet
	{
		public DLESettings()
		{
			this.DataSetName = "DLESettings";
			Tables.Add(new dledbDataTable());
		}

		public dledbDataTable dledb { get { return (dledbDataTable)Tables["dledb"]; } }

		public class dledbDataTable : DataTable
		{
			public dledbDataTable() : base("dledb")
			{
				Columns.Add("id", typeof(int));
				Columns.Add("dbbackend", typeof(int));
				Columns.Add("dbpath", typeof(string));
				Columns.Add("dbserver", typeof(string));
				Columns.Add("dbdatabase", typeof(string));
				Columns.Add("dbuser", typeof(string));
				Columns.Add("dbpass", typeof(string));
			}
			/// <summary>
			/// Casts the row at the given position. An index past the last row throws, and so does
			/// any index on an empty table.
			/// </summary>
			public dledbRow this[int index] { get { return (dledbRow)Rows[index]; } }
			public dledbRow NewdledbRow() { return (dledbRow)NewRow(); }
			public void AdddledbRow(dledbRow row) { Rows.Add(row); }
			protected override Type GetRowType() { return typeof(dledbRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new dledbRow(builder); }
		}

		public class dledbRow : DataRow
		{
			internal dledbRow(DataRowBuilder rb) : base(rb) {}
			/// <summary>
			/// Each getter casts the stored value, so reading a column left as DBNull throws
			/// InvalidCastException.
			/// </summary>
			public int id { get { return (int)this["id"]; } set { this["id"] = value; } }
			public int dbbackend { get { return (int)this["dbbackend"]; } set { this["dbbackend"] = value; } }
			public string dbpath { get { return (string)this["dbpath"]; } set { this["dbpath"] = value; } }
			public string dbserver { get { return (string)this["dbserver"]; } set { this["dbserver"] = value; } }
			public string dbdatabase { get { return (string)this["dbdatabase"]; } set { this["dbdatabase"] = value; } }
			public string dbuser { get { return (string)this["dbuser"]; } set { this["dbuser"] = value; } }
			public string dbpass { get { return (string)this["dbpass"]; } set { this["dbpass"] = value; } }
		}
	}
}
