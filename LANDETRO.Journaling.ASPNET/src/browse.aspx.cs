/*
 * Main browsing page: it shows the journaled e-mails and conversation threads for an account.
 * Full-access users pick an account, or "All", from ddlAccounts; others get data fetched for their
 * own proxy addresses, which are looked up through AD. E-mail tables, thread counts, thread pages
 * and thread messages are cached per session under keys built from the session ID and the selected
 * account value. Each of these entries depends on the RESET_<session> cache item, so re-inserting
 * that item drops them all. The Conversations control raises events that ask the page to rebind
 * threads, load one thread's messages or open a message.
 */
using System;
using System.Data;
using System.IO;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;

using LANDETRO.Journaling.ADRemoting;
using LANDETRO.Journaling.ASPNET.Code;
using LANDETRO.Journaling.ASPNET.UserControls;
using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Exceptions;
using LANDETRO.Journaling.Settings;
using LANDETRO.WebComponents.Localization;

using System.Diagnostics;

using System.Web.Caching;


namespace LANDETRO.Journaling.ASPNET {
  public class browse : Page {
  #region variables
    /// <summary>
    /// Category passed to System.Diagnostics.Trace for this page's log lines.
    /// </summary>
    private const string strCat = "browse";
    
    /// <summary>
    /// Set on every request from AuthorizeFullAccess; it decides whether the account picker is
    /// shown and whether the empty-proxy checks abort.
    /// </summary>
    protected bool bFullAccess = false;
    /// <summary>
    /// The account whose proxy addresses are loaded. The initial load uses the signed-in user,
    /// postbacks restore it from ViewState["txtUsr"], and the dropdown handler replaces it with the
    /// selected account value.
    /// </summary>
    protected string m_strUser;
    /// <summary>
    /// Proxy addresses of m_strUser; it stays empty when a full-access user has "All" selected,
    /// because neither path that fills it runs then.
    /// </summary>
    protected ArrayList arrEmails;
    
    protected DropDownList ddlAccounts;
    protected Panel pnlAdmin;
    protected Label txtEmails;
    protected DataGrid dgEmails;
    protected AD adObj;
    
    protected DataView EmailsView;
    protected LANDETRO.Journaling.DAL.IJournalingData pData;
    protected LANDETRO.Journaling.DAL.JournalingDataSet DS;
    
    protected Label txtBrowsing;
    protected StringsProvider StringsProvider1;
    protected Label txtAdminPrompt;
    protected Label txtBrowsingFor;
    protected LinkButton lnkReset;
    protected Panel pnlOther;
    protected Panel pnlEmails;
    protected System.Web.UI.WebControls.Label txtWelcome;
    protected System.Web.UI.WebControls.Label txtUser;
    protected System.Web.UI.WebControls.LinkButton butLoginChange;
    protected Label txtBadBrowser;
    protected Label txtFilter;

    protected Conversations ctlThreads;
  #endregion
  
  #region Web Form Designer generated code
    protected override void OnInit(EventArgs e) {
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
    private void InitializeComponent() {    
			this.EmailsView = new System.Data.DataView();
			this.DS = new LANDETRO.Journaling.DAL.JournalingDataSet();
			((System.ComponentModel.ISupportInitialize)(this.EmailsView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DS)).BeginInit();
			this.EmailsView.Table = this.DS.Emails;
			this.DS.DataSetName = "JournalingDataSet";
			this.DS.Locale = new System.Globalization.CultureInfo("en-US");
			this.lnkReset.Click += new System.EventHandler(this.lnkReset_Click);
			this.ddlAccounts.SelectedIndexChanged += new System.EventHandler(this.ddlAccounts_SelectedIndexChanged);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Error += new System.EventHandler(this.browse_Error);
			this.butLoginChange.Click += new System.EventHandler(this.btnLoginChange_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.EmailsView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DS)).EndInit();
		}
  #endregion

    #region Events and methods
    private void Page_Load(object sender, System.EventArgs e) {
      // Per-session key of the item that every cached entry depends on. It is created with a
      // 5-minute absolute expiry, so dependent entries last at most until it expires or is
      // re-inserted.
      string RESET_KEY = "RESET_" + Session.SessionID;
      
      // The item is created only when it is absent, so ordinary page loads do not invalidate the
      // session's cached data.
      if (Cache[RESET_KEY] == null) {
        Cache.Insert(RESET_KEY, DateTime.Now, null, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
      }
      
      System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress, strCat);
      
      #region Logoff check
      
      // Second half of the login change started by btnLoginChange_Click. While the request still
      // authenticates as the account named in LogOff, the page answers 401 with the AuthFail text.
      // Once a request arrives under a different name, the session cache is reset and the browser
      // is redirected to the plain path, which drops the query string.
      if (Request.QueryString["LogOff"] != null) {
        if (Request.QueryString["LogOff"] == User.Identity.Name) {
          // Means user has attempted a login change but failed, prevent endless authentication requests
          Response.StatusCode = 401;
          Response.Clear();
          Response.Write(StringsProvider1.GetString(this, "AuthFail"));
          Response.End();
          return;
        } else {
          Cache.Insert(RESET_KEY, DateTime.Now, null, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
          System.Diagnostics.Trace.WriteLine("Cache reset", strCat);
          
          Trace.Write("Authentication", "Login change succesfull");
          
          Response.Clear();
          Response.Redirect(Request.Path);
          
          return;
        }
      }
      
      #endregion
      
      #region Browser Check
      
      HttpBrowserCapabilities browser = Request.Browser;
      
      // The warning label stays visible for every browser except Internet Explorer 5.5 or later.
      if (browser.Browser == "IE") {
        if (browser.MajorVersion >= 6 || (browser.MajorVersion == 5 && browser.MinorVersion >= 5)) {
          this.txtBadBrowser.Visible = false;
        }
      }

      #endregion
      
      #region Get Journal Data Access Layer
      
      Trace.Write("DAL", "GetDataObject");
      // The cast throws unless the request carries a WindowsIdentity.
      pData = LANDETRO.Journaling.Settings.Global.GetDataObject(Cache, (System.Security.Principal.WindowsIdentity)User.Identity);
      
      #endregion
      
      DS = new JournalingDataSet();
      arrEmails = new ArrayList();
      
      //Get the current user and check his proxy mailboxes
      adObj = new AD(User.Identity, "", Cache);
      
      // View from which account's point of view you are viewing the mail box
      txtUser.Text = adObj.FullUserName;
      
      // Evaluated before the IsPostBack split because both branches and the later refresh methods
      // read it.
      bFullAccess = Global.AuthorizeFullAccess(Cache, (System.Security.Principal.WindowsPrincipal)Page.User);

	  if (!IsPostBack) {
          m_strUser = adObj.UserName;

          if (bFullAccess == true) {
            // If the user is a full access user
            // display read-only info on mailbox(es) he can view
            pnlAdmin.Visible = true;
            pnlOther.Visible = false;

            // Now populate the list of accounts
            Trace.Write("AD", "GetAccounts");

            // The "All" entry carries the value "*", which RefreshEmails and the postback branch
            // treat as "no single account".
            ddlAccounts.Items.Add(new ListItem(StringsProvider1.GetString(this.ddlAccounts, "All"), "*"));

            ArrayList arList = adObj.GetAccounts();
            arList.Sort();

            IEnumerator ienum = arList.GetEnumerator();
            while (ienum.MoveNext()) {
              User user = ienum.Current as User;
              ListItem item = new ListItem();

              item.Text = user.Name;
              item.Value = user.Account;
              ddlAccounts.Items.Add(item);
              // A case-insensitive match preselects the signed-in account; if nothing matches,
              // "All" at index 0 stays selected.
              if (string.Compare(user.Account, m_strUser, true) == 0) {
                // This is to select the current user as default
                ddlAccounts.SelectedIndex = ddlAccounts.Items.Count - 1;
              }
            }

          } else {
            // User is not admin, hide admin panel
            pnlAdmin.Visible = false;
            pnlOther.Visible = true;
          }

          // Get all emails to which the user is a proxy
          Refresh();
      } else {
          // Restores the account saved by Refresh; the postback event handlers that run after Load
          // rely on arrEmails being filled here.
          m_strUser = ViewState["txtUsr"].ToString();

          // Proxy addresses are reloaded unless a full-access user has "All" selected.
          if (bFullAccess == false || ddlAccounts.SelectedItem.Value != "*") {
              Trace.Write("AD", "GetProxyEmails");
              arrEmails = adObj.GetProxyEmails(m_strUser);
          }
      }
     
      // Event handlers are not kept between requests, so they are attached on every load; postback
      // events are raised after Load, so they still reach these handlers.
      this.ctlThreads.MessageSelected += new Conversations.TreeClickHandler(ctlThreads_MessageSelected);
      this.ctlThreads.RebindMessages += new Conversations.MessagesRebindHandler(ctlThreads_RebindMessages);
      this.ctlThreads.RebindThreads += new EventHandler(ctlThreads_RebindThreads);
    }
    
    // Gets all the proxies of the given users and refreshes the DataSet
    private void Refresh() {
      Trace.Write("UI", "Refresh");
      
      // Saved before loading so that the next postback can restore m_strUser.
      ViewState["txtUsr"] = m_strUser;
              
      RefreshEmails();

      RefreshThreads();
    
      // Binds the whole page after both refreshes have set their data sources.
      this.DataBind();
    }
	
	//calls Refresh Emails
	private void RefreshEmails() {
		// Stays empty when the dropdown has no selection, and it then also serves as an empty
		// cache-key suffix.
		string strSelection="";

		if (ddlAccounts.SelectedIndex > -1)
			strSelection = ddlAccounts.SelectedItem.Value;
		
		string strProxies = "";
		// For "All", only the label is set and the e-mail panel is hidden; no addresses or e-mails
		// are loaded.
		if (bFullAccess && strSelection == "*") {
			this.txtEmails.Text = this.StringsProvider1.GetString(this.txtEmails, "All");
			this.pnlEmails.Visible = false;
			return;
		}
		
		this.pnlEmails.Visible = true;
		
		Trace.Write("AD", "GetProxyEmails");
		arrEmails = adObj.GetProxyEmails(m_strUser);
		
		// With no proxy addresses, nothing is fetched and the label and grid keep whatever they
		// held.
		if (arrEmails.Count == 0) {
			Trace.Warn("AD", "GetProxyEmails empty");
			System.Diagnostics.Trace.WriteLine("Warning: GetProxyEmails empty", strCat);
			return;
		}
		
		
		foreach (string strAdd in arrEmails) {
			strProxies += "; " + strAdd;
		}
		if (strProxies.Length > 0) strProxies = strProxies.Remove(0, "; ".Length);
		this.txtEmails.Text = strProxies;

				
		// The key combines the session ID and the selected account value, so each account's table
		// is cached separately within a session.
		if (Cache["BRS_EMLS_"+Session.SessionID+strSelection] != null) {
			System.Diagnostics.Trace.WriteLine("RefreshEmails. Cached Emails table found", strCat);
			JournalingDataSet.EmailsDataTable CachedEmails =
				Cache["BRS_EMLS_"+Session.SessionID+strSelection] as JournalingDataSet.EmailsDataTable;
			EmailsView.Table = CachedEmails;
		} else {
			Trace.Write("DAL", "GetEmails");
			DS = pData.GetEmails(arrEmails);
			EmailsView.Table = DS.Emails;
			string[] Keys = new string[1];
			Keys[0] = "RESET_"+Session.SessionID;
			CacheDependency emailDependency = new CacheDependency(null, Keys);
			// This entry has no expiry of its own; it lives until the session's RESET item changes
			// or expires, or the cache evicts it.
			Cache.Insert("BRS_EMLS_"+Session.SessionID+strSelection, DS.Emails, emailDependency);
			System.Diagnostics.Trace.WriteLine("Emails table cached", strCat);
		}
	}


	//calls Refresh Threads
	private void RefreshThreads() {
		//Bind threads,
		//separating the results among pages
		//and adding paging options
		string strTemp = "BRS_THR_" + Session.SessionID + "_";
		// Dependency key shared by the thread count entry and the thread page entries.
		string[] Keys = new string[1];
		Keys[0] = "RESET_"+Session.SessionID;
		
		if (ddlAccounts.SelectedIndex > -1)
			strTemp = strTemp + ddlAccounts.SelectedItem.Value;				
		
		// Full-access users continue even when they have no addresses.
		if (!bFullAccess) {
			// If user is not an admin make sure he has valid emails, otherwise abort
			// (Admin can still view foldersm even without proxies)
			if (arrEmails.Count == 0) {
				Trace.Warn("AD", "GetProxyEmails empty");
				System.Diagnostics.Trace.WriteLine("Warning: GetProxyEmails empty", strCat);
				return;
			}
		}
		
		int threadsCount;
		
		// How many threads do we have?
		object oCount = Cache[strTemp+"_cnt"];
		if (oCount != null) {
			threadsCount = int.Parse(oCount.ToString());
			System.Diagnostics.Trace.WriteLine("RefreshThreads. Cached Threads found: "+threadsCount, strCat);
			ctlThreads.ThreadsCount = threadsCount;
		} else {
			Trace.Write("DAL", "GetThreadsCount");
		      ctlThreads.ThreadsCount = pData.GetThreadsCount(arrEmails);
			CacheDependency countDependency = new CacheDependency(null, Keys);
			Cache.Insert(strTemp+"_cnt", ctlThreads.ThreadsCount, countDependency);
			System.Diagnostics.Trace.WriteLine("RefreshThreads. Threads count cached:" + ctlThreads.ThreadsCount, strCat);
		}
		
		// Get the proper page (pageIndex-selected)
		JournalingDataSet DS = Cache[strTemp+"_"+ctlThreads.CurrentPageIndex] as JournalingDataSet;
		if (DS != null) {
			System.Diagnostics.Trace.WriteLine("RefreshThreads. Cached page found: "+ctlThreads.CurrentPageIndex, strCat);
			ctlThreads.ThreadsDataSource = DS;
		} else {
			Trace.Write("DAL", "GetThreads");
		      // The first row offset is page index times page size: page 2 with a PageSize of 20
		      // asks for 20 threads starting at row 40.
		      ctlThreads.ThreadsDataSource = pData.GetThreads(arrEmails, ctlThreads.CurrentPageIndex * ctlThreads.PageSize, ctlThreads.PageSize);
			CacheDependency thrDependency = new CacheDependency(null, Keys);
			Cache.Insert(strTemp+"_"+ctlThreads.CurrentPageIndex, ctlThreads.ThreadsDataSource, thrDependency);
			System.Diagnostics.Trace.WriteLine("Threads page cached:" + ctlThreads.CurrentPageIndex, strCat);
		}
	}
    
    private void ddlAccounts_SelectedIndexChanged(object sender, System.EventArgs e) {
      // The selected account value becomes the user whose proxy addresses are loaded; for "All" it
      // is "*".
      m_strUser = this.ddlAccounts.SelectedItem.Value;
      // Resets the Conversations control before Refresh reloads the data for the new account.
      this.ctlThreads.ResetControls();
      Refresh();
    }

    /// <summary>
    /// Raised by the control: refreshes the threads, then the e-mails, and binds only the e-mail
    /// grid rather than the whole page.
    /// </summary>
    private void ctlThreads_RebindThreads(object sender, EventArgs e) {
      this.RefreshThreads();
      this.RefreshEmails();
      this.dgEmails.DataBind();
    }
    
    private void ctlThreads_RebindMessages(object sender, string strThread) {
      // The key covers the session and the thread, and the selected account is appended so that
      // messages loaded for one account are not served for another.
      string strTemp = "BRS_MSGS_"+Session.SessionID+"_"+strThread+"_";
      string[] strKeys = new string[1];
      
      // Modified: Added cache per user, to avoid showing cached messages from other users
      if (ddlAccounts.SelectedIndex > -1)
        strTemp = strTemp + ddlAccounts.SelectedItem.Value;			
      
      //check if messages are cached
      JournalingDataSet inDS = Cache[strTemp] as JournalingDataSet;
      if (inDS != null) {
        System.Diagnostics.Trace.WriteLine("RebindMessages. Cached messages found", strCat);
        ctlThreads.MessagesDataSource = inDS;
        inDS.Dispose();
      } else {
        Trace.Write("DAL", "GetMessages");
        // Uses the arrEmails list that was filled during Page_Load on this postback.
        inDS = pData.GetMessages(strThread, arrEmails);
        strKeys = new string[1];
        strKeys[0] = "RESET_"+Session.SessionID;
        CacheDependency msgDependency = new CacheDependency(null, strKeys);
        // Besides the RESET dependency, this entry has its own 5-minute absolute expiry and low
        // priority, so it is among the first to be evicted under memory pressure.
        Cache.Insert(strTemp, inDS, msgDependency, DateTime.Now.AddMinutes(5), TimeSpan.Zero, CacheItemPriority.Low, null);
        ctlThreads.MessagesDataSource = inDS;
        System.Diagnostics.Trace.WriteLine("Messages cached", strCat);
        inDS.Dispose();
      }            
    }
    
    private void ctlThreads_MessageSelected(object sender, string strID) {
      // The selected ID is sent to message.aspx as its ID query value.
      string strTemp = "message.aspx?ID=" + strID;

      Trace.Write("Navigation", strTemp);
      Response.Redirect(strTemp);
    }
    
    private void browse_Error(object sender, System.EventArgs e) {
      #region Manage JournalingExceptions
      // A JournalingException is cleared and shown through ErrorMessage.DisplayMessage; any other
      // error is only traced and left to ASP.NET's normal handling.
      if (Server.GetLastError() is JournalingException) {
        JournalingException je = (JournalingException)Server.GetLastError();
        
        System.Diagnostics.Trace.WriteLine("Error: Application error intercepted: "+je.Message, strCat);

        // Clear the error from the server
        Server.ClearError();

        ErrorMessage.DisplayMessage(this, je);
        
        return;
      }
      #endregion
      
      Trace.Warn("Unhandled error", Server.GetLastError().Message, Server.GetLastError());
      System.Diagnostics.Trace.WriteLine("Error: " + Server.GetLastError().Message, strCat);
    }
    
    /// <summary>
    /// Manual refresh: it clears the AD object's cache and re-inserts the RESET item, which drops
    /// every dependent table, count, page and message entry for the session, then reloads from the
    /// data layer.
    /// </summary>
    private void butReset_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
      //Clears cached AD users and set timestamp on RESET_ItemId
      AD ADobj = new AD(User.Identity, "", Cache);

      ADobj.ResetCache();

      string RESET_KEY = "RESET_" + Session.SessionID;
      Cache.Insert(RESET_KEY, DateTime.Now, null, DateTime.Now.AddMinutes(5), TimeSpan.Zero);
      System.Diagnostics.Trace.WriteLine("Cache reset", strCat);

      Refresh();
    }
    
    private void lnkReset_Click(object sender, System.EventArgs e) {
      // Forwards with null arguments, which butReset_Click does not read.
      butReset_Click(null, null);
    }
    
    private void btnLoginChange_Click(object sender, System.EventArgs e) {
      Trace.Write("Authentication", "Attempting login as another user");
      System.Diagnostics.Trace.WriteLine("Logoff requested", strCat);
      
      // Clean up.
      Response.Clear();
      
      // Append the account so they know who they are trying to login as
      String strLogOff = Request.Path + "?LogOff=" + User.Identity.Name;
      
      // The current name in LogOff lets Page_Load tell whether the browser has since switched
      // accounts.
      Response.Redirect(strLogOff);
    }
    #endregion
  } // end of class
} // end of namespace
