using System;
using System.Drawing;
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
	/// Summary description for MessageBody.
	/// </summary>
	public class MessageBody : System.Web.UI.UserControl {
		protected StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtBody;
		protected System.Web.UI.WebControls.Image imgEncrypted;
		protected System.Web.UI.WebControls.Label txtEncrypted;
		protected System.Web.UI.WebControls.Image imgSigned;
		protected System.Web.UI.WebControls.Label txtSigned;
		protected System.Web.UI.WebControls.Panel pnlSMIME;
		protected System.Web.UI.WebControls.Panel pnlBody;

		protected double fMessageID = 0;
		protected bool bShowBody = true;
		protected bool bSigned = false;
		protected bool bEncrypted = false;

		/// <summary>
		/// Sets or gets the message ID to load the
		/// body for.
		/// </summary>
		public double MessageID {
			set{ fMessageID = value; Refresh(); }
			get{ return fMessageID; }
		}

		public bool ShowBody {
			set{ bShowBody = value; Refresh(); }
			get{ return bShowBody; }
		}

		public bool Encrypted {
			// Encrypted messages hide their body by default; set ShowBody afterwards to override
			// this.
			set{ bEncrypted = value; bShowBody = !bEncrypted; Refresh(); }
			get{ return bEncrypted; }
		}

		public bool Signed {
			set{ bSigned = value; Refresh(); }
			get{ return bSigned; }
		}

		private void Refresh()
		{
			pnlBody.Visible = bShowBody;
			pnlSMIME.Visible = bSigned || bEncrypted;

			// Show proper icons if message is encrypted or signed
			imgEncrypted.Visible = bEncrypted;
			txtEncrypted.Visible = bEncrypted;

			imgSigned.Visible = bSigned;
			txtSigned.Visible = bSigned;

			// Re-bind data
			DataBind();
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
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}
		
		#endregion
		}
}
