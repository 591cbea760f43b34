/*
 * Reads a SQL Server email journaling archive into JournalingDataSet instances: monitored emails,
 * threads and their counts, a thread's messages, one message with its recipients, bodies and
 * attachments, and ad hoc searches built from query clauses. It also runs maintenance and checks
 * or sets up full-text search. ConfigureSource must run first, because every public call gets a
 * new connection from PrepareConnection using that string. Each call then configures a command
 * through SetCommandType and AddParamToSQLCmd and runs it through one of the shared data adapters.
 * Failures are traced under the strCat category; most methods rethrow them as DALException with
 * the original exception as the inner one, while the full-text checks turn them into a false
 * result.
 */
namespace LANDETRO.Journaling.DAL.MSSQL
{
	using System.Data.SqlClient;
	using System.Collections;
	using System.Text;
	using System.Configuration;

	/// <summary>
	/// Summary description for DAL
	/// </summary>
	public class SQLServerDAL : System.ComponentModel.Component, IJournalingData
	{
		/// <summary>
		/// Constant for debug print
		/// </summary>
		private const string strCat = "SQL Server DAL";
		/// <summary>
		/// Tuple with all emails metadata - SP
		/// </summary>
		private const string SP_GET_ALL_EMAILS = "EmailsSelectAll";
		/// <summary>
		/// Tuple with some emails metadata - SP
		/// </summary>
		private const string SP_GET_EMAILS = "EmailsSelect";
		/// <summary>
		/// Tuple with all threads metadata - SP
		/// </summary>
		private const string SP_GET_ALL_THREADS = "ThreadsSelectAll";
		/// <summary>
		/// Tuple with some threads metadata - SP
		/// </summary>
		private const string SP_GET_THREADS = "ThreadsSelect";
		/// <summary>
		/// Tuple with messages for a thread - SP
		/// </summary>
		private const string SP_GET_MESSAGES = "MessagesSelect";
		/// <summary>
		/// Single message metadata - SP
		/// </summary>
		private const string SP_GET_SINGLE_MESSAGE = "SingleMessageSelect";
		/// <summary>
		/// Body for email - SP
		/// </summary>
		private const string SP_GET_MESSAGE_BODY = "MessageBodySelect";
		/// <summary>
		/// Email attachment - SP
		/// </summary>
		private const string SP_GET_MESSAGE_ATTACHMENT = "MessageAttachmentSelect";
		/// <summary>
		/// All email attachments - SP
		/// </summary>
		private const string SP_GET_MESSAGE_ALL_ATTACHMENTS = "MessageAllAttachmentsSelect";
		/// <summary>
		/// Email query results set - View
		/// </summary>
		private const string VW_GET_ALL_MESSAGES = "MessagesView";
		private const string VW_GET_ALL_MESSAGES2 = "MessagesView2";


		/// <summary>
		/// Email addresses present in TO field of the email - SP
		/// </summary>
		private const string SP_GET_CONTACTS_TO = "ContactsToSelect";
		/// <summary>
		/// Email addresses present in CC field of the email - SP
		/// </summary>
		private const string SP_GET_CONTACTS_CC = "ContactsCCSelect";
		/// <summary>
		/// Database maintenance procedure - SP
		/// </summary>
		private const string SP_MAINTENANCE = "Maintenance";
		/// <summary>
		/// Threads count for all emails - SP
		/// </summary>
		private const string SP_GET_ALL_THREADS_COUNT = "ThreadsSelectAllCount";
		/// <summary>
		/// Threads count for n emails - SP
		/// </summary>
		private const string SP_GET_THREADS_COUNT = "ThreadsSelectCount";
		/// <summary>
		/// Paging support procedure - SP
		/// </summary>
		private const string SP_PAGING = "Paging_Cursor";
		/// <summary>
		/// Check system full-text support - SP
		/// </summary>
		private const string SP_CHECK_FT_SUPPORT = "CheckFullTextSupport";
		/// <summary>
		/// Check if database set for body search - SP
		/// </summary>
		private const string SP_CHECK_BODY_SEARCH = "CheckBodySearch";
		/// <summary>
		/// DB settings table creation - SP
		/// </summary>
		private const string SP_SETUP_BODY_SEARCH = "SetupBodySearch";
		/// <summary>
		/// Check if database set for subject search - SP
		/// </summary>
		private const string SP_CHECK_SUBJECT_SEARCH = "CheckSubjectSearch";


		/// <summary>
		/// InitializeComponent attaches these designer commands to the adapters, but every query
		/// method then replaces an adapter's SelectCommand with a new command of its own. The
		/// adapters are therefore instance state shared by all calls, and each one holds whatever
		/// command the last call set. ContactsAdapter starts with no command and gets one only in
		/// GetMessages and GetEmailMessage.
		/// </summary>
		private System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		private System.Data.SqlClient.SqlDataAdapter EmailsAdapter;
		private System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		private System.Data.SqlClient.SqlDataAdapter ThreadsAdapter;
		private System.Data.SqlClient.SqlCommand sqlSelectCommand3;
		private System.Data.SqlClient.SqlDataAdapter MessagesAdapter;
		private System.Data.SqlClient.SqlCommand sqlSelectCommand4;
		private System.Data.SqlClient.SqlDataAdapter SingleMsgAdapter;
		private System.Data.SqlClient.SqlCommand sqlSelectCommand5;
		private System.Data.SqlClient.SqlDataAdapter AttachmentAdapter;
		private System.Data.SqlClient.SqlCommand sqlSelectCommand6;
		private System.Data.SqlClient.SqlDataAdapter BodyAdapter;
		private System.Data.SqlClient.SqlDataAdapter ContactsAdapter;
		/// <summary>
		/// Set by ConfigureSource and read by PrepareConnection for every new connection, so
		/// ConfigureSource has to run before any data method.
		/// </summary>
		private string strConnection = "";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Adding this component to the container lets the container dispose it together with its
		/// other members.
		/// </summary>
		public SQLServerDAL(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		public SQLServerDAL()
		{
			InitializeComponent();
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Only creates the commands and adapters and pairs them. No connection, command text or
		/// parameter is set here, so each method must finish configuring the command it uses.
		/// </summary>
		private void InitializeComponent()
		{
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.EmailsAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.ThreadsAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand3 = new System.Data.SqlClient.SqlCommand();
			this.MessagesAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand4 = new System.Data.SqlClient.SqlCommand();
			this.SingleMsgAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand5 = new System.Data.SqlClient.SqlCommand();
			this.AttachmentAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand6 = new System.Data.SqlClient.SqlCommand();
			this.BodyAdapter = new System.Data.SqlClient.SqlDataAdapter();
			this.ContactsAdapter = new System.Data.SqlClient.SqlDataAdapter();
			// 
			// EmailsAdapter
			// 
			this.EmailsAdapter.SelectCommand = this.sqlSelectCommand1;
			// 
			// ThreadsAdapter
			// 
			this.ThreadsAdapter.SelectCommand = this.sqlSelectCommand2;
			// 
			// MessagesAdapter
			// 
			this.MessagesAdapter.SelectCommand = this.sqlSelectCommand3;
			// 
			// SingleMsgAdapter
			// 
			this.SingleMsgAdapter.SelectCommand = this.sqlSelectCommand4;
			// 
			// AttachmentAdapter
			// 
			this.AttachmentAdapter.SelectCommand = this.sqlSelectCommand5;
			// 
			// BodyAdapter
			// 
			this.BodyAdapter.SelectCommand = this.sqlSelectCommand6;
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Sets up sql command
		/// </summary>
		private void SetCommandType(System.Data.SqlClient.SqlCommand sqlCmd, System.Data.SqlClient.SqlConnection connConnection, System.Data.CommandType cmdType, string cmdText)
		{
			// Changing the connection, type and text leaves the Parameters collection as it is.
			// This lets a caller switch a command to another procedure and keep the parameters
			// already added, as the contact queries do with @ID.
			sqlCmd.Connection = connConnection;
			sqlCmd.CommandType = cmdType;
			sqlCmd.CommandText = cmdText;
			// The timeout is in seconds and defaults to 120. An AppSettings value "CommandTimeout"
			// of "300" gives 300. A value such as "abc" makes int.Parse throw, the empty catch
			// swallows the error, and 120 stays.
			int iCmdTimeout = 120;
			if (System.Configuration.ConfigurationSettings.AppSettings["CommandTimeout"] != null)
			{
				try
				{
					iCmdTimeout = int.Parse(System.Configuration.ConfigurationSettings.AppSettings["CommandTimeout"]);
				}
				catch
				{
				}
			}
			sqlCmd.CommandTimeout = iCmdTimeout;
		}

		private System.Data.SqlClient.SqlConnection PrepareConnection()
		{
			// Returns a new connection that is not yet open. Callers either open it themselves or
			// let a data adapter's Fill open and close it, and each caller disposes it in its own
			// cleanup.
			return new System.Data.SqlClient.SqlConnection(strConnection);
		}

		/// <param name="sqlCmd">Command to put parameter to</param>
		/// <param name="paramId">parameter name</param>
		/// <param name="sqlType">parameter type</param>
		/// <param name="paramSize">parameter size</param>
		/// <param name="paramDirection">parameter direction</param>
		/// <param name="paramValue">parameter value</param>
		private void AddParamToSQLCmd(System.Data.SqlClient.SqlCommand sqlCmd, string paramId,
			System.Data.SqlDbType sqlType, int paramSize, System.Data.ParameterDirection paramDirection, object paramValue)
		{
			if (sqlCmd == null)
				throw new System.ArgumentNullException("sqlCmd");

			if (paramId == string.Empty)
				throw new System.ArgumentOutOfRangeException("paramId");

			System.Data.SqlClient.SqlParameter prm = new System.Data.SqlClient.SqlParameter();
			prm.ParameterName = paramId;
			prm.SqlDbType = sqlType;
			prm.Direction = paramDirection;
			// Size is set only for positive values, so callers that pass 0 leave the size to be
			// inferred from the value.
			if (paramSize > 0)
				prm.Size = paramSize;
			// A null value leaves Value unset. The full-text checks rely on this for their @Result
			// output parameters, which the procedure fills in.
			if (paramValue != null)
				prm.Value = paramValue;
			sqlCmd.Parameters.Add(prm);
		}
		#endregion

		#region IJournalingDAL Members

		public virtual bool TSQLSupported()
		{
			// Returns true unconditionally.
			return true;
		}

		/// <summary>
		/// Sets the connection string
		/// </summary>
		/// <param name="strConf">Connection string</param>
		public virtual void ConfigureSource(string strConf)
		{
			// The unmasked string is kept for real connections; only the copy below is masked
			// before tracing.
			strConnection = strConf;
			// remove password form trace: PWD or Password, quoted or not
			strConf = System.Text.RegularExpressions.Regex.Replace(strConf, "((?:PWD|Password)\\s*=\\s*)(\"(?:[^\"]|\"\")*\"|'(?:[^']|'')*'|[^;]*)", "$1*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			// The regex keeps the key and equals sign as group 1 and replaces the value with an
			// asterisk. The value can be double-quoted, single-quoted with doubled quotes inside,
			// or unquoted up to the next semicolon. For example,
			// Server=s;Password='a;b';Database=d is traced as Server=s;Password=*;Database=d.
			System.Diagnostics.Trace.WriteLine("ConfigureSource: "+strConf, strCat);
		}


		/// <summary>
		/// Returns the emails being monitored
		/// </summary>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetEmails(System.Collections.ArrayList arrEmails)
		{
			// An empty list selects every monitored email through the select-all procedure.
			// Otherwise each address is looked up on its own, and its rows are appended to the
			// same Emails table of one data set.
			System.Diagnostics.Trace.WriteLine("GetEmails. Emails passed: " + arrEmails.Count.ToString(), strCat);

			//Create data set
			LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();

			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();

			if (arrEmails.Count == 0)
			{
				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_ALL_EMAILS);
				this.EmailsAdapter.SelectCommand = sqlCmd;
				try
				{
					// When the connection is closed, Fill opens it and closes it again afterwards,
					// so this branch never calls Open itself. The finally block still disposes the
					// command and the connection.
					this.EmailsAdapter.Fill(dsData, "Emails");
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-GetEmails,EmailsAdapter.Fill: " + exc.Message, strCat);
					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				finally 
				{
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();
				}
			}
			else
			{
				try
				{
					// Opening once up front keeps the connection open across all the per-address
					// Fill calls, because Fill leaves an already open connection open. The finally
					// block closes it.
					connConnection.Open();
					foreach (string str in arrEmails)
					{
						// One command is reused for every address, so the previous @email
						// parameter must be removed before the next one is added.
						sqlCmd.Parameters.Clear();
						AddParamToSQLCmd(sqlCmd, "@email", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, str);
						SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_EMAILS);
						this.EmailsAdapter.SelectCommand = sqlCmd;
						this.EmailsAdapter.Fill(dsData, "Emails");
					}
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error - GetEmails,EmailsAdapter.Fill: " + exc.Message, strCat);
					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				finally 
				{
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();
				}
			}
			return dsData;
		}

		/// <summary>
		/// Returns thread data set
		/// </summary>
		/// <param name="arrEmails">list of emails being monitored</param>
		/// <param name="iStart">index of the first thread</param>
		/// <param name="iMax">maximum number of threads</param>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetThreads(System.Collections.ArrayList arrEmails, int iStart, int iMax)
		{
			// With no addresses, the select-all procedure returns the threads and the adapter
			// applies the iStart/iMax window. With addresses, the paging procedure builds the
			// query on the server from the table, columns, filter, grouping and sort passed as
			// parameters.
			System.Diagnostics.Trace.WriteLine("GetThreads. Emails passed: " + arrEmails.Count.ToString() + " iStart"+iStart+" iMax="+iMax, strCat);

			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();
			System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();

			if (arrEmails.Count == 0)
			{
				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_ALL_THREADS);
				this.ThreadsAdapter.SelectCommand = sqlCmd;
				try
				{
					// An iMax of -1, as passed by the one-argument overload, loads every row. Any
					// other value uses Fill's record window: the first iStart rows are skipped and
					// at most iMax are kept, and an iMax of 0 sets no upper bound. For example,
					// iStart 20 and iMax 10 return the 21st through 30th thread.
					if (iMax > -1)
						this.ThreadsAdapter.Fill(dsData, iStart, iMax, "Threads");
					else
						this.ThreadsAdapter.Fill(dsData, "Threads");
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-GetThreads,ThreadsAdapter.Fill: " + exc.Message, strCat);
					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				finally 
				{
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();
				}
			}
			else
			{
				try
				{
				// These strings become the paging procedure's table, key, column list, grouping
				// and sort. They yield one row per thread with its message count, its smallest
				// clean subject as the topic and its newest date, sorted newest first.
				string tables = "arc";
				string pk = "thread_id";
				string fields = "thread_id AS ThreadID, " +
					"COUNT(*) AS [Count], " +
					"MIN(clean_subject) AS Topic, " +
					"Max(arc.date) as LastDate";
				string grouping = "thread_id";
				string myFilter = "";
				string mySort = "Max(arc.date) DESC";

				StringBuilder sbFilter = new StringBuilder();
				// The filter keeps archive rows that have a thread and whose id appears in arc_add
				// for any of the addresses. Starting from 1=0 lets each address be appended as
				// another OR term without special-casing the first one. Single quotes in an
				// address are doubled so the value stays one string literal: o'neil becomes
				// 'o''neil'.
				sbFilter.Append("(arc.id IN (SELECT arc_add.id FROM arc_add WHERE ");
				sbFilter.Append("1=0");
				foreach (string str in arrEmails)
				{
					sbFilter.AppendFormat(" OR email='{0}'", str.Replace(@"'", @"''"));
				}
				sbFilter.Append(")) AND (thread_id IS NOT NULL) ");

				// A size of zero or less means no limit, and a start of zero or less means the
				// first thread.
				if (iMax <= 0)
					iMax = int.MaxValue;
				if (iStart <= 0)
					iStart = 0;


				// Set up paging
				int pageSize = iMax;
				// the page number is the start index base on the pagesize
				int pageNumber = iStart / iMax + 1;


				// The paging procedure takes a 1-based page number, not a start row, so iStart is
				// rounded down to a page boundary. iStart 50 with iMax 25 gives page 3 (rows
				// 51-75). iStart 30 gives page 2 (rows 26-50). With no limit iMax is int.MaxValue,
				// so the page is always 1.
				AddParamToSQLCmd(sqlCmd, "@Tables", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, tables);
				AddParamToSQLCmd(sqlCmd, "@PK", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, pk);
				AddParamToSQLCmd(sqlCmd, "@Sort", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, mySort);
				AddParamToSQLCmd(sqlCmd, "@PageNumber", System.Data.SqlDbType.Int, 0, System.Data.ParameterDirection.Input, pageNumber);
				AddParamToSQLCmd(sqlCmd, "@PageSize", System.Data.SqlDbType.Int, 0, System.Data.ParameterDirection.Input, pageSize);
				AddParamToSQLCmd(sqlCmd, "@Fields", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, fields);
				AddParamToSQLCmd(sqlCmd, "@Filter", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, sbFilter.ToString());
				AddParamToSQLCmd(sqlCmd, "@Group", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, grouping);
				AddParamToSQLCmd(sqlCmd, "@SelectSpec", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, myFilter);

				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_PAGING);

				System.Diagnostics.Trace.WriteLine("GetThreads. Paging filter: "+ sbFilter.ToString(), strCat);

				// set up adapter
				this.ThreadsAdapter.SelectCommand = sqlCmd;

				// Fill opens and closes the connection itself. The finally block below only
				// disposes the objects.
				this.ThreadsAdapter.Fill(dsData, "Threads");

				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-GetThreads,ThreadsAdapter.Fill: " + exc.Message, strCat);
					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				finally 
				{
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();
				}
			}
			return dsData;
		}

		/// <summary>
		/// fills the threads data set
		/// </summary>
		/// <param name="arrEmails">list of emails being monitored</param>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetThreads(System.Collections.ArrayList arrEmails)
		{
			return GetThreads(arrEmails, -1, -1);
		}


		/// <summary>
		/// Returns the number of threads the emails are involved in
		/// </summary>
		public virtual int GetThreadsCount(System.Collections.ArrayList arrEmails)
		{
			// An empty list runs the count procedure over all threads. Otherwise an ad hoc text
			// query is built with one named parameter per address. In both cases the scalar is
			// cast directly to int, so the query must return an int.
			System.Diagnostics.Trace.WriteLine("GetThreadsCount. Emails passed: " + arrEmails.Count.ToString(), strCat);

			//Threads will get count
			int iThreadsCount = 0;

			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();

			if (arrEmails.Count == 0)
			{
				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_ALL_THREADS_COUNT);
				try
				{
					connConnection.Open();
					object objResult = sqlCmd.ExecuteScalar();
					iThreadsCount = (int)objResult;
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-GetThreadsCount,ExecuteScalar: " + exc.Message, strCat);
					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				finally 
				{
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();
				}
			}
			else
			{
				try
				{
					connConnection.Open();
					// One count over every address, so a thread that several of them share counts once.
					StringBuilder sbCount = new StringBuilder("SELECT COUNT(DISTINCT thread_id) FROM arc WHERE id IN (SELECT id FROM arc_add WHERE 1=0");
					// For two addresses the text ends as WHERE 1=0 OR email = @email0 OR email =
					// @email1. The 1=0 seed lets each address add an OR term in the same way, and
					// the addresses travel as parameters rather than inside the SQL text.
					for (int i = 0; i < arrEmails.Count; i++)
					{
						sbCount.Append(" OR email = @email" + i);
						AddParamToSQLCmd(sqlCmd, "@email" + i, System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, arrEmails[i]);
					}
					// The appended parenthesis closes the IN subquery opened in the initial text.
					SetCommandType(sqlCmd, connConnection, System.Data.CommandType.Text, sbCount.Append(")").ToString());
					object objResult = sqlCmd.ExecuteScalar();
					iThreadsCount = (int)objResult;
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-GetThreadsCount,ExecuteScalar: " + exc.Message, strCat);
					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				finally 
				{
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();
				}
			}
			return iThreadsCount;
		}

		/// <summary>
		/// retrieves a thread with the messages data
		/// </summary>
		/// <param name="strThreadID">thread id</param>
		/// <param name="arrEmails">emails</param>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetMessages(string strThreadID, System.Collections.ArrayList arrEmails)
		{
			// Loads every message of the thread, then the To and CC contacts of each message, and
			// uses those contacts only for an access check. When arrEmails is not empty, a message
			// is kept only if one of the addresses is its sender or appears among its To or CC
			// recipients. The contact tables are cleared before returning.
			System.Diagnostics.Trace.WriteLine("GetMessages. Thread ID: "+strThreadID+", Emails passed: " + arrEmails.Count.ToString(), strCat);

			LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
			AddParamToSQLCmd(sqlCmd, "@ThreadID", System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, strThreadID);
			SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_MESSAGES);
			this.MessagesAdapter.SelectCommand = sqlCmd;
			// Constraints are relaxed while rows arrive, so the load does not stop on key or
			// relation rules. Turning them back on afterwards checks the loaded rows as a whole.
			dsData.EnforceConstraints = false;
			try
			{
				this.MessagesAdapter.Fill(dsData, "Messages");
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-GetMessages,MessagesAdapter.Fill: " + exc.Message, strCat);
				// This method has no finally block. Each catch therefore closes and disposes the
				// connection and the command itself before rethrowing, and the success path does
				// the same at the end.
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				sqlCmd.Dispose();
				connConnection.Dispose();

				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}
			// Re-enabling constraints validates everything loaded. The cascade rule then set on
			// the MessagesMessages foreign key makes deleting a message row also delete the rows
			// that reference it through that constraint.
			dsData.EnforceConstraints = true;
			((System.Data.ForeignKeyConstraint)dsData.Messages.Constraints["MessagesMessages"]).DeleteRule = System.Data.Rule.Cascade;

			System.Diagnostics.Trace.WriteLine("GetMessages. Get addresses", strCat);

			foreach (LANDETRO.Journaling.DAL.JournalingDataSet.MessagesRow rowMessage in dsData.Messages)
			{
				// The same command serves every message. Old parameters are cleared, and the
				// message ID is passed as a float to match the @ID type used by the other
				// single-message queries.
				sqlCmd.Parameters.Clear();
				AddParamToSQLCmd(sqlCmd, "@ID", System.Data.SqlDbType.Float, 0, System.Data.ParameterDirection.Input, rowMessage.ID);
				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_CONTACTS_TO);
				this.ContactsAdapter.SelectCommand = sqlCmd;
				try
				{
					// Fill appends, so ContactTo gathers rows for all messages. GetContactToRows
					// below picks only the rows related to the current message.
					this.ContactsAdapter.Fill(dsData, "ContactTo");
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-GetMessages,ContactsAdapterTo.Fill: " + exc.Message, strCat);
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();

					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				// Only the procedure name changes; the @ID parameter from the To query stays on
				// the command and is reused for CC.
				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_CONTACTS_CC);
				try
				{
					this.ContactsAdapter.Fill(dsData, "ContactCC");
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-GetMessages,ContactsAdapterCC.Fill: " + exc.Message, strCat);
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();

					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}

				// Prepare for authorization check
				Hashtable hashAccess = new Hashtable();

				// clear messages To field and prepare hash table for authorization check
				rowMessage.To = "";
				// Every To and CC address of this message becomes a key in hashAccess. Only the
				// keys are looked up, and an address that appears twice just overwrites its entry.
				foreach (LANDETRO.Journaling.DAL.JournalingDataSet.ContactToRow rowContact in rowMessage.GetContactToRows())
				{
					hashAccess[rowContact.Email] = 1;
				}
				foreach (LANDETRO.Journaling.DAL.JournalingDataSet.ContactCCRow rowContact in rowMessage.GetContactCCRows())
				{
					hashAccess[rowContact.Email] = 1;
				}
				// With no addresses no filtering happens, and every message is kept.
				if (arrEmails.Count > 0)
				{
					// remove messages if not allowed for this user
					System.Diagnostics.Trace.WriteLine("GetMessages. Remove unauthorized entries", strCat);
					bool bAllow = false;
					// Example: addresses a and b, and a message from c with b in CC. For a,
					// neither the sender nor the recipients match. For b, the hash contains b, so
					// the row stays. A null sender only skips the sender comparison, so recipients
					// can still allow the message.
					foreach (string str in arrEmails)
					{
						if (rowMessage.IsFromNull())
						{
							System.Diagnostics.Trace.WriteLine("GetMessages. From is null", strCat);
						}
						else if (rowMessage.From == str)
						{
							bAllow = true;
							break;
						}
						if (hashAccess.ContainsKey(str))
						{
							bAllow = true;
							break;
						}
					}
					// Delete only marks the row. The row and any rows cascaded from it are removed
					// for good by AcceptChanges below.
					if (bAllow == false)
						rowMessage.Delete();
				}
			}
			// The contacts served only the access check, so they are emptied here. AcceptChanges
			// then commits the deletions and the cleared To values, and the caller receives a data
			// set with no pending changes.
			dsData.ContactTo.Clear();
			dsData.ContactCC.Clear();
			dsData.AcceptChanges();
			if (connConnection.State == System.Data.ConnectionState.Open)
				connConnection.Close();
			sqlCmd.Dispose();
			connConnection.Dispose();

			return dsData;
		}


		/// <summary>
		/// Message data set
		/// </summary>
		/// <param name="fMessageID">Message ID</param>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetEmailMessage(double fMessageID)
		{
			// Loads one message by its float ID, then its To and CC contacts, and joins their
			// addresses into the message's To and CC fields. An unknown ID returns an empty data
			// set instead of an error.
			System.Diagnostics.Trace.WriteLine("GetEmailMessage. MessageID: " + fMessageID, strCat);

			LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
			AddParamToSQLCmd(cmd, "@ID", System.Data.SqlDbType.Float, 0, System.Data.ParameterDirection.Input, fMessageID);
			SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_SINGLE_MESSAGE);
			this.SingleMsgAdapter.SelectCommand = cmd;
			dsData.EnforceConstraints = false;
			try
			{
				this.SingleMsgAdapter.Fill(dsData, "Messages");
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-GetEmailMessage,SingleMsgAdapter.Fill: " + exc.Message, strCat);
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();

				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}
			// Returning here keeps the code below from indexing Messages[0] in an empty table.
			if (dsData.Messages.Count == 0)
			{
				System.Diagnostics.Trace.WriteLine("GetEmailMessage: Message not found", strCat);
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();

				return dsData;
			}

			System.Diagnostics.Trace.WriteLine("GetEmailMessage. Get addresses", strCat);
			// The command keeps its @ID parameter from the message query, so only the procedure
			// name and the adapter's command change for the contact queries.
			SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_CONTACTS_TO);
			this.ContactsAdapter.SelectCommand = cmd;
			try
			{
				this.ContactsAdapter.Fill(dsData, "ContactTo");
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-GetEmailMessage,ContactsAdapterTo.Fill: " + exc.Message, strCat);
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();

				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}
			SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_CONTACTS_CC);
			try
			{
				this.ContactsAdapter.Fill(dsData, "ContactCC");
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-GetEmailMessage,ContactsAdapterCC.Fill: " + exc.Message, strCat);
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();

				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}

			// Builds lists separated by "; ". For recipients x and y the loop makes "; x; y", and
			// Remove(0, 2) drops the leading separator to give "x; y". With no recipients the
			// field stays empty and nothing is removed.
			dsData.Messages[0].To = "";
			dsData.Messages[0].CC = "";
			foreach (LANDETRO.Journaling.DAL.JournalingDataSet.ContactToRow row in dsData.Messages[0].GetContactToRows())
			{
				dsData.Messages[0].To = dsData.Messages[0].To + "; " + row.Email;
			}
			if (dsData.Messages[0].To.Length > 0)
			{
				dsData.Messages[0].To = dsData.Messages[0].To.Remove(0, 2);
			}
			foreach (LANDETRO.Journaling.DAL.JournalingDataSet.ContactCCRow row in dsData.Messages[0].GetContactCCRows())
			{
				dsData.Messages[0].CC = dsData.Messages[0].CC + "; " + row.Email;
			}
			if (dsData.Messages[0].CC.Length > 0)
			{
				dsData.Messages[0].CC = dsData.Messages[0].CC.Remove(0, 2);
			}

			// Unlike GetMessages, this method leaves the ContactTo and ContactCC rows in the
			// returned set. AcceptChanges marks the rewritten To and CC values as unchanged.
			dsData.AcceptChanges();
			if (connConnection.State == System.Data.ConnectionState.Open)
				connConnection.Close();
			cmd.Dispose();
			connConnection.Dispose();

			return dsData;
		}

		/// <summary>
		/// Returns email body
		/// </summary>
		/// <param name="fMessageID">Message ID</param>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetEmailBody(double fMessageID)
		{
			// Selects the body of one message by its float ID into the Bodies table. Fill opens
			// and closes the connection, and the finally block disposes the objects on both paths.
			System.Diagnostics.Trace.WriteLine("GetEmailBody. MessageID: " + fMessageID, strCat);

			LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
			AddParamToSQLCmd(sqlCmd, "@ID", System.Data.SqlDbType.Float, 0, System.Data.ParameterDirection.Input, fMessageID);
			SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_MESSAGE_BODY);
			this.BodyAdapter.SelectCommand = sqlCmd;
			dsData.EnforceConstraints = false;
			try
			{
				this.BodyAdapter.Fill(dsData, "Bodies");
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-GetEmailBody,BodyAdapter.Fill: " + exc.Message, strCat);
				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}
			finally 
			{
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				sqlCmd.Dispose();
				connConnection.Dispose();
			}
			return dsData;
		}

		/// <summary>
		/// Returns email attachments
		/// </summary>
		/// <param name="fMessageID">Message ID</param>
		/// <param name="iAttachmentID">attachment ID</param>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetEmailAttachment(double fMessageID, int iAttachmentID)
		{
			// Selects one attachment, identified by message ID and attachment number, into the
			// Attachments table. This uses AttachmentAdapter, which GetEmailAllAttachments shares
			// by setting its own command.
			System.Diagnostics.Trace.WriteLine("GetEmailAttachment. MessageID: " + fMessageID + " AttachID: " + iAttachmentID, strCat);

			LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
			AddParamToSQLCmd(sqlCmd, "@ID", System.Data.SqlDbType.Float, 0, System.Data.ParameterDirection.Input, fMessageID);
			AddParamToSQLCmd(sqlCmd, "@AttID", System.Data.SqlDbType.Int, 0, System.Data.ParameterDirection.Input, iAttachmentID);
			SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_MESSAGE_ATTACHMENT);
			this.AttachmentAdapter.SelectCommand = sqlCmd;
			dsData.EnforceConstraints = false;
			try
			{
				this.AttachmentAdapter.Fill(dsData, "Attachments");
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-GetEmailAttachment,AttachmentAdapter.Fill: " + exc.Message, strCat);
				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}
			finally 
			{
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				sqlCmd.Dispose();
				connConnection.Dispose();
			}
			return dsData;
		}

		/// <summary>
		/// Returns all email attachments
		/// </summary>
		/// <param name="fMessageID">Message ID</param>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet GetEmailAllAttachments(double fMessageID)
		{
			// Same pattern as GetEmailAttachment, but without an attachment number, so every
			// attachment row of the message is loaded into Attachments.
			System.Diagnostics.Trace.WriteLine("GetEmailAttachments. MessageID: " + fMessageID, strCat);

			LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
			AddParamToSQLCmd(sqlCmd, "@ID", System.Data.SqlDbType.Float, 0, System.Data.ParameterDirection.Input, fMessageID);
			SetCommandType(sqlCmd, connConnection, System.Data.CommandType.StoredProcedure, SP_GET_MESSAGE_ALL_ATTACHMENTS);
			this.AttachmentAdapter.SelectCommand = sqlCmd;
			dsData.EnforceConstraints = false;
			try
			{
				this.AttachmentAdapter.Fill(dsData, "Attachments");
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-GetEmailAttachments,AttachmentAdapter.Fill: " + exc.Message, strCat);
				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}
			finally 
			{
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				sqlCmd.Dispose();
				connConnection.Dispose();
			}
			return dsData;
		}

		/// <summary>
		/// Performs search
		/// </summary>
		/// <param name="colQueryClauses">clauses</param>
		/// <returns>data set</returns>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet PerformQuery(System.Collections.ArrayList colQueryClauses, System.Collections.ArrayList arrEmails, string strSort, int iStart, int iMax, out int iTotal, int iLimit)
		{
			// Builds an ad hoc SELECT from the clauses. Each clause maps to a table alias and a
			// column expression, and its condition is appended to that table's entry in
			// htTablesBoolFilter. The FROM clause then lists every table, and the WHERE clause
			// ANDs one parenthesized block per table. Clause values are bound as @p0, @p1 and so
			// on, and access addresses as @e0 and so on. The method returns the requested rows of
			// Messages and reports the total number of matches through iTotal, using a second
			// COUNT query.
			System.Diagnostics.Trace.WriteLine("PerformQuery. Clauses: " + colQueryClauses.Count + " emails:" + arrEmails.Count, strCat);

			// At least one clause is required.
			if (colQueryClauses.Count == 0)
				throw new System.ArgumentOutOfRangeException("queryClauses");

			// separate tables from filters. We keep the where clauses separate because we will need that to
			// prepare a count. We could also want to add in the future inner and outer joins and 
			// clients might be unaware of them

			System.Collections.Specialized.StringDictionary htTablesBoolFilter = new System.Collections.Specialized.StringDictionary();
			// Keys are the table text exactly as it appears in FROM, and values are the
			// accumulated conditions. StringDictionary stores keys in lower case, so these keys
			// must stay lower case to match the case-sensitive switch below. arc and the sender
			// alias are always present because the SELECT list reads from both.
			htTablesBoolFilter.Add("arc", "");
			htTablesBoolFilter.Add("arc_add as arc_add_from", "");

			int i = 0;

			// Checked once per search, which costs one database call. The result drives both the
			// condition built here and the value preparation further down, so the two stay
			// consistent.
			bool bSubjSearch = SubjectSearchSupported();

			string comparisonOperator;
			string tableName;
			foreach (QueryClause clause in colQueryClauses)
			{			
				// find table
				switch(clause.FieldName)
				{
					// Maps the clause's field name to an alias and a column expression. Any field
					// not listed is used verbatim as an expression on arc.
					case "[From]":
							tableName = "arc_add as arc_add_from";
							comparisonOperator = "arc_add_from.email";
							break;
					case "[To]":
						tableName = "arc_add as arc_add_to";
						comparisonOperator = "arc_add_to.email";
						break;
					case "[FileName]":
						tableName = "arc_att";
						comparisonOperator = "arc_att.FileName";
						break;
					case "[Body]":
						tableName = "arc_bodies";
						comparisonOperator = "arc_bodies.Body";
						break;
					case "[Subject]":
						tableName = "arc";
						comparisonOperator = "arc.full_subject";
						break;
					case "[DT]":
						tableName = "arc";
						comparisonOperator = "arc.[date]";
						break;
					// Rebuilds the date from its year, month and day and casts it back to
					// datetime. The time of day is dropped, so comparisons work on whole days.
					case "DateValue(DT)":
						tableName = "arc";
						comparisonOperator = "CAST((CAST(YEAR([date]) as nvarchar)+'-'+CAST(MONTH([date]) as nvarchar)+'-'+CAST(DAY([date]) as nvarchar)) as datetime)";
						break;
					default:
						tableName = "arc";
						comparisonOperator = clause.FieldName;
						break;
				}

				string filter = "";
				// Each condition starts with the clause's boolean operator and is bound to @p plus
				// the clause index. Clause 0 on [Body] with CONTAINS gives "AND
				// CONTAINS(arc_bodies.Body, @p0)" when the operator is AND. A subject LIKE becomes
				// CONTAINS when subject full-text search is on. Any other operator gives the plain
				// form, such as "AND arc.full_subject = @p1".
				if (clause.ComparisonOperator == "CONTAINS" || clause.ComparisonOperator == "FREETEXT")
				{
					// full text search syntax with explicit bool operator 
					filter = string.Format(" {0} {2}({1}, {3})", clause.BooleanOperator, comparisonOperator, clause.ComparisonOperator, "@p" + i.ToString());
				}
				else if (clause.FieldName == "[Subject]" && clause.ComparisonOperator == "LIKE" && bSubjSearch != false)
				{
					// full text search syntax with explicit bool operator 
					filter = string.Format(" {0} {2}({1}, {3})", clause.BooleanOperator, comparisonOperator, "CONTAINS", "@p" + i.ToString());
				}
				else
				{
					// regular syntax with explicit bool operator 
					filter = string.Format(" {0} {1} {2} {3}", clause.BooleanOperator, comparisonOperator, clause.ComparisonOperator, "@p" + i.ToString());
					// LIKE patterns use a backslash as the escape character, which matches the
					// escaping applied to LIKE values further down.
					if (clause.ComparisonOperator == "LIKE")
						filter += " ESCAPE '\\'";
				}

				// The indexer returns null for a table not yet present, and null plus a string is
				// that string. The first condition on arc_att or arc_bodies therefore adds that
				// table, and with it a FROM entry and a join condition.
				htTablesBoolFilter[tableName] += filter;

				i++;
			}

			// Build query now
			StringBuilder sqlSelectClause = new StringBuilder();
			{
				// An iLimit above 0 adds TOP n to the select. The count query below has no TOP, so
				// iTotal counts every match.
				string strLimit = "";
				if(iLimit > 0)
				{
					strLimit = "TOP " + iLimit.ToString();
				}
				sqlSelectClause.AppendFormat(@"SELECT DISTINCT {0} arc.id, arc.thread_id AS ThreadID, arc.[date] AS dt, arc.recipients AS EmailRecipients, arc_add_from.email as [From], arc.full_subject AS subject, arc.[size]", strLimit);
				// The access restriction adds another alias of arc_add whose rows must carry one
				// of the given addresses. Two addresses give "AND (1=0 OR arc_add_access.email=@e0
				// OR arc_add_access.email=@e1)".
				if (arrEmails.Count > 0)
				{
					StringBuilder sbFilter = new StringBuilder();
					sbFilter.Append(" AND (1=0");
					int iEmail = 0;
					foreach (string str in arrEmails)
					{
						sbFilter.AppendFormat(" OR arc_add_access.email=@e{0}", iEmail);
						iEmail++;
					}
					sbFilter.Append(")");
					htTablesBoolFilter.Add("arc_add as arc_add_access", sbFilter.ToString());
				}

				StringBuilder sqlFromClause = new StringBuilder();
				sqlFromClause.Append("FROM ");

				StringBuilder sqlWhereClause = new StringBuilder();
				sqlWhereClause.Append("WHERE ");

				// The dictionary does not enumerate in insertion order. That is fine here, because
				// the tables are listed separated by commas and every join is expressed in WHERE.
				foreach (string str in htTablesBoolFilter.Keys)
				{
					// Table
					sqlFromClause.Append(str).Append(", ");

					// Filter
					string tableFilter = "";
					{
						// Each join condition ties its alias to arc.id. The sender alias is
						// limited to address type 0 and the recipient alias to types 1 and 2; arc
						// itself gets no join condition.
						switch (str)
						{
							case "arc_add as arc_add_from":
								tableFilter = @"arc.id=arc_add_from.id and arc_add_from.type=0";
								break;
							case "arc_add as arc_add_to":
								tableFilter = @"arc.id=arc_add_to.id and arc_add_to.type in (1,2)";
								break;
							case "arc_att":
								tableFilter = @"arc.id=arc_att.id";
								break;
							case "arc_bodies":
								tableFilter = @"arc.id=arc_bodies.id";
								break;
							case "arc_add as arc_add_access":
								tableFilter = @"arc.id=arc_add_access.id";
								break;
						}
					}
					// Each table contributes "( (join) and ((1=1) conditions) ) AND ", or "( (1=1)
					// ) AND " when it has neither a join nor conditions. The (1=1) gives the first
					// condition's leading boolean operator a left operand.
					if (tableFilter.Length > 0)
						sqlWhereClause.AppendFormat(@"( ({0}) ", tableFilter);
					else
						sqlWhereClause.Append(@"( (1=1)");
					
					if (htTablesBoolFilter[str].Length > 0)
						sqlWhereClause.AppendFormat(@" and ((1=1) {0}) )", htTablesBoolFilter[str]);
					else
						sqlWhereClause.Append(@" ) ");
					sqlWhereClause.Append("AND ");
				}

				// remove remaining commas
				sqlFromClause.Remove(sqlFromClause.Length - 2, 2);
				// These drop the trailing ", " after the last table and the trailing "AND " after
				// the last block. Both builders always get at least two entries, so neither trim
				// cuts real text.
				sqlWhereClause.Remove(sqlWhereClause.Length - 4, 4);

				// Build result query
				string resultQuery = sqlSelectClause.ToString() + " " + sqlFromClause.ToString() + " " + sqlWhereClause.ToString() + " ORDER BY " + strSort;
				
				System.Diagnostics.Trace.WriteLine("PerformQuery. Result query: " + resultQuery, strCat);

				// Crate connection
				System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
				System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();

				// Fill params
				i = 0;
				// Numbering restarts at 0 and walks the clauses in the same order as the condition
				// loop, so each @p index matches its condition.
				foreach(LANDETRO.Journaling.DAL.QueryClause qc in colQueryClauses)
				{
					string strValue = qc.FieldValue;
					// append wildcard
					if(qc.ComparisonOperator == "LIKE")
					{
						string sVal = "";
						// In full-text subject mode, double quotes and asterisks are stripped and
						// the term is wrapped as a quoted prefix term: invoice becomes
						// "*invoice*".
						if (qc.FieldName == "[Subject]" && bSubjSearch != false)
						{
							sVal = qc.FieldValue.Trim().Replace("\"", "").Replace("*", ""); 
							sVal = "\"*" + sVal + "*\"";
						}
						else
						{
							// Otherwise the value is escaped for LIKE with backslashes. Existing
							// backslashes are doubled first, so the escapes added afterwards are
							// not doubled again. The value is then wrapped in % for a substring
							// match: 50%_off becomes %50\%\_off%.
							sVal = qc.FieldValue.Trim().Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("^", "\\^").Replace("[", "\\[").Replace("]", "\\]"); 
							sVal = "%" + sVal + "%";
						}
						strValue = sVal;
					}
					// The parameter's SQL type comes from the clause's DataType, and the value is
					// the prepared string.
					AddParamToSQLCmd(sqlCmd, "@p" + i.ToString(), qc.DataType, 0, System.Data.ParameterDirection.Input, strValue);
					i++;
				}
				i = 0;
				// The @e parameters follow the list order used when the access condition was
				// built.
				foreach (string str in arrEmails)
				{
					AddParamToSQLCmd(sqlCmd, "@e" + i.ToString(), System.Data.SqlDbType.NVarChar, 0, System.Data.ParameterDirection.Input, str);
					i++;
				}

				// Perform search
				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.Text, resultQuery);
				LANDETRO.Journaling.DAL.JournalingDataSet dsData = new LANDETRO.Journaling.DAL.JournalingDataSet();
				dsData.EnforceConstraints = false;
				this.MessagesAdapter.SelectCommand = sqlCmd;
				try
				{
					// An iStart of -1 loads every row. Otherwise the adapter skips iStart rows and
					// keeps at most iMax, where 0 means no upper bound.
					if (iStart > -1)
						this.MessagesAdapter.Fill(dsData, iStart, iMax, "Messages");
					else
						this.MessagesAdapter.Fill(dsData, "Messages");
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-PerformQuery,MessagesAdapter.Fill: " + exc.Message, strCat);
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();

					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}

				// Now Count all resulting rows
				System.Diagnostics.Trace.WriteLine("PerformQuery - calculate total", strCat);
				// The count reuses the same FROM and WHERE text and the same parameters, without
				// TOP and ORDER BY. It counts distinct message ids because joins with several
				// address or attachment rows can repeat a message.
				resultQuery = "SELECT COUNT(DISTINCT arc.ID) " + sqlFromClause.ToString() + " " + sqlWhereClause.ToString();
				System.Diagnostics.Trace.WriteLine("PerformQuery. Count query: " + resultQuery, strCat);

				// Perform count
				SetCommandType(sqlCmd, connConnection, System.Data.CommandType.Text, resultQuery);
				try
				{
					// Unlike Fill, ExecuteScalar needs an open connection, so it is opened here
					// and closed in the finally block.
					connConnection.Open();
					object objRes = sqlCmd.ExecuteScalar();
					iTotal = (int)objRes;
				}
				catch (System.Exception exc)
				{
					System.Diagnostics.Trace.WriteLine("Error-PerformQuery. Count, ExecuteScalar: " + exc.Message, strCat);
					throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
				}
				finally 
				{
					if (connConnection.State == System.Data.ConnectionState.Open)
						connConnection.Close();
					sqlCmd.Dispose();
					connConnection.Dispose();
				}

				return dsData;
			}
		}
		/// <summary>
		/// Performs search
		/// </summary>
		/// <param name="colQueryClauses">clauses</param>
		/// <returns>data set</returns>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet PerformQuery(System.Collections.ArrayList colQueryClauses, System.Collections.ArrayList arrEmails)
		{
			int iTotal;
			// Sorts by DT DESC, with no paging and no TOP limit. The computed total is discarded.
			return PerformQuery(colQueryClauses, arrEmails, "DT DESC", -1, -1, out iTotal, -1);
		}

		/// <summary>
		/// Performs search
		/// </summary>
		/// <param name="colQueryClauses">clauses</param>
		/// <returns>data set</returns>
		public virtual LANDETRO.Journaling.DAL.JournalingDataSet PerformQuery(System.Collections.ArrayList colQueryClauses, System.Collections.ArrayList arrEmails, string strSort, int iStart, int iMax, out int iTotal)
		{
			// Forwards with an iLimit of -1, so no TOP clause is added.
			return PerformQuery(colQueryClauses, arrEmails, strSort, iStart, iMax, out iTotal, -1);
		}

		/// <summary>
		/// Performs maintenance
		/// </summary>
		public void PerformMaintenance()
		{
			// Runs the maintenance procedure as a non-query with the configured timeout. Errors
			// are traced and rethrown as DALException.
			System.Diagnostics.Trace.WriteLine("PerformMaintenance", strCat);

			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
			SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_MAINTENANCE);
			try
			{
				connConnection.Open();
				cmd.ExecuteNonQuery();
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error-PerformMaintenance: " + exc.Message, strCat);
				throw new LANDETRO.Journaling.Exceptions.DALException(exc.Message, exc);
			}
			finally 
			{
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();
			}
		}

		/// <summary>
		/// Checks whether the body field is a full text search field
		/// </summary>
		/// <returns>Whether the "Body" field is a full text search</returns>
		public bool BodySearchSupported()
		{
			// Reads the procedure's @Result output parameter, and only the value 1 means true. Any
			// error is only traced, including a null result that cannot be cast to int, so
			// iSupported stays 0 and the method returns false.
			System.Diagnostics.Trace.WriteLine("BodySearchSupported", strCat);
			int iSupported = 0;
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
			SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_CHECK_BODY_SEARCH);
			AddParamToSQLCmd(cmd, "@Result", System.Data.SqlDbType.Int, 0, System.Data.ParameterDirection.Output, null);

			try
			{
				connConnection.Open();
				cmd.ExecuteNonQuery();
				iSupported = (int)(cmd.Parameters["@Result"].Value);
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("BodySearchSupported. Error:"+ exc.Message, strCat);
			}
			finally 
			{
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();
			}
			if (iSupported == 1)
			{
				System.Diagnostics.Trace.WriteLine("BodySearchSupported. True", strCat);
				return true;
			}
			System.Diagnostics.Trace.WriteLine("BodySearchSupported. False", strCat);
			return false;
		}

		/// <summary>
		/// Checks whether the body field is a full text search field and sets it up if it's not
		/// </summary>
		/// <returns>Success</returns>
		public bool EnableBodySearch(bool enable)
		{
			// Only enabling is accepted. If body search is not yet on, this checks that the server
			// supports full-text search and, only then, runs the setup procedure.
			System.Diagnostics.Trace.WriteLine("EnableBodySearch", strCat);

			// cannot disable once we have enabled
			if (enable == false)
				throw new System.ApplicationException("Full-text serach disabling is not supported");

			// When body search is already on, the method returns true without touching the server
			// again.
			if (BodySearchSupported())
				return true;

			int iSupported = 0;
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
			SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_CHECK_FT_SUPPORT);
			AddParamToSQLCmd(cmd, "@Result", System.Data.SqlDbType.Int, 0, System.Data.ParameterDirection.Output, null);

			try
			{
				System.Diagnostics.Trace.WriteLine("EnableBodySearch - SP_CHECK_FT_SUPPORT", strCat);
				connConnection.Open();
				cmd.ExecuteNonQuery();
				iSupported = (int)(cmd.Parameters["@Result"].Value);
				if (iSupported == 1)
				{
					System.Diagnostics.Trace.WriteLine("EnableBodySearch - SP_SETUP_BODY_SEARCH", strCat);
					// The same command, still carrying its @Result output parameter, is switched
					// to the setup procedure and run on the already open connection.
					SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_SETUP_BODY_SEARCH);
					cmd.ExecuteNonQuery();
				}
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("EnableBodySearch. Error:"+ exc.Message, strCat);
				// A failure anywhere, including one raised by the setup procedure after support
				// was confirmed, makes the method report false.
				iSupported = 0;
			}
			finally 
			{
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();
			}
			// True means the server reported full-text support and setup ran without an exception.
			// Body search is not checked again afterwards.
			if (iSupported == 1)
			{
				System.Diagnostics.Trace.WriteLine("EnableBodySearch. True", strCat);
				return true;
			}
			System.Diagnostics.Trace.WriteLine("EnableBodySearch. False", strCat);
			return false;
		}

		/// <summary>
		/// Checks whether the subject field is a full text search field
		/// </summary>
		/// <returns>Whether the "Subject" field is a full text search</returns>
		public bool SubjectSearchSupported()
		{
			// Same pattern as BodySearchSupported, using the subject check procedure. PerformQuery
			// calls it once per search to choose between CONTAINS and LIKE for subject clauses.
			System.Diagnostics.Trace.WriteLine("SubjectSearchSupported", strCat);
			int iSupported = 0;
			System.Data.SqlClient.SqlConnection connConnection = PrepareConnection();
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
			SetCommandType(cmd, connConnection, System.Data.CommandType.StoredProcedure, SP_CHECK_SUBJECT_SEARCH);
			AddParamToSQLCmd(cmd, "@Result", System.Data.SqlDbType.Int, 0, System.Data.ParameterDirection.Output, null);

			try
			{
				connConnection.Open();
				cmd.ExecuteNonQuery();
				iSupported = (int)(cmd.Parameters["@Result"].Value);
			}
			catch (System.Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("SubjectSearchSupported. Error:"+ exc.Message, strCat);
			}
			finally 
			{
				if (connConnection.State == System.Data.ConnectionState.Open)
					connConnection.Close();
				cmd.Dispose();
				connConnection.Dispose();
			}
			if (iSupported == 1)
			{
				System.Diagnostics.Trace.WriteLine("SubjectSearchSupported. True", strCat);
				return true;
			}
			System.Diagnostics.Trace.WriteLine("SubjectSearchSupported. False", strCat);
			return false;
		}


		#endregion
	}
}
