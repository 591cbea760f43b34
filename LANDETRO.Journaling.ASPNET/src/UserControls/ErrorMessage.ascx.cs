using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using System.Security;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;

using LANDETRO.Journaling.Settings;
using LANDETRO.Journaling.Exceptions;
using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Regex;
using LANDETRO.Journaling.RCRemoting;

namespace LANDETRO.Journaling.ASPNET.UserControls {
	/// <summary>
	/// Summary description for ErrorMessage.
	/// </summary>
	public class ErrorMessage : System.Web.UI.UserControl {
		protected System.Web.UI.WebControls.Label txtError;

		/// <summary>
		/// Trick method to turn the current HTML into a form with a Label control.
		/// Necessary since HTTP Headers are already sent by the time we want to use a new
		/// Page or we want to use a Response.Redirect (won't work).
		/// </summary>
		/// <param name="Page">The page to modify.</param>
		/// <param name="je">Exception to display.</param>
		public static void DisplayMessage( System.Web.UI.Page Page, JournalingException je )
		{
			// Renders straight to the response writer, because headers are already sent and a
			// redirect or new page is no longer possible.
			HtmlTextWriter tw = new HtmlTextWriter( Page.Response.Output );
			foreach( Control c in Page.Controls )
			{
				if( c is System.Web.UI.HtmlControls.HtmlForm )
				{
					// Every existing child of the form is dropped so only the error control
					// renders.
					c.Controls.Clear();
					ErrorMessage em = ( ErrorMessage )Page.LoadControl( "~/UserControls/ErrorMessage.ascx" );
					em.Message = je.GetLocalizedMessage();
					c.Controls.Add( em );
				}
			}
			// The caller must end the response after this, or the normal page rendering would
			// follow the error markup.
			Page.RenderControl( tw );
		}

		protected string Message
		{
			get{ return txtError.Text; }
			set{ txtError.Text = value; }
		}


		/// <summary>
		/// Method OnInit
		/// Every page load, initialize everything
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    
		}
	}
}
