using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.Journaling.ASPNET.Code;
using LANDETRO.Journaling.DAL;
using System.Globalization;
using LANDETRO.Journaling.Exceptions;
using LANDETRO.Journaling.ASPNET.UserControls;
using LANDETRO.Journaling.Localization;
using System.Diagnostics;

namespace LANDETRO.Journaling.ASPNET
{
	/// <summary>
	/// Shows one archived message with headers, body and thread, once the ID parses and the user
	/// may view it.
	/// </summary>
	public class message : System.Web.UI.Page
	{
		#region Private declarations and code
		protected LANDETRO.Journaling.ASPNET.UserControls.MessageHeader ctlMsgHeaders;
		protected LANDETRO.Journaling.ASPNET.UserControls.InternetHeaders ctlInetHeaders;
		protected LANDETRO.Journaling.ASPNET.UserControls.MessageBody ctlMsgBody;
		protected LANDETRO.Journaling.DAL.IJournalingData pData;
		protected LANDETRO.Journaling.DAL.JournalingDataSet JournalDS;
		protected System.Web.UI.WebControls.Label txtError;
		protected LANDETRO.Journaling.ASPNET.UserControls.Conversations ctlThreads;
		protected double fMessageID = 0;
		protected System.Collections.ArrayList arrEmails;

		const string strCat = "message";
	
		/// <summary>
		/// Hides headers and body and shows the text, so callers must return right after calling.
		/// </summary>
		private void PrintError(string strError)
		{
			// Custom warning message; no need to stop by this page, as no critical error occured
			Trace.Warn("Other",strError);
			System.Diagnostics.Trace.WriteLine("Warning: " + strError,strCat);
			txtError.Text = strError;
			txtError.Visible = true;
			ctlMsgHeaders.Visible = false;
			ctlMsgBody.Visible = false;
		}
	
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;

        private void Page_Load(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress ,strCat);
		
			// Get reference to data object (data access layer)
			base.Trace.Write("DAL","GetDataObject");
			pData = LANDETRO.Journaling.Settings.Global.GetDataObject(Cache,(System.Security.Principal.WindowsIdentity)User.Identity);

			// Check if the ID has been passed as parameter
			string strID = Request.QueryString["ID"];
		
			if (strID == "") 
			{
				PrintError(StringsProvider1.GetString(txtError,"InvalidID"));
				return;
			}

			try
			{
				fMessageID = Convert.ToDouble(strID);
			}
			catch
			{
				PrintError(StringsProvider1.GetString(txtError,"InvalidID"));
				return;
			}
			
			arrEmails = new System.Collections.ArrayList();

			// Get the list of e-mail addresses the user can access - to check if current user 
			// has permissions to look at this message
			AD adl = new AD(User.Identity,"",Cache);
			string strUserName = adl.UserName;
		
			// Fill message information
			FillDataSet();
		
			// Messages[0] is used from here on, so an empty result has to stop the page.
			if (JournalDS.Messages.Count == 0) // No message found with this ID in the journal table 
			{
				PrintError(StringsProvider1.GetString(txtError,"NotFound"));
				return;
			}
			
			// If the user does not have Administrator access, search records user is allowed to view
			if (!LANDETRO.Journaling.Settings.Global.AuthorizeFullAccess(Cache,(System.Security.Principal.WindowsPrincipal)Page.User))
			{
				bool bAccessOk = false;
				
				base.Trace.Write("AD","GetProxyEmails");
				arrEmails = adl.GetProxyEmails(strUserName);

				// Check: are any of the proxy e-mails in the FROM, TO or CC fields?
				foreach (string strMail in arrEmails)
				{
					// From must match an address exactly, and so must one of the "; "-separated
					// addresses in To or CC.
					if (strMail == JournalDS.Messages[0].From ||
						("; " + JournalDS.Messages[0].To + "; ").IndexOf("; " + strMail + "; ") >= 0 ||
						("; " + JournalDS.Messages[0].CC + "; ").IndexOf("; " + strMail + "; ") >= 0)
					{
						bAccessOk = true;
						break;
					}
				}
			
				// if not any of the proxy addresses are found in the from/to/cc fields, the user has no acces to this message
				if (!bAccessOk)
				{
					PrintError(StringsProvider1.GetString(txtError,"Denied"));
					return;
				}
			}
			
			// Refresh binds only on the first request; postbacks keep control state and rebind
			// through the thread events.
			if (!Page.IsPostBack)
				Refresh();
	
			// Register Conversations control event(s)

			// Tree rebinding at click events
			ctlThreads.MessageSelected += new 
				LANDETRO.Journaling.ASPNET.UserControls.Conversations.TreeClickHandler(this.ctlThreads_MessageSelected);
			// Handlers are attached on every load because delegates are not kept across requests.
			ctlThreads.RebindMessages += new
				LANDETRO.Journaling.ASPNET.UserControls.Conversations.MessagesRebindHandler(this.ctlThreads_RebindMessages);
			ctlThreads.RebindThreads += new System.EventHandler(this.ctlThreads_RebindThreads);
		}

		// Rebind dataset
		private void FillDataSet()
		{
			
			base.Trace.Write("DAL","GetEmailMessage");
			// Replaces JournalDS, so anything bound to the old instance must be bound again.
			JournalDS = pData.GetEmailMessage(fMessageID); 
			
			base.Trace.Write("DAL","GetEmailAllAttachments");
			JournalDS.Merge(pData.GetEmailAllAttachments(fMessageID)); // merge datasets
		}

		private void Refresh()
		{
			// Rebind all messages
			base.Trace.Write("UI","Refresh");
			// bind message list too
			ctlThreads_RebindThreads(null,null);

			ctlMsgHeaders.DataSource = JournalDS;
			ctlMsgBody.MessageID = fMessageID;
			
			// Reading Messages[0] assumes the reload inside ctlThreads_RebindThreads still found
			// the message.
			ctlMsgBody.Encrypted = JournalDS.Messages[0].Encrypted;
			ctlMsgBody.Signed = JournalDS.Messages[0].Signed;
			
			// Inet headers' CData section could not be passed via DataBinding, do it manually
			if (!JournalDS.Messages[0].IsInetHeadersNull())
			{
				// trim will not work on '\n' ... http://support.microsoft.com/default.aspx?scid=kb;en-us;305121&Product=vbnet
				ctlInetHeaders.HeadersText = JournalDS.Messages[0].InetHeaders.Trim("\r\n\t ".ToCharArray());
				ctlInetHeaders.Visible = true;
			}
			
			// Bind all
			DataBind();
		}
	
		// Rebind just the thread list
		private void ctlThreads_RebindThreads(object sender, System.EventArgs e)
		{
			// Refills JournalDS before it reads the thread ID, so the thread comes from fresh
			// data.
			FillDataSet();
		
			// Populate thread list control - only current thread will be displayed
			LANDETRO.Journaling.DAL.JournalingDataSet ds = new LANDETRO.Journaling.DAL.JournalingDataSet();
			// A dataset holding a single thread row limits the tree to this message's thread.
			LANDETRO.Journaling.DAL.JournalingDataSet.ThreadsRow row = ds.Threads.NewThreadsRow();
			row.ThreadID = JournalDS.Messages[0].ThreadID;
			
			ds.Threads.AddThreadsRow(row);
			
			ctlThreads.ThreadsDataSource = ds;	
		}

		private void ctlThreads_RebindMessages(object sender, string strThread)
		{
			base.Trace.Write("DAL","GetMessages");
		
			// This page only enumerates messages for current thread (strThread)
			ctlThreads.MessagesDataSource = pData.GetMessages(strThread,arrEmails);
		}
		
		private void ctlThreads_MessageSelected(object sender, string strID)
		{
			string redir = "message.aspx?ID=" + strID;
			base.Trace.Write("Navigation",redir);
			Response.Redirect(redir);
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.JournalDS = new LANDETRO.Journaling.DAL.JournalingDataSet();
			((System.ComponentModel.ISupportInitialize)(this.JournalDS)).BeginInit();
			this.JournalDS.DataSetName = "JournalingDataSet";
			this.JournalDS.Locale = new System.Globalization.CultureInfo("en-US");
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Error += new System.EventHandler(this.message_Error);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.JournalDS)).EndInit();
		}
		#endregion

		private void message_Error(object sender, System.EventArgs e)
		{
			// Global application error handling routine - for errors that affect the remoting service,
			// e.g. when cannot connect to remote component

			// JournalingExceptions can be treated as warnings; if a warning occurs, highlight the error
			// on the user interface but don't display the stack trace information

			// Errors that the programmer didn't foresee will be caught by unhandled exceptions handler
			// (GLOBAL.ASAX) and they will contain stack trace information
			if (Server.GetLastError() is JournalingException)
			{
				// Journaling errors are cleared and shown on the page; any other error goes on to
				// Global's Application_Error.
				JournalingException ex = (JournalingException)Server.GetLastError();
				System.Diagnostics.Trace.WriteLine("Error: Application error intercepted: " + ex.Message,strCat);
				Server.ClearError();
				ErrorMessage.DisplayMessage(this,ex);
			}
			else
			{
				// Unhandled exception; save it to trace log and let the default ASP.NET exception strategy to deal with it
				base.Trace.Warn("Unhandled error",Server.GetLastError().Message,Server.GetLastError());
				System.Diagnostics.Trace.WriteLine("Error: " + Server.GetLastError().Message,strCat);
			}
		}
	}
}
