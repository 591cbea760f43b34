namespace LANDETRO.Journaling.ASPNET
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Diagnostics;
    
	using LANDETRO.Journaling;
	using LANDETRO.Journaling.DAL;
	using LANDETRO.Journaling.Localization;
	using LANDETRO.Journaling.Settings;
	using LANDETRO.Journaling.Exceptions;
	using LANDETRO.Journaling.ASPNET.Code;
	using LANDETRO.Journaling.ASPNET.UserControls;

	/// <summary>
	/// Lists directory accounts matched to archived addresses, cached across requests and reset on
	/// demand.
	/// </summary>
	public class accounts : System.Web.UI.Page
	{
		#region Protected Variables
		private const string strCat = "accounts";
		
		protected System.Web.UI.WebControls.Label txtAccounts;
		protected System.Web.UI.WebControls.DataGrid dgUsers;
		protected System.Web.UI.WebControls.ImageButton butReset;
		protected System.Web.UI.WebControls.Label lblError;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected IJournalingData pData;
		#endregion
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Create cache key
			string sKey = "RESET_" + Session.SessionID;
			// A marker entry per session with a five-minute absolute expiry; the cached accounts
			// table depends on it, so the table expires with it.
			if (Cache[sKey] == null)
				Cache.Insert(sKey, DateTime.Now,
					null,
					DateTime.Now.AddMinutes(5), 
					System.Web.Caching.Cache.NoSlidingExpiration);

			System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name  + ", ip:" + Request.UserHostAddress, strCat);

			
			AD oAD = new AD(User.Identity, "", Cache);

			// Users without full access get 401 and the response ends before any data is loaded.
			if (!(Global.AuthorizeFullAccess(Cache, (System.Security.Principal.WindowsPrincipal)Page.User)))
			{
				Trace.Warn("Authentication","Access denied");
				System.Diagnostics.Trace.WriteLine("Warning: Authentication" + " - Access denied",strCat);
				Response.StatusCode=401;
				Response.Clear();
				Response.End();
			}
			else
			{
					// Data is loaded only on first request; on postbacks the grid relies on view
					// state or on the reset handler.
					if (!(Page.IsPostBack))
					{
						Fill(); 
						Refresh();
					}
			}
		}
		
		#region OnInit
		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			//
				// CODEGEN: This call is required by the ASP.NET Web Form Designer.
				//
				InitializeComponent();
				base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
                       this.dgUsers.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgUsers_ItemCommand);
            this.butReset.Click += new System.Web.UI.ImageClickEventHandler(this.butReset_Click);
				this.Error += new System.EventHandler(this.accounts_Error);
				this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void Fill()
		{
			AD oAD = new AD(User.Identity, "", Cache);
			
			// Fill user accounts
			
			EmailsAccountsAdapter aTable = null;
			// "WLC_EMLS" is shared by all sessions, but it is removed when the marker of the
			// session that cached it expires.
			aTable = Cache["WLC_EMLS"] as EmailsAccountsAdapter;
			if (aTable != null)
			{
				// Retrieve the table from cache
				System.Diagnostics.Trace.WriteLine("RefreshEmails. Cached Emails table found",strCat);

				dgUsers.DataSource = aTable;
			}
			else
			{
				// Get list of registered local accounts on the Active Directory to match them with the journaled e-mails and get their full names
				Trace.Write("AD", "GetAccounts");
				System.Collections.ArrayList aUsers =  oAD.GetAccounts();

				// Get journaled e-mails
				Trace.Write("DAL", "GetDataObject");
				pData =  Global.GetDataObject(Cache, (System.Security.Principal.WindowsIdentity)User.Identity);
				Trace.Write("DAL", "GetEmails");

				// An empty list is passed to GetEmails.
				JournalingDataSet DS =  pData.GetEmails(new System.Collections.ArrayList());

				aTable = new EmailsAccountsAdapter(aUsers, DS.Emails);
				 
				// Create a dependecy that let us to expire the data when its collected again
				string[] aDependencyItems = {"RESET_" + Session.SessionID};
				// Sort and cache table
				aTable.Sort();
				// A null file list with a cache-key list makes the entry depend only on the
				// session's marker key.
				System.Web.Caching.CacheDependency dep = new System.Web.Caching.CacheDependency(null, aDependencyItems);
				Cache.Insert("WLC_EMLS",aTable, dep);

				System.Diagnostics.Trace.WriteLine("Emails table cached",strCat);


				dgUsers.DataSource = aTable;
			}
		}
		
		private void Refresh()
		{
			this.Page.DataBind();
		}
		
		private void accounts_Error(object sender, System.EventArgs e)
		{
			if (Server.GetLastError() is JournalingException)
			{
				JournalingException jex = (JournalingException)Server.GetLastError();
				System.Diagnostics.Trace.WriteLine("Error: Application error intercepted: " + jex.Message,strCat);
				Server.ClearError();
				ErrorMessage.DisplayMessage(this, jex);
			}
			else			
			{
				Trace.Warn("Unhandled error", Server.GetLastError().Message, Server.GetLastError());
				System.Diagnostics.Trace.WriteLine("Error: " + Server.GetLastError().Message,strCat);
			}
		}
		
		#region Events
		private void dgUsers_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// A "Refresh" command from the grid runs the same path as the reset button.
			if (e.CommandName == "Refresh")
			butReset_Click(null, null);
		}
		#endregion

		private void butReset_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			AD oAD = new AD(User.Identity, "", Cache);
			// The directory cache is reset and the shared table is removed first, so Fill rebuilds
			// from fresh data.
			oAD.ResetCache();
			// Force getting updated data
			if (Cache["WLC_EMLS"] != null)
				Cache.Remove("WLC_EMLS");

			Fill();
			Refresh();			
		}

	}
}
