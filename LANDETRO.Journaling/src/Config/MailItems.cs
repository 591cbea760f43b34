/*
 * Holds a batch of read messages in two tables that sit side by side with no DataRelation between
 * them. Each Mail row gets a hidden auto-increment Mail_Id, and AddAttachmentsRow copies that
 * number into the attachment row, which is the only link between the two. A mail row must
 * therefore be added before its attachments. Both Mail_Id columns are mapped as hidden, so XML
 * written from the set leaves them out.
 */
using System;
using System.Data;

namespace LANDETRO.Journaling.Config
{
	/// <summary>
	/// The messages a connector has read, with their attachments, as handed to the archiver.
	/// </summary>
	[Serializable]
	public class MailItems : DataSet
	{
		public MailItems()
		{
			this.DataSetName = "MailItems";
			Tables.Add(new MailDataTable());
			Tables.Add(new AttachmentsDataTable());
		}

		public MailDataTable Mail { get { return (MailDataTable)Tables["Mail"]; } }
		public AttachmentsDataTable Attachments { get { return (AttachmentsDataTable)Tables["Attachments"]; } }

		public class MailDataTable : DataTable
		{
			public MailDataTable() : base("Mail")
			{
				Columns.Add("From", typeof(string));
				Columns.Add("SentOn", typeof(DateTime));
				Columns.Add("BodyType", typeof(int));
				Columns.Add("LoggedFrom", typeof(string));
				Columns.Add("Importance", typeof(int));
				Columns.Add("BodySize", typeof(int));
				Columns.Add("Subject", typeof(string));
				Columns.Add("ThreadID", typeof(string));
				Columns.Add("MessageID", typeof(string));
				Columns.Add("References", typeof(string));
				Columns.Add("OriginalSubject", typeof(string));
				Columns.Add("AttachmentCount", typeof(int));
				Columns.Add("Body", typeof(byte[]));
				Columns.Add("To", typeof(string));
				Columns.Add("CC", typeof(string));
				Columns.Add("Headers", typeof(string));
				Columns.Add("IsEncrypted", typeof(bool));
				Columns.Add("IsSigned", typeof(bool));
				// Mail_Id counts up from the default seed 0 in steps of 1, so the first three
				// mails get 0, 1 and 2.
				DataColumn id = Columns.Add("Mail_Id", typeof(int));
				id.AutoIncrement = true;
				id.ColumnMapping = MappingType.Hidden;
				PrimaryKey = new DataColumn[] {id};
			}
			public MailRow AddMailRow(string From, DateTime SentOn, int BodyType, string LoggedFrom, int Importance, int BodySize,
				string Subject, string ThreadID, string MessageID, string References, string OriginalSubject, int AttachmentCount,
				byte[] Body, string To, string CC, string Headers, bool IsEncrypted, bool IsSigned)
			{
				// NewRow already gives the row its Mail_Id, and NewRowFromBuilder makes it a
				// MailRow, so the cast holds.
				MailRow row = (MailRow)NewRow();
				// Values go in column order; the trailing null leaves Mail_Id as NewRow set it,
				// since ItemArray skips null entries.
				row.ItemArray = new object[] {From, SentOn, BodyType, LoggedFrom, Importance, BodySize, Subject, ThreadID, MessageID,
					References, OriginalSubject, AttachmentCount, Body, To, CC, Headers, IsEncrypted, IsSigned, null};
				Rows.Add(row);
				return row;
			}
			/// <summary>
			/// GetRowType makes row arrays built by the table, such as those from Select, typed as
			/// MailRow.
			/// </summary>
			protected override Type GetRowType() { return typeof(MailRow); }
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new MailRow(builder); }
		}

		public class MailRow : DataRow
		{
			internal MailRow(DataRowBuilder rb) : base(rb) {}
		}

		public class AttachmentsDataTable : DataTable
		{
			public AttachmentsDataTable() : base("Attachments")
			{
				Columns.Add("FileName", typeof(string));
				Columns.Add("Size", typeof(int));
				Columns.Add("Content", typeof(byte[]));
				Columns.Add("Compressed", typeof(bool));
				Columns.Add("TmpFileName", typeof(string));
				Columns.Add("FileAsTmp", typeof(bool));
				Columns.Add("Mail_Id", typeof(int)).ColumnMapping = MappingType.Hidden;
			}
			public DataRow AddAttachmentsRow(string FileName, int Size, byte[] Content, bool Compressed, string TmpFileName, bool FileAsTmp, MailRow parentMailRow)
			{
				DataRow row = NewRow();
				// The parent's Mail_Id is copied by value, so parentMailRow must already carry its
				// number; attachment rows have no key, so the same file can be added twice.
				row.ItemArray = new object[] {FileName, Size, Content, Compressed, TmpFileName, FileAsTmp, parentMailRow["Mail_Id"]};
				Rows.Add(row);
				return row;
			}
		}
	}
}
