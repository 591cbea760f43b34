namespace LANDETRO.Journaling.ASPNET.UserControls
{
	using System;
	using System.Collections;	
	using System.Data;
	using System.Security.Principal;
		
	using System.Web;
	using System.Web.Security;	
	using System.Web.UI;
			
	using System.Web.UI.WebControls;
    
	using LANDETRO.Journaling.ASPNET.Code;
	using LANDETRO.Journaling.Settings;
	using LANDETRO.Journaling.Localization;
	using LANDETRO.Journaling.Exceptions;

	/// <summary>
	/// Tab strip control: builds the main tab list and the right-hand logoff tab, marking the tab
	/// that matches CurrentTabName as active.
	/// </summary>
	public class PageTabs : System.Web.UI.UserControl
	{
		#region Protected Variables
		protected System.Web.UI.WebControls.DataList lstTabs;
		protected System.Web.UI.WebControls.DataList lstRightTabs;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		#endregion
		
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
            this.lstRightTabs.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(this.lstRight_ItemDataBound);
            this.lstTabs.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(this.lstTabs_ItemDataBound);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Error += new System.EventHandler(this.PageTabs_Error);
            this.Init += new System.EventHandler(this.Page_Init);

        }
		#endregion

		#region Misc properties

		public string CurrentTabName
		{
			get 
			{
				// An unset tab name reads as empty, which the item binder treats as "no active
				// tab".
				if (ViewState["CurrentTab"] == null)
					return string.Empty;
				else
					return ViewState["CurrentTab"].ToString();
			}
			set 
			{
				// Kept in view state so the active tab survives postbacks.
				ViewState["CurrentTab"] = value;
			}
		}
		#endregion

		#region Event handling

		/// <summary>
		/// PageTab: Internal structure which defines a page tab.
		/// </summary>
		public class PageTab 
		{
			public string Name = string.Empty;
			public string Url = string.Empty;
			public PageTab(String name, String url) 
			{
				Name = name;
				Url = url;
			}
		}

		private const string strCat = "pagetabs";

		/// <summary>
		/// Page_Init: Occurs on every page and initializes the tabs data in the DataList control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void Page_Init(object sender, EventArgs e)
		{
			// A hidden control builds no tab lists, so its data lists get no data source.
			if (Visible)
			{
				try
				{					
					ArrayList pages = new ArrayList();
					pages.Add(new PageTab(StringsProvider1.GetString(lstTabs, "Browse"),  "~/browse.aspx"));
					pages.Add(new PageTab(StringsProvider1.GetString(lstTabs, "Search"),  "~/search.aspx"));

					// The accounts tab is added only when full access is granted, and the
					// administration tab only for administrators, so tab order is always Browse,
					// Search, then these.
					AD ad = new AD(Page.User.Identity, "");
					if (Global.AuthorizeFullAccess(Cache, (WindowsPrincipal)Page.User))
						pages.Add(new PageTab(StringsProvider1.GetString(lstTabs, "ListAccounts"),  "~/accounts.aspx"));
			
					// Add administration menu
					if (ad.IsAdministrator)
						pages.Add(new PageTab(StringsProvider1.GetString(lstTabs, "Administration"),  "~/administration"));					
			
					// Only the data source is set here; the page or Refresh must call DataBind for
					// the tabs to render.
					lstTabs.DataSource = pages;
				
					// Logoff etc
					ArrayList rpages = new ArrayList();
					rpages.Add(new PageTab(StringsProvider1.GetString(lstRightTabs, "Logoff"),  "~/logoff.aspx"));
					lstRightTabs.DataSource = rpages;
				}
				catch(Exception ex)
				{
					if (ex is JournalingException)
					{
						JournalingException jex = (JournalingException)ex;
						System.Diagnostics.Trace.WriteLine("Error: Application error intercepted: " + jex.Message,strCat);
						// Journaling errors are cleared and shown as a page message; any other
						// exception is only traced and the tab lists may stay unset.
						Server.ClearError();
						ErrorMessage.DisplayMessage(Page, jex);					
					}
					else
					{
						Trace.Warn("Unhandled error", ex.Message, ex);
						System.Diagnostics.Trace.WriteLine("Error: " + ex.Message,strCat);
					}

				}
			}
		}

		/// <summary>
		/// lstTabs_ItemDataBound: Handles the display of each tab in the DataList control.
		/// </summary>
		/// <param name="s">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void lstTabs_ItemDataBound(object s, DataListItemEventArgs e)
		{
			PageTab item = (PageTab)e.Item.DataItem;
			HyperLink lnk = (HyperLink)e.Item.FindControl("lnkTab");
			lnk.Text = item.Name; 
			lnk.NavigateUrl = item.Url;
			// The stored tab name is a string key, so it is localized before it is compared with
			// the already localized tab text; an empty key never marks a tab as active.
			if ((CurrentTabName != "")&&(String.Compare(StringsProvider1.GetString(lstTabs, CurrentTabName), item.Name)==0))
                e.Item.CssClass = "tabActive";
			else
                e.Item.CssClass = "tabInactive";
		}

		/// <summary>
		/// PageTabs_Error: Handles any error that might occur.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void PageTabs_Error(object sender, EventArgs e)
		{		
			// Intercept JournalingExceptions only.
			if (Server.GetLastError() is JournalingException)
			{
				JournalingException jex = (JournalingException)Server.GetLastError();
				System.Diagnostics.Trace.WriteLine("Error: Application error intercepted: " + jex.Message,strCat);
				Server.ClearError();
				ErrorMessage.DisplayMessage(Page, jex);			
			}
			else
			{							
				Trace.Warn("Unhandled error", Server.GetLastError().Message, Server.GetLastError());
				System.Diagnostics.Trace.WriteLine("Error: " + Server.GetLastError().Message,strCat);
			}
			
		}
		#endregion

		public void Refresh()
		{
			// Rebuilds the data sources with null sender and args, which Page_Init never reads,
			// then binds them.
			Page_Init(null, null);
			DataBind();
		}

		/// <summary>
		/// lstRight_ItemDataBound: Handles the assignation of style for the right tabs.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void lstRight_ItemDataBound(object sender, DataListItemEventArgs e)
		{
			PageTab item = (PageTab)e.Item.DataItem;
			HyperLink lnk = (HyperLink)e.Item.FindControl("lnkRightTab");
			lnk.Text = item.Name; 
			lnk.NavigateUrl = item.Url;
            e.Item.CssClass = "tabInactiveRight";
		}
	}

}
