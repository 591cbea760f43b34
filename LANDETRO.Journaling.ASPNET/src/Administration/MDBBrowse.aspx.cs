/*
 * Popup page where an administrator picks a file with the FileBrowse control and sends its path
 * back to the window that opened it. Page_Load answers non-administrators with 401 before anything
 * else. OK stays disabled until FileSelected supplies a path, which is kept in a label. The OK
 * click emits a startup script that closes the popup and passes the path to the opener's
 * FileUpdate function.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace LANDETRO.Journaling.ASPNET.Administration
{
	public class MDBBrowse : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.HtmlControls.HtmlForm Form2;
		protected System.Web.UI.WebControls.Label txtFileName;
		protected System.Web.UI.WebControls.Label txtFile;
		protected LANDETRO.Journaling.ASPNET.Administration.UserControls.FileBrowse ctlBrowse;
		protected System.Web.UI.WebControls.Label txtHeading;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;

		private const string strCat = "adm/mdbbrowse";
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Loading. SessionID: "+Session.SessionID,strCat);

			Code.AD ad = new Code.AD(User.Identity,"",Cache);
			if (!ad.IsAdministrator)
			{
				Trace.Warn("Authentication","Access denied");
				System.Diagnostics.Trace.WriteLine("Warning: Authentication - Access denied",strCat);
				// Response.End ends the request here, so no control events or rendering follow for
				// a denied user.
				Response.StatusCode = 401;
				Response.Clear();
				Response.End();
				return;
			}

			if (!Page.IsPostBack)
			{
				btnOK.Enabled = false;
				txtFileName.Text = "";
				// Cancel closes the popup on the client and returns false, so no postback happens.
				btnCancel.Attributes.Add("onclick","window.close();return false;");
			}
		}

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
		{this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
			this.ctlBrowse.FileSelected += new LANDETRO.Journaling.ASPNET.Administration.UserControls.FileBrowse.TreeClickHandler(this.ctlBrowse_FileSelected);

		}
		#endregion

		private void ctlBrowse_FileSelected(object sender, string strPath)
		{
			System.Diagnostics.Trace.WriteLine("File selected: "+strPath,strCat);
			btnOK.Enabled = true;
			txtFileName.Text = strPath;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("OK pressed",strCat);
			// Backslashes are doubled before quotes are escaped, so the escapes added for quotes
			// are not doubled again: C:\a'b becomes C:\\a\'b, a valid JavaScript string.
			string strScript = @"
			<SCRIPT language=""javascript"">
			window.close();window.opener.FileUpdate('"+txtFileName.Text.Replace(@"\",@"\\").Replace(@"'",@"\'")+@"')
			</SCRIPT>
			";
			Page.RegisterStartupScript("OK",strScript);
		}
	}
}
