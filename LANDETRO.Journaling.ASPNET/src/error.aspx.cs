using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace LANDETRO.Journaling.ASPNET
{
	/// <summary>
	/// Shows a localized message chosen by the "stat" query value; any value other than 500, 404 or
	/// 403, including a missing one, falls to the "other" string.
	/// </summary>
	public class error : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label txtHeading;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtError;
	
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
			string strMsg = "";
			
			// Check if the ERROR has been passed as parameter
			if (Request.QueryString["stat"] == "")
			{
				strMsg = "Unknown error";
			}
			
			// The switch always overwrites strMsg, so the "Unknown error" set above never reaches
			// the page.
			switch (Request.QueryString["stat"])
			{
				case "500": 
						strMsg = StringsProvider1.GetString(txtError,"500");
						break;
				case "404": 
						strMsg = StringsProvider1.GetString(txtError,"404");
						break;
				case "403":
						strMsg = StringsProvider1.GetString(txtError,"403");
						break;
				default: strMsg = StringsProvider1.GetString(txtError,"other");
						break;
			}
			
			// The FORMAT string must hold a {0} placeholder to take the chosen message.
			txtError.Text = string.Format(StringsProvider1.GetString(txtError,"FORMAT"), strMsg);
		}
	}
}
