/*
 * Log-off page. It traces the session, user and client IP, and wires its button to close the
 * browser window on the client, without a postback. It then stores a "RESET_" plus session ID
 * entry in the application cache, which lasts five minutes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.Journaling.Localization;
using System.Diagnostics;


namespace LANDETRO.Journaling.ASPNET
{
	public class logoff : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label txtHeading;
		protected System.Web.UI.HtmlControls.HtmlInputButton butClose;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
	
		const string strCat = "logoff";
		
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
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion


		private void Page_Load(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress ,strCat);
			butClose.Attributes.Add("onclick", "javascript:window.close();");
			butClose.Value = StringsProvider1.GetString(butClose,"");
			string str = "RESET_" + Session.SessionID;
			// Insert overwrites any existing entry and restarts its absolute five-minute expiry.
			// TimeSpan.Zero means no sliding expiration. The search page inserts this key only
			// when it is missing.
			this.Cache.Insert(str, System.DateTime.Now, null, 
			System.DateTime.Now.AddMinutes(5), TimeSpan.Zero);
			System.Diagnostics.Trace.WriteLine("Cache reset",strCat);
		}
	
	}

}
