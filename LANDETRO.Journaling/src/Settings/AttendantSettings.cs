/*
 * Holds the attendant's plug-in list in one table, PlugIn, with a Path and a Type string per row.
 * Its row-factory overrides make each new row a PlugInRow, which is why the PlugIn property and
 * enumeration can hand back typed rows.
 */
using System;
using System.Data;

namespace LANDETRO.Journaling.Settings
{
	/// <summary>
	/// The attendant's plug-in list (ASettings.xml): the assembly path and the type of each
	/// plug-in that the attendant service creates.
	/// </summary>
	[Serializable]
	public class AttendantSettings : DataSet
	{
		public AttendantSettings()
		{
			this.DataSetName = "AttendantSettings";
			Tables.Add(new PlugInDataTable());
		}

		public PlugInDataTable PlugIn { get { return (PlugInDataTable)Tables["PlugIn"]; } }

		public class PlugInDataTable : DataTable
		{
			public PlugInDataTable() : base("PlugIn")
			{
				Columns.Add("Path", typeof(string));
				Columns.Add("Type", typeof(string));
			}
			/// <summary>
			/// Lets foreach run over the table's rows directly.
			/// </summary>
			public System.Collections.IEnumerator GetEnumerator() { return Rows.GetEnumerator(); }
			protected override Type GetRowType() { return typeof(PlugInRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PlugInRow(builder); }
		}

		public class PlugInRow : DataRow
		{
			internal PlugInRow(DataRowBuilder rb) : base(rb) {}
			/// <summary>
			/// Reading a column left as DBNull throws InvalidCastException, since the value is cast
			/// to string.
			/// </summary>
			public string Path { get { return (string)this["Path"]; } set { this["Path"] = value; } }
			public string Type { get { return (string)this["Type"]; } set { this["Type"] = value; } }
		}
	}
}
