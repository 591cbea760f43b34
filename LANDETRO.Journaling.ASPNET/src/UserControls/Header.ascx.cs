using System;
using System.Web;
using System.Security;
using System.Web.Configuration;

using LANDETRO.Journaling.Settings;

namespace LANDETRO.Journaling.ASPNET.UserControls {
	/// <summary>
	/// Summary description for Header.
	/// </summary>
	public class Header : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.HyperLink lnkLogOff;
		protected PageTabs ctlPageTabs;

		public string Title {
			get{ return m_title; }
			set{ m_title = value; }
		}

		public string TabName {
			get{ return m_tab; }
			set{ m_tab = value; }
		}

		public bool ShowTabs {
			get{ return m_showtabs; }
			set{ m_showtabs = value; }
		}

	
		/// <summary>
		/// Runs at Init, so Title, TabName and ShowTabs must be set declaratively or before Init to
		/// take effect.
		/// </summary>
		private void Page_Init(object sender, System.EventArgs e)
		{
			ctlPageTabs.Visible = ShowTabs;
			
			// The log-off link is shown only under forms authentication, since other schemes have
			// no application logout.
			if( Context.User.Identity.AuthenticationType == "Forms" )
				lnkLogOff.Visible = true;

			ctlPageTabs.CurrentTabName = TabName;
			ctlPageTabs.DataBind();
		}
		
		// Forces a refresh of the control loading
		public void Refresh()
		{
			// Reapplies the tab settings after they change later in the page life cycle.
			Page_Init( null, null );
			ctlPageTabs.Refresh();
		}

		#region Web Form Designer generated code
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
			this.Init += new System.EventHandler(this.Page_Init);
		}
		#endregion

		private string m_title = "";
		private string m_tab = "";
		private bool m_showtabs = false;
	}
}
