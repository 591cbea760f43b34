using System;
using System.Web;
using System.Security;
using System.Web.Configuration;

using LANDETRO.Journaling.Settings;

namespace LANDETRO.Journaling.ASPNET.UserControls {
	/// <summary>
	/// Summary description for Footer.
	/// </summary>
	public class Footer : System.Web.UI.UserControl
	{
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		
		#endregion
	}
}
