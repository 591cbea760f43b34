using System;
using System.Collections;
using System.Data;
using System.IO;
using System.IO.Compression;
using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Exceptions;
using LANDETRO.Journaling.Settings;
using Xunit;

namespace LANDETRO.Journaling.Tests
{
	public class JournalDatabaseTests : IClassFixture<JournalDatabase>
	{
		private JournalDatabase db;
		private IJournalingData dal;

		public JournalDatabaseTests(JournalDatabase db)
		{
			this.db = db;
			dal = Global.GetCustomDataObject(db.Settings("pw", true));
		}

		private static ArrayList List(params string[] items)
		{
			return new ArrayList(items);
		}

		private static string Ids(JournalingDataSet ds)
		{
			ArrayList ids = new ArrayList();
			foreach (JournalingDataSet.MessagesRow row in ds.Messages)
				ids.Add(row.ID.ToString());
			ids.Sort();
			return String.Join(",", (string[])ids.ToArray(typeof(string)));
		}

		[Fact]
		public void BrowsingCountsAddressesAndPagesThreads()
		{
			JournalingDataSet emails = dal.GetEmails(List());
			Assert.Equal(2, emails.Emails.FindByEmail("alice@example.com").Count);
			Assert.Equal(1, dal.GetEmails(List("dave@example.com")).Emails.Rows.Count);

			DataRowCollection threads = dal.GetThreads(List(), 0, 10).Threads.Rows;
			Assert.Equal(2, threads.Count);
			Assert.Equal("T2", threads[0]["ThreadID"]);
			Assert.Equal(2, threads[1]["Count"]);
			Assert.Equal(new DateTime(2024, 5, 4, 9, 30, 0), threads[1]["LastDate"]);

			// Paging_Cursor: newest thread first, one a page
			DataRowCollection page = dal.GetThreads(List("alice@example.com", "dave@example.com"), 1, 1).Threads.Rows;
			Assert.Equal(1, page.Count);
			Assert.Equal("T1", page[0]["ThreadID"]);
			Assert.Equal("Budget 2024", page[0]["Topic"]);

			Assert.Equal(2, dal.GetThreadsCount(List()));
			Assert.Equal(1, dal.GetThreadsCount(List("bob@example.com")));
			// A thread that both addresses are in counts once.
			Assert.Equal(1, dal.GetThreadsCount(List("alice@example.com", "bob@example.com")));
		}

		[Fact]
		public void MessageComesWithAddressesBodyAndAttachments()
		{
			JournalingDataSet ds = dal.GetEmailMessage(1);
			Assert.Equal("alice@example.com", ds.Messages[0].From);
			Assert.Equal("bob@example.com", ds.Messages[0].To);
			Assert.Equal("carol@example.com", ds.Messages[0].CC);
			Assert.Equal("Subject: Budget 2024", ds.Messages[0].InetHeaders);
			Assert.True(dal.GetEmailMessage(2).Messages[0].Signed);
			Assert.Equal(0, dal.GetEmailMessage(99).Messages.Count);

			JournalingDataSet body = dal.GetEmailBody(2);
			Assert.Equal(2, body.Bodies[0].Type);
			Assert.Equal("<p>Looks good</p>", System.Text.Encoding.ASCII.GetString(body.Bodies[0].BodyData));

			JournalingDataSet.AttachmentsRow att = dal.GetEmailAttachment(1, 1).Attachments.FindByIDAttID(1, 1);
			Assert.True(att.Compressed);
			MemoryStream plain = new MemoryStream();
			new GZipStream(new MemoryStream(att.AttData), CompressionMode.Decompress).CopyTo(plain);
			Assert.Equal(JournalDatabase.PlanText, plain.ToArray());
			Assert.Equal(JournalDatabase.Invite, dal.GetEmailAttachment(3, 1).Attachments.FindByIDAttID(3, 1).AttData);
			Assert.Equal("invite.pdf", dal.GetEmailAllAttachments(3).Attachments.FindByIDAttID(3, 1).FileName);
		}

		[Fact]
		public void ThreadTreeKeepsRepliesUnderParentsAndOnlyVisibleMail()
		{
			JournalingDataSet ds = dal.GetMessages("T1", List());
			Assert.Equal("1,2", Ids(ds));
			DataRow[] replies = ds.Messages.Rows.Find(1.0).GetChildRows("MessagesMessages");
			Assert.Equal(2.0, replies[0]["ID"]);

			// Bob is in both messages; Dave in neither, and the root's removal takes its reply.
			Assert.Equal("1,2", Ids(dal.GetMessages("T1", List("bob@example.com"))));
			Assert.Equal("", Ids(dal.GetMessages("T1", List("dave@example.com"))));
			Assert.Equal("3", Ids(dal.GetMessages("T2", List("dave@example.com"))));
		}

		private string Search(string strBool, string strField, string strOp, string strValue, SqlDbType type)
		{
			ArrayList clauses = new ArrayList();
			clauses.Add(new QueryClause(strBool, strField, strOp, strValue, type));
			int iTotal;
			return Ids(dal.PerformQuery(clauses, List(), "DT DESC", -1, -1, out iTotal, -1));
		}

		/// <summary>
		/// What the search page's test does not reach: wildcards taken literally, the time of
		/// day, a negated clause, the result limit and a search without clauses.
		/// </summary>
		[Fact]
		public void SearchRulesBeyondThePage()
		{
			Assert.Equal("3", Search("AND", "[Subject]", "LIKE", "_50%", SqlDbType.NVarChar));
			Assert.Equal("", Search("AND", "[Subject]", "LIKE", "Budget_2024", SqlDbType.NVarChar));
			Assert.Equal("2,3", Search("AND", "[DT]", ">", "2024-05-03 12:00", SqlDbType.DateTime));
			Assert.Equal("1,3", Search("AND NOT", "[From]", "=", "bob@example.com", SqlDbType.NVarChar));

			ArrayList clauses = new ArrayList();
			clauses.Add(new QueryClause("AND", "[Size]", ">", "0", SqlDbType.Int));
			int iTotal;
			Assert.Equal("2,3", Ids(dal.PerformQuery(clauses, List(), "DT DESC", 0, 10, out iTotal, 2)));
			Assert.Throws<ArgumentOutOfRangeException>(delegate { dal.PerformQuery(new ArrayList(), List(), "DT DESC", -1, -1, out iTotal, -1); });
		}

		[Fact]
		public void BodySearchCannotBeDisabled()
		{
			Assert.Throws<ApplicationException>(delegate { dal.EnableBodySearch(false); });
		}

		[Fact]
		public void TheTracedConnectionStringHidesThePassword()
		{
			StringWriter trace = new StringWriter();
			System.Diagnostics.TextWriterTraceListener listener = new System.Diagnostics.TextWriterTraceListener(trace);
			System.Diagnostics.Trace.Listeners.Add(listener);
			try
			{
				dal.ConfigureSource("Server=127.0.0.1;User ID=sa;Password=topsecret1;");
				dal.ConfigureSource("Server=127.0.0.1;User ID=sa;PWD=topsecret2");
				dal.ConfigureSource("Server=127.0.0.1;User ID=sa;PWD=\"top\"\"secret3\";");
			}
			finally
			{
				System.Diagnostics.Trace.Listeners.Remove(listener);
			}
			listener.Flush();
			Assert.Contains("User ID=sa;Password=*;", trace.ToString());
			Assert.DoesNotContain("secret", trace.ToString());
		}

		[Fact]
		public void DataObjectFailuresComeAsJournalingExceptions()
		{
			DLESettings access = db.Settings("pw", true);
			access.dledb[0].dbbackend = 0;
			Assert.Throws<JournalingException>(delegate { Global.GetCustomDataObject(access); });

			DLESettings nowhere = db.Settings("pw", true);
			nowhere.dledb[0].dbserver = "127.0.0.1," + JournalDatabase.FreePort();
			DALException ex = Assert.Throws<DALException>(delegate { Global.GetCustomDataObject(nowhere).GetEmails(List()); });
			Assert.StartsWith("The journaling database reported an error", ex.GetLocalizedMessage());
		}

		[Fact]
		public void SchemaIsCreatedCheckedAndDeleted()
		{
			JournalDatabase fresh = new JournalDatabase();
			try
			{
				Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.CreateSchemaObject, fresh.Settings("pw", false), null);
				Assert.True(Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.CheckSchema, null, null));
				Assert.True(Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.CheckSchemaVersion, null, null));

				// A newer database cannot be used: only deleting it helps.
				fresh.Execute("UPDATE db_settings SET value = 2 WHERE name = 'SchemaVersion'");
				Assert.True(Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.CheckSchema, null, null));
				Assert.False(Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.CheckSchemaVersion, null, null));
				Assert.True(Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.DeleteSchemaObject, null, null));
				Assert.Equal(0, fresh.Scalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'arc'"));
				Assert.Equal(0, fresh.Scalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES"));
				Assert.True(Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.SchemaExists, null, null));
			}
			finally
			{
				Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.DropSchemaObject, null, null);
				fresh.Dispose();
			}
			Assert.Throws<JournalingException>(delegate { Global.DBSchemaAction(Global.SchemaManagementUtilsEnum.SchemaExists, null, null); });
		}
	}
}
