/*
 * After a postback, returns input focus to a named field. The page sets Control, the name survives
 * in ViewState, and Render registers a script that focuses the first element with that name and
 * scrolls down 10 pixels.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.UI;

namespace LANDETRO.Journaling.ASPNET.Code
{
	public class restorefocus: System.Web.UI.Control
	{
		protected string ctrl = null;

		public restorefocus()
		{
			this.Load += new EventHandler(Control_Load);
		}

		private void Control_Load(object sender, EventArgs e)
		{
			this.ctrl = (string)ViewState["Control"];
		}

		public string Control
		{
			get
			{
				return this.ctrl;
			}
			set
			{
				ViewState["Control"] = value;
				this.ctrl = value;
			}
		}
		protected override void Render( HtmlTextWriter output)
		{
			if(this.ctrl==null)
				return;

			string strScript;
			strScript = @"
			<SCRIPT language=""javascript"">
			document.getElementsByName('"+this.ctrl+@"')[0].focus();
			window.scrollBy(0,10);
			</SCRIPT>";
			this.Page.RegisterStartupScript("focus",strScript);
		}
	}
}
