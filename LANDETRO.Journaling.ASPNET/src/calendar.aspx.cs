/*
 * Popup date picker. When a date is picked, it registers a startup script that closes the window
 * and passes the target control name and the date to DateUpdate on the opener window. A showtime
 * request value of "false" limits the date to its short form. The control name is escaped by
 * JsStringEncode before it goes into the script's single-quoted string.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.WebComponents.Localization;

namespace LANDETRO.Journaling.ASPNET
{
	/// <summary>
	/// Summary description for calendar.
	/// </summary>
	public class calendar : System.Web.UI.Page
	{
    private const string strCat = "calendar";
    protected System.Web.UI.WebControls.Calendar Calendar1;
		protected StringsProvider StringsProvider1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
      System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID, strCat);
			
			if (!this.Page.IsPostBack) {
				this.DataBind();
			}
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Calendar1.SelectionChanged += new System.EventHandler(this.Calendar1_SelectionChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			((ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((ISupportInitialize)(this.StringsProvider1)).EndInit();
		}
		#endregion

		private void Calendar1_SelectionChanged(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("date selected: " + Calendar1.SelectedDate, strCat);
      String szSelDateString, s;
      // Only the exact string "false" drops the time; an absent or different value uses
      // SelectedDate.ToString(), which includes the time.
      if (Request["showtime"] == "false") szSelDateString = Calendar1.SelectedDate.ToShortDateString();
      else szSelDateString = Calendar1.SelectedDate.ToString();
      s = @"
			<SCRIPT language=""javascript"">
			window.close();window.opener.DateUpdate('" + JsStringEncode(Request["control"]) + "', '" + szSelDateString + @"');
			</SCRIPT>
			";
			// Registered under the key "OK"; startup scripts run when the page loads in the
			// browser.
			Page.RegisterStartupScript("OK", s);
		}

		private static string JsStringEncode(string value)
		{
			if (value == null) return "";
			System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
			foreach (char c in value) {
				if (char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '-' || c == ' ') sb.Append(c);
				else sb.AppendFormat("\\u{0:x4}", (int)c);
			}
			return sb.ToString();
		}
	}
}
