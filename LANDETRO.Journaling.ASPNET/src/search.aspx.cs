using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.Journaling.ASPNET.Code;
using LANDETRO.Journaling.ASPNET.UserControls;
using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Localization;
using LANDETRO.Journaling.Exceptions;
using System.Diagnostics;
using System.Data.SqlClient;

namespace LANDETRO.Journaling.ASPNET
{
	/// <summary>
	/// Search form with a variable number of clause controls and a paged result list.
	/// </summary>
	public class search : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.PlaceHolder plhClauses;
		protected System.Web.UI.WebControls.Button btnAddClause;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnPerformQuery;
		protected System.Web.UI.WebControls.Button btnRemoveClause;
		protected System.Web.UI.HtmlControls.HtmlTable tblResults;
		protected System.Web.UI.WebControls.Label txtJournalSearch;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtResults;
		protected System.Web.UI.WebControls.TextBox txtEmpty;
		protected System.Web.UI.WebControls.Label txtResultsOverflow;
		protected LANDETRO.Journaling.ASPNET.UserControls.searchresults ctlResults;
	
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
			this.btnPerformQuery.Click += new System.EventHandler(this.btnPerformQueryClick);
			this.btnAddClause.Click += new System.EventHandler(this.btnAddClause_Click);
			this.btnRemoveClause.Click += new System.EventHandler(this.btnRemoveClause_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Error += new System.EventHandler(this.search_Error);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		
		/// <summary>
		/// The clause count lives in view state because dynamic controls have to be rebuilt with
		/// the same count on every postback.
		/// </summary>
		private int ClauseCount 
		{
			get
			{
				if (ViewState["ClauseCount"] == null)
					return 2; // default, 2 is really nice
				else
					return (int) ViewState["ClauseCount"];
			}
			set
			{
				ViewState["ClauseCount"] = value;
			}
		}
		
		const string strCat = "search";

		private void Page_Load(object sender, System.EventArgs e)
		{
			// cache RESET-> touch cache
			string str = "RESET_" + Session.SessionID;
			// Adds a five-minute RESET_ marker only when none exists, so a marker set by logoff is
			// not overwritten here.
			if (Cache[str] == null)
			{
				this.Cache.Insert(str, System.DateTime.Now, null, 
					System.DateTime.Now.AddMinutes(5), TimeSpan.Zero);
			}
			System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress ,strCat);
			
			// Show the appropriate number of queryfield controls
			DisplayClauses();
			ctlResults.RebindCommand +=new System.EventHandler(this.ctlResults_RebindCommand);

			if (!Page.IsPostBack)
			{
				base.Trace.Write("DAL","GetDataObject");
				IJournalingData pData = LANDETRO.Journaling.Settings.Global.GetDataObject(Cache,(System.Security.Principal.WindowsIdentity)User.Identity);
				bool bSupportSQL = pData.TSQLSupported();
                bool bBodySearch = pData.BodySearchSupported();
				// Kept in view state so later postbacks need no data-layer call to learn these
				// capabilities.
				ViewState["TSQLSupported"] = bSupportSQL;
                ViewState["BodySearchSupported"] = bBodySearch;
				BindQueryFieldTypes(bSupportSQL, bBodySearch);

				if (ClauseCount < 2)
					btnRemoveClause.Enabled = false;
			}
		}

		private void DisplayClauses()
		{
			for (int i = 0; i < ClauseCount; i++)
			{
				// Create query field controls
				AddClause(false);
			}
		}
	
		// Set all the query fields to be in TSQL or OLE format
		private void BindQueryFieldTypes(bool bUseSQL, bool bBodySearch)
		{
			for (int i = 0; i< plhClauses.Controls.Count; i++)
			{
				QueryField q = (QueryField)plhClauses.Controls[i];
				q.UseSQLSyntax = bUseSQL;
                q.BodySearchSupported = bBodySearch;
				// The first clause takes no AND/OR operator, since nothing comes before it.
				if (i == 0)
					q.DisplayBoolean = false;
			}
		}

		// Add a new query clause
		private void AddClause(bool bindData)
		{
			// Create query field controls
			QueryField ctl = (QueryField)LoadControl("~/UserControls/QueryField.ascx");
			
			// Create a bunch of controls (eh)
			plhClauses.Controls.Add(ctl); // this will be our control
			if (bindData)
			{
				// Only clauses added on a postback bind here; the flags are in view state because
				// the first load stored them.
				ctl.UseSQLSyntax = (bool)ViewState["TSQLSupported"];
                ctl.BodySearchSupported = (bool)ViewState["BodySearchSupported"];
				ctl.LoadFields();
			}
		}

		// handle ADD button click
		private void btnAddClause_Click(object s, System.EventArgs e)
		{	
			ClauseCount++;
			AddClause(true);
		
			btnRemoveClause.Enabled = true;
			// Nine clauses is the upper limit; at nine the Add button is disabled.
			if (ClauseCount == 9)
				btnAddClause.Enabled = false;
		}

		private void btnRemoveClause_Click(object s, System.EventArgs e)
		{
			// At least one clause always remains.
			if (ClauseCount > 1)
			{
				ClauseCount--;
						
				// Remove the last control
				plhClauses.Controls.RemoveAt(plhClauses.Controls.Count-1);
			}

			if (ClauseCount < 2)
				btnRemoveClause.Enabled = false;

			if (ClauseCount < 9)
				btnAddClause.Enabled = true;
		}

		private void btnPerformQueryClick(object s, System.EventArgs e)
		{	
			// A new query starts from the first page; the start row is page index times page size,
			// for example page 2 with size 25 starts at row 50.
			ctlResults.CurrentPageIndex = 0;
			string strSort = ctlResults.SortField + (ctlResults.SortAscending ? "" : " DESC");
			ExecuteQuery(strSort, ctlResults.CurrentPageIndex * ctlResults.PageSize, ctlResults.PageSize);
		}

		private void ExecuteQuery(string strSort, int iStart, int iMax)
		{
			// Search through the journal
			base.Trace.Write("UI","BuildQuery");
			ArrayList arr = BuildQuery();

            // When body search is unsupported, any CONTAINS or FREETEXT clause stops the query
            // with a message.
            bool bBodySearch = (bool)ViewState["BodySearchSupported"];
            if (!bBodySearch)
            {
                // check if we are using search combos and return an error if so
                bool bSearchcombo = false; 
                foreach (QueryClause cl in arr) 
                {
                    if (cl.ComparisonOperator == "CONTAINS" || cl.ComparisonOperator == "FREETEXT")
                        bSearchcombo = true;
                }

                if (bSearchcombo == true)
                {
                    tblResults.Visible = true;
                    lblError.Text = StringsProvider1.GetString(lblError,"BSNotSupported") + "<br/><br/>"; 
                    base.Trace.Warn("Search",lblError.Text);
                    return;
                }
            }

			// When every clause is empty, no query runs and nothing changes on screen.
			if (arr.Count > 0) 
			{		
				try
				{
					ArrayList arrEmails = new ArrayList();

					// If the user does not have Administrator access, search records user is allowed to view
					if (!LANDETRO.Journaling.Settings.Global.AuthorizeFullAccess(Cache,(System.Security.Principal.WindowsPrincipal)Page.User))
					{
						AD adl = new AD(User.Identity,"",Cache);
				
						base.Trace.Write("AD","GetProxyEmails");
						arrEmails = adl.GetProxyEmails(adl.UserName);
						
						// A limited user with no addresses gets no results and no message; the
						// query never runs.
						if (arrEmails.Count == 0)
						{
							base.Trace.Warn("AD","GetProxyEmails empty");
							System.Diagnostics.Trace.WriteLine("Warning: GetProxyEmails empty",strCat);
							return;
						}
					}
				
					// Get reference to data object (data access layer)
					base.Trace.Write("DAL","GetDataObject");
					IJournalingData pData = LANDETRO.Journaling.Settings.Global.GetDataObject(Cache,(System.Security.Principal.WindowsIdentity)User.Identity);
				
					// PERFORM QUERY
					base.Trace.Write("DAL","PerformQuery");
					if (base.Trace.IsEnabled)
					{
						string str = "";
						foreach (QueryClause c in arr) 
						{
							str += c.BooleanOperator + "|" + c.ComparisonOperator + "|" + c.FieldName + "|"+c.FieldValue;
						}
						base.Trace.Write("Search",str);
						System.Diagnostics.Trace.WriteLine("ExecuteQuery. Clause: "+str,strCat);
					}
					// The total row count comes back through iOutput.
					int iOutput = 0;
					//25-7-07 Implement 2000 limit for search results (full-text search / keyword search )
					int limit = 2000;
					if (ConfigurationSettings.AppSettings["SearchLimit"] != null) {
						try 
						{
							// SearchLimit overrides the 2000 default; a value that does not parse
							// keeps 2000.
							limit = int.Parse(ConfigurationSettings.AppSettings["SearchLimit"]);
						}
						catch{}
					}
					JournalingDataSet ds = pData.PerformQuery(arr,arrEmails,strSort,iStart,iMax,out iOutput,limit);
					ctlResults.DataSource = ds;
					
					//25-7-07 Show overflow message
					if (iOutput > limit) 
					{
						txtResultsOverflow.Text = string.Format(StringsProvider1.GetString(txtResultsOverflow,"FORMAT"),limit);
						txtResultsOverflow.Visible = true;
						ctlResults.MessagesCount = limit;
					}
					else 
					{
						txtResultsOverflow.Visible = false;
						ctlResults.MessagesCount = iOutput;
					}
					txtResults.Text = string.Format(StringsProvider1.GetString(txtResults,"FORMAT"),iOutput);					
					
					tblResults.Visible = true;
					lblError.Text = "";
					ctlResults.DataBind();
				}
				catch (System.Exception ex) // catch any query exceptions
				{		
					// Hide the chart and show error message to user
					tblResults.Visible = true;
					lblError.Text = String.Format(StringsProvider1.GetString(lblError,"FORMAT"),ex.Message) + "<br/><br/>"; 
					base.Trace.Warn("Search",lblError.Text);

					System.Diagnostics.Trace.WriteLine("Warning. Execute query: "+ex.Message,strCat);
				}
			}	
		}
		
		/// <summary>
		/// Make an array of QueryClause objects and populate it with values from the QueryField controls
		/// </summary>
		/// <returns>ArrayList with query clauses</returns>
		private ArrayList BuildQuery() 
		{
			ArrayList arr = new ArrayList();
			foreach (QueryField q in plhClauses.Controls) 
			{	
				QueryClause c = q.QueryClause;
				// Clauses with an empty value are left out of the query.
				if (c != null && c.FieldValue != "") 
					arr.Add(c);
			}
			// return an ArrayList which was built from controls on the page
			return arr;
		}
		
		/// <summary>
		/// Paging and sorting run the query again with the current page and sort.
		/// </summary>
		private void ctlResults_RebindCommand(object sender, System.EventArgs e)
		{
			string strSort = ctlResults.SortField + (ctlResults.SortAscending ? "" : " DESC");
			ExecuteQuery(strSort, ctlResults.CurrentPageIndex * ctlResults.PageSize, ctlResults.PageSize);
		}

		private void search_Error(object sender, System.EventArgs e)
		{
			// Global application error handling routine - for errors that affect the remoting service,
			// e.g. when cannot connect to remote component

			// JournalingExceptions can be treated as warnings; if a warning occurs, highlight the error
			// on the user interface but don't display the stack trace information

			// Errors that the programmer didn't foresee will be caught by unhandled exceptions handler
			// (GLOBAL.ASAX) and they will contain stack trace information
			if (Server.GetLastError() is JournalingException)
			{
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
