/*
 * Defines the typed settings set: six tables, each with a row subclass. License, Other,
 * MailArchiving and Exceptions are read through an indexer by position, and Folder and Exception
 * are searched by their key. The exception addresses hang under an Exceptions row through the
 * nested Exceptions_Exception relation. Because the relation is nested and its Exceptions_Id
 * columns are hidden, XML written from the set places each Exception element inside its Exceptions
 * element and stores no id. Typed properties cast their column directly, so a column with no
 * default or null check throws on DBNull.
 */
using System;
using System.Data;

namespace LANDETRO.Journaling.Settings
{
	/// <summary>
	/// Archive settings: licence, general options, archiving options, monitored folders and the
	/// exception addresses. Kept as DataSet XML in the file that appSettings SettingsXML names.
	/// Tables and columns are always reached by name, so copies made by Clone, Merge and ReadXml
	/// keep working.
	/// </summary>
	[Serializable]
	public class ArchiveSettings : DataSet
	{
		public ArchiveSettings()
		{
			this.DataSetName = "ArchiveSettings";
			Tables.Add(new LicenseDataTable());
			Tables.Add(new OtherDataTable());
			Tables.Add(new MailArchivingDataTable());
			Tables.Add(new FolderDataTable());
			Tables.Add(new ExceptionsDataTable());
			Tables.Add(new ExceptionDataTable());
			// The relation is built after both tables are in the set, as it needs their columns;
			// with its constraints, an Exception row's Exceptions_Id must be null or the id of an
			// existing Exceptions row.
			DataRelation rel = new DataRelation("Exceptions_Exception", Exceptions.Columns["Exceptions_Id"], Exception.Columns["Exceptions_Id"]);
			rel.Nested = true;
			Relations.Add(rel);
		}

		public LicenseDataTable License { get { return (LicenseDataTable)Tables["License"]; } }
		public OtherDataTable Other { get { return (OtherDataTable)Tables["Other"]; } }
		public MailArchivingDataTable MailArchiving { get { return (MailArchivingDataTable)Tables["MailArchiving"]; } }
		public FolderDataTable Folder { get { return (FolderDataTable)Tables["Folder"]; } }
		public ExceptionsDataTable Exceptions { get { return (ExceptionsDataTable)Tables["Exceptions"]; } }
		public ExceptionDataTable Exception { get { return (ExceptionDataTable)Tables["Exception"]; } }

		public class LicenseDataTable : DataTable
		{
			public LicenseDataTable() : base("License")
			{
				Columns.Add("LicenseKey", typeof(string));
			}
			/// <summary>
			/// Indexes by position in Rows, so this[0] on an empty table throws
			/// IndexOutOfRangeException.
			/// </summary>
			public LicenseRow this[int index] { get { return (LicenseRow)Rows[index]; } }
			protected override Type GetRowType() { return typeof(LicenseRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new LicenseRow(builder); }
		}

		public class LicenseRow : DataRow
		{
			internal LicenseRow(DataRowBuilder rb) : base(rb) {}
			public string LicenseKey { get { return (string)this["LicenseKey"]; } set { this["LicenseKey"] = value; } }
		}

		public class OtherDataTable : DataTable
		{
			public OtherDataTable() : base("Other")
			{
				Columns.Add("AdminEmail", typeof(string));
				Columns.Add("AllAccessGroup", typeof(string));
				Columns.Add("MajorVer", typeof(int));
				Columns.Add("MinorVer", typeof(int));
				Columns.Add("Build", typeof(string));
			}
			public OtherRow this[int index] { get { return (OtherRow)Rows[index]; } }
			protected override Type GetRowType() { return typeof(OtherRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new OtherRow(builder); }
		}

		public class OtherRow : DataRow
		{
			internal OtherRow(DataRowBuilder rb) : base(rb) {}
			public string AdminEmail { get { return (string)this["AdminEmail"]; } set { this["AdminEmail"] = value; } }
			public string AllAccessGroup { get { return (string)this["AllAccessGroup"]; } set { this["AllAccessGroup"] = value; } }
			/// <summary>
			/// MajorVer and MinorVer are int columns with no default, so reading one while it is
			/// unset throws; AllAccessGroup is the one Other column with a null check.
			/// </summary>
			public int MajorVer { get { return (int)this["MajorVer"]; } set { this["MajorVer"] = value; } }
			public int MinorVer { get { return (int)this["MinorVer"]; } set { this["MinorVer"] = value; } }
			public string Build { get { return (string)this["Build"]; } set { this["Build"] = value; } }
			public bool IsAllAccessGroupNull() { return IsNull("AllAccessGroup"); }
		}

		public class MailArchivingDataTable : DataTable
		{
			public MailArchivingDataTable() : base("MailArchiving")
			{
				string[] names = {"SaveInboundAtt", "SaveOutboundAtt", "SaveInternalAtt", "CompressAttachments", "EnableInbound", "EnableOutbound", "EnableInternal"};
				// Every flag defaults to false, so a newly added row reads false for each of the
				// seven instead of DBNull, and the getters below do not throw on it.
				foreach (string name in names)
					Columns.Add(name, typeof(bool)).DefaultValue = false;
			}
			public MailArchivingRow this[int index] { get { return (MailArchivingRow)Rows[index]; } }
			protected override Type GetRowType() { return typeof(MailArchivingRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new MailArchivingRow(builder); }
		}

		public class MailArchivingRow : DataRow
		{
			internal MailArchivingRow(DataRowBuilder rb) : base(rb) {}
			public bool SaveInboundAtt { get { return (bool)this["SaveInboundAtt"]; } set { this["SaveInboundAtt"] = value; } }
			public bool SaveOutboundAtt { get { return (bool)this["SaveOutboundAtt"]; } set { this["SaveOutboundAtt"] = value; } }
			public bool SaveInternalAtt { get { return (bool)this["SaveInternalAtt"]; } set { this["SaveInternalAtt"] = value; } }
			public bool CompressAttachments { get { return (bool)this["CompressAttachments"]; } set { this["CompressAttachments"] = value; } }
			public bool EnableInbound { get { return (bool)this["EnableInbound"]; } set { this["EnableInbound"] = value; } }
			public bool EnableOutbound { get { return (bool)this["EnableOutbound"]; } set { this["EnableOutbound"] = value; } }
			public bool EnableInternal { get { return (bool)this["EnableInternal"]; } set { this["EnableInternal"] = value; } }
		}

		public class FolderDataTable : DataTable
		{
			public FolderDataTable() : base("Folder")
			{
				// FolderAddress is the key: AddFolderRow with an address already present throws
				// ConstraintException, and with CaseSensitive false, addresses that differ only in
				// case clash.
				PrimaryKey = new DataColumn[] {Columns.Add("FolderAddress", typeof(string))};
			}
			public FolderRow this[int index] { get { return (FolderRow)Rows[index]; } }
			public FolderRow NewFolderRow() { return (FolderRow)NewRow(); }
			public void AddFolderRow(FolderRow row) { Rows.Add(row); }
			/// <summary>
			/// Returns null when no folder has the address.
			/// </summary>
			public FolderRow FindByFolderAddress(string FolderAddress) { return (FolderRow)Rows.Find(FolderAddress); }
			protected override Type GetRowType() { return typeof(FolderRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FolderRow(builder); }
		}

		public class FolderRow : DataRow
		{
			internal FolderRow(DataRowBuilder rb) : base(rb) {}
			public string FolderAddress { get { return (string)this["FolderAddress"]; } set { this["FolderAddress"] = value; } }
		}

		public class ExceptionsDataTable : DataTable
		{
			public ExceptionsDataTable() : base("Exceptions")
			{
				Columns.Add("EnableExceptions", typeof(bool)).DefaultValue = false;
				// Exceptions_Id counts from 0 in steps of 1, so the first Exceptions row gets 0
				// and its Exception rows carry 0; as a hidden column it is not written to XML,
				// which keeps the link through nesting alone.
				DataColumn id = Columns.Add("Exceptions_Id", typeof(int));
				id.AutoIncrement = true;
				id.ColumnMapping = MappingType.Hidden;
				PrimaryKey = new DataColumn[] {id};
			}
			public ExceptionsRow this[int index] { get { return (ExceptionsRow)Rows[index]; } }
			protected override Type GetRowType() { return typeof(ExceptionsRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ExceptionsRow(builder); }
		}

		public class ExceptionsRow : DataRow
		{
			internal ExceptionsRow(DataRowBuilder rb) : base(rb) {}
			public bool EnableExceptions { get { return (bool)this["EnableExceptions"]; } set { this["EnableExceptions"] = value; } }
		}

		public class ExceptionDataTable : DataTable
		{
			public ExceptionDataTable() : base("Exception")
			{
				// Address is the key across the whole table, so one address can appear only once,
				// even under different Exceptions rows.
				PrimaryKey = new DataColumn[] {Columns.Add("Address", typeof(string))};
				Columns.Add("Exceptions_Id", typeof(int)).ColumnMapping = MappingType.Hidden;
			}
			public ExceptionRow NewExceptionRow() { return (ExceptionRow)NewRow(); }
			public void AddExceptionRow(ExceptionRow row) { Rows.Add(row); }
			public ExceptionRow FindByAddress(string Address) { return (ExceptionRow)Rows.Find(Address); }
			protected override Type GetRowType() { return typeof(ExceptionRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ExceptionRow(builder); }
		}

		public class ExceptionRow : DataRow
		{
			internal ExceptionRow(DataRowBuilder rb) : base(rb) {}
			public string Address { get { return (string)this["Address"]; } set { this["Address"] = value; } }
			public ExceptionsRow ExceptionsRow
			{
				// Returns null for an Exception row with no matching parent, such as one whose
				// Exceptions_Id is DBNull.
				get { return (ExceptionsRow)GetParentRow("Exceptions_Exception"); }
				// SetParentRow copies the parent's Exceptions_Id into this row; it reaches the
				// relation through Table.DataSet, so the row's table must belong to the set.
				set { SetParentRow(value, Table.DataSet.Relations["Exceptions_Exception"]); }
			}
		}
	}
}
