/*
 * Defines the typed result set that the data layer fills: seven tables, each with a row subclass
 * whose properties cast a named column, and three DataRelations that tie ContactTo, ContactCC and
 * replies in Messages to a Messages ID. Relations.Add with two columns also creates constraints,
 * so a Messages row must be in place before the contact rows or replies that point at it. The IDs
 * in Bodies and Attachments are not checked against Messages. Lookups by key go through Rows.Find
 * on each table's primary key, and string keys compare by the set's CaseSensitive setting, false
 * unless changed.
 */
using System;
using System.Data;

namespace LANDETRO.Journaling.DAL
{
	/// <summary>
	/// What the data layer returns: monitored addresses with their message counts, threads,
	/// messages (a reply points at its parent through MessagesMessages), their To and CC
	/// addresses, bodies and attachments. Tables and columns are reached by name, so copies made
	/// by Clone and Merge keep working.
	/// </summary>
	[Serializable]
	public class JournalingDataSet : DataSet
	{
		public JournalingDataSet()
		{
			this.DataSetName = "JournalingDataSet";
			Tables.Add(new EmailsDataTable());
			Tables.Add(new ThreadsDataTable());
			Tables.Add(new MessagesDataTable());
			Tables.Add(new ContactToDataTable());
			Tables.Add(new ContactCCDataTable());
			Tables.Add(new BodiesDataTable());
			Tables.Add(new AttachmentsDataTable());
			// A reply's ParentID must be null or an ID already in Messages; with constraints
			// enforced, any other value makes the add throw. The self-relation lets GetChildRows
			// on a message list its replies.
			Relations.Add("MessagesMessages", Messages.Columns["ID"], Messages.Columns["ParentID"]);
			// ContactTo and ContactCC have no key of their own, so one message can have any number
			// of To and CC rows with the same ID.
			Relations.Add("MessagesContactTo", Messages.Columns["ID"], ContactTo.Columns["ID"]);
			Relations.Add("MessagesContactCC", Messages.Columns["ID"], ContactCC.Columns["ID"]);
		}

		/// <summary>
		/// Each accessor looks its table up by name and casts it, which holds only while that table
		/// is the typed subclass the constructor added.
		/// </summary>
		public EmailsDataTable Emails { get { return (EmailsDataTable)Tables["Emails"]; } }
		public ThreadsDataTable Threads { get { return (ThreadsDataTable)Tables["Threads"]; } }
		public MessagesDataTable Messages { get { return (MessagesDataTable)Tables["Messages"]; } }
		public ContactToDataTable ContactTo { get { return (ContactToDataTable)Tables["ContactTo"]; } }
		public ContactCCDataTable ContactCC { get { return (ContactCCDataTable)Tables["ContactCC"]; } }
		public BodiesDataTable Bodies { get { return (BodiesDataTable)Tables["Bodies"]; } }
		public AttachmentsDataTable Attachments { get { return (AttachmentsDataTable)Tables["Attachments"]; } }

		public class EmailsDataTable : DataTable
		{
			public EmailsDataTable() : base("Emails")
			{
				PrimaryKey = new DataColumn[] {Columns.Add("Email", typeof(string))};
				Columns.Add("Count", typeof(int));
			}
			public EmailsRow FindByEmail(string Email) { return (EmailsRow)Rows.Find(Email); }
			protected override Type GetRowType() { return typeof(EmailsRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EmailsRow(builder); }
		}

		public class EmailsRow : DataRow
		{
			internal EmailsRow(DataRowBuilder rb) : base(rb) {}
			/// <summary>
			/// Reading Count casts the column, so on a row whose Count is DBNull it throws
			/// InvalidCastException.
			/// </summary>
			public int Count { get { return (int)this["Count"]; } set { this["Count"] = value; } }
		}

		public class ThreadsDataTable : DataTable
		{
			public ThreadsDataTable() : base("Threads")
			{
				PrimaryKey = new DataColumn[] {Columns.Add("ThreadID", typeof(string))};
				Columns.Add("Count", typeof(int));
				Columns.Add("Topic", typeof(string));
				Columns.Add("LastDate", typeof(DateTime));
			}
			/// <summary>
			/// This GetEnumerator lets foreach run over the table itself, yielding the rows of
			/// Rows, which here are ThreadsRow objects.
			/// </summary>
			public System.Collections.IEnumerator GetEnumerator() { return Rows.GetEnumerator(); }
			public ThreadsRow NewThreadsRow() { return (ThreadsRow)NewRow(); }
			/// <summary>
			/// Adding a row whose ThreadID is already present throws ConstraintException, since
			/// ThreadID is the key.
			/// </summary>
			public void AddThreadsRow(ThreadsRow row) { Rows.Add(row); }
			protected override Type GetRowType() { return typeof(ThreadsRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ThreadsRow(builder); }
		}

		public class ThreadsRow : DataRow
		{
			internal ThreadsRow(DataRowBuilder rb) : base(rb) {}
			public string ThreadID { get { return (string)this["ThreadID"]; } set { this["ThreadID"] = value; } }
			public int Count { get { return (int)this["Count"]; } set { this["Count"] = value; } }
			public string Topic { get { return (string)this["Topic"]; } set { this["Topic"] = value; } }
			/// <summary>
			/// Topic may be DBNull; check IsTopicNull before reading Topic, whose cast would
			/// otherwise throw.
			/// </summary>
			public bool IsTopicNull() { return IsNull("Topic"); }
		}

		public class MessagesDataTable : DataTable
		{
			public MessagesDataTable() : base("Messages")
			{
				// ID is a double key; ParentID has the same type, which the MessagesMessages
				// relation requires of its two columns.
				PrimaryKey = new DataColumn[] {Columns.Add("ID", typeof(double))};
				Columns.Add("ParentID", typeof(double));
				Columns.Add("ThreadID", typeof(string));
				Columns.Add("DT", typeof(DateTime));
				Columns.Add("From", typeof(string));
				Columns.Add("EmailRecipients", typeof(string));
				Columns.Add("To", typeof(string));
				Columns.Add("CC", typeof(string));
				Columns.Add("Subject", typeof(string));
				Columns.Add("Size", typeof(int));
				Columns.Add("InetHeaders", typeof(string));
				Columns.Add("Encrypted", typeof(bool));
				Columns.Add("Signed", typeof(bool));
			}
			/// <summary>
			/// Indexes by position in Rows, not by ID: 0 is the first row, and an index at or past
			/// Count throws.
			/// </summary>
			public MessagesRow this[int index] { get { return (MessagesRow)Rows[index]; } }
			public System.Collections.IEnumerator GetEnumerator() { return Rows.GetEnumerator(); }
			public int Count { get { return Rows.Count; } }
			protected override Type GetRowType() { return typeof(MessagesRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new MessagesRow(builder); }
		}

		public class MessagesRow : DataRow
		{
			internal MessagesRow(DataRowBuilder rb) : base(rb) {}
			public double ID { get { return (double)this["ID"]; } set { this["ID"] = value; } }
			public string ThreadID { get { return (string)this["ThreadID"]; } set { this["ThreadID"] = value; } }
			public string From { get { return (string)this["From"]; } set { this["From"] = value; } }
			public string EmailRecipients { get { return (string)this["EmailRecipients"]; } set { this["EmailRecipients"] = value; } }
			public string To { get { return (string)this["To"]; } set { this["To"] = value; } }
			public string CC { get { return (string)this["CC"]; } set { this["CC"] = value; } }
			public string Subject { get { return (string)this["Subject"]; } set { this["Subject"] = value; } }
			public string InetHeaders { get { return (string)this["InetHeaders"]; } set { this["InetHeaders"] = value; } }
			public bool Encrypted { get { return (bool)this["Encrypted"]; } set { this["Encrypted"] = value; } }
			public bool Signed { get { return (bool)this["Signed"]; } set { this["Signed"] = value; } }
			/// <summary>
			/// These four columns have null checks; the other properties cast directly and throw
			/// when their column holds DBNull.
			/// </summary>
			public bool IsFromNull() { return IsNull("From"); }
			public bool IsSubjectNull() { return IsNull("Subject"); }
			public bool IsEmailRecipientsNull() { return IsNull("EmailRecipients"); }
			public bool IsInetHeadersNull() { return IsNull("InetHeaders"); }
			/// <summary>
			/// GetChildRows builds its array with the child table's row type, which
			/// ContactToDataTable's GetRowType sets, so the cast to ContactToRow[] holds; a message
			/// with no To rows gives an empty array.
			/// </summary>
			public ContactToRow[] GetContactToRows() { return (ContactToRow[])GetChildRows("MessagesContactTo"); }
			public ContactCCRow[] GetContactCCRows() { return (ContactCCRow[])GetChildRows("MessagesContactCC"); }
		}

		public class ContactToDataTable : DataTable
		{
			public ContactToDataTable() : base("ContactTo")
			{
				Columns.Add("ID", typeof(double));
				Columns.Add("Email", typeof(string));
			}
			protected override Type GetRowType() { return typeof(ContactToRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ContactToRow(builder); }
		}

		public class ContactToRow : DataRow
		{
			internal ContactToRow(DataRowBuilder rb) : base(rb) {}
			public string Email { get { return (string)this["Email"]; } set { this["Email"] = value; } }
		}

		public class ContactCCDataTable : DataTable
		{
			public ContactCCDataTable() : base("ContactCC")
			{
				Columns.Add("ID", typeof(double));
				Columns.Add("Email", typeof(string));
			}
			protected override Type GetRowType() { return typeof(ContactCCRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ContactCCRow(builder); }
		}

		public class ContactCCRow : DataRow
		{
			internal ContactCCRow(DataRowBuilder rb) : base(rb) {}
			public string Email { get { return (string)this["Email"]; } set { this["Email"] = value; } }
		}

		public class BodiesDataTable : DataTable
		{
			public BodiesDataTable() : base("Bodies")
			{
				Columns.Add("ID", typeof(double));
				// Bodies has no key, so a message ID may carry more than one body row.
				Columns.Add("BodyData", typeof(byte[]));
				Columns.Add("Type", typeof(int));
			}
			public BodiesRow this[int index] { get { return (BodiesRow)Rows[index]; } }
			public int Count { get { return Rows.Count; } }
			protected override Type GetRowType() { return typeof(BodiesRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new BodiesRow(builder); }
		}

		public class BodiesRow : DataRow
		{
			internal BodiesRow(DataRowBuilder rb) : base(rb) {}
			public byte[] BodyData { get { return (byte[])this["BodyData"]; } set { this["BodyData"] = value; } }
			public int Type { get { return (int)this["Type"]; } set { this["Type"] = value; } }
		}

		public class AttachmentsDataTable : DataTable
		{
			public AttachmentsDataTable() : base("Attachments")
			{
				DataColumn id = Columns.Add("ID", typeof(double));
				// The key is the pair ID and AttID, so the same AttID may appear under different
				// message IDs but only once under one.
				PrimaryKey = new DataColumn[] {id, Columns.Add("AttID", typeof(int))};
				Columns.Add("FileName", typeof(string));
				Columns.Add("Size", typeof(int));
				Columns.Add("Compressed", typeof(bool));
				Columns.Add("AttData", typeof(byte[]));
			}
			public int Count { get { return Rows.Count; } }
			/// <summary>
			/// Values go in key order: FindByIDAttID(12, 2) searches for ID 12.0 with AttID 2 and
			/// returns null when no row matches.
			/// </summary>
			public AttachmentsRow FindByIDAttID(double ID, int AttID) { return (AttachmentsRow)Rows.Find(new object[] {ID, AttID}); }
			protected override Type GetRowType() { return typeof(AttachmentsRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new AttachmentsRow(builder); }
		}

		public class AttachmentsRow : DataRow
		{
			internal AttachmentsRow(DataRowBuilder rb) : base(rb) {}
			public string FileName { get { return (string)this["FileName"]; } set { this["FileName"] = value; } }
			public bool Compressed { get { return (bool)this["Compressed"]; } set { this["Compressed"] = value; } }
			public byte[] AttData { get { return (byte[])this["AttData"]; } set { this["AttData"] = value; } }
		}
	}
}
