/*
 * Holds header text set by the host through HeadersText. When the show-headers link button is
 * clicked, it hides that button and makes the headers panel visible; InitializeComponent, run from
 * OnInit, wires up that click handler.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security;
using System.Web.Configuration;

using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Settings;
using LANDETRO.WebComponents.Localization;

namespace LANDETRO.Journaling.ASPNET.UserControls {
	/// <summary>
	/// Summary description for InternetHeaders.
	/// </summary>
	public class InternetHeaders : System.Web.UI.UserControl {
		protected System.Web.UI.WebControls.Label txtInetHeaders;
		/// <summary>
		/// Starts as an empty string, so HeadersText returns null only if a caller sets it to null.
		/// </summary>
		private string m_strHeaders = "";
		protected StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtHeadersText;
		protected System.Web.UI.WebControls.Panel pnlHeaders;
		protected System.Web.UI.WebControls.LinkButton butShowHeaders;

		public string HeadersText
		{
			set{ m_strHeaders = value; }
			get{ return m_strHeaders; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Code Behind initialization
		
		/// <summary>
		/// Automatically generated Web Matrix WebUserControl initialization method.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{

			//
			// Required method for Code Behind support, automatically called by base class.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// The Control load handler.
		/// </summary>
		private void InitializeComponent()
		{    
			this.butShowHeaders.Click += new System.EventHandler(this.butShowHeaders_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		
		#endregion

		private void butShowHeaders_Click(object sender, System.EventArgs e)
		{
			// Hiding the button stops it from being clicked again once the panel is showing.
			butShowHeaders.Visible = false;
			pnlHeaders.Visible = true;
		}
	}
}
