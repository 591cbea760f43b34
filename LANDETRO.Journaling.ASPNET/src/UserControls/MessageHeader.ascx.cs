/*
 * Shows the header fields and attachment list of a message from a JournalingDataSet that the host
 * supplies. InitializeComponent, run from OnInit, creates an empty data set with one view over its
 * Messages table and one over its Attachments table. Assigning DataSource swaps in the caller's
 * data set, points both views at its tables and data-binds the control.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security;
using System.Web.Configuration;

using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Settings;
using LANDETRO.WebComponents.Localization;
using System.Globalization;

namespace LANDETRO.Journaling.ASPNET.UserControls {
	/// <summary>
	/// Summary description for MessageHeader.
	/// </summary>
	public class MessageHeader : System.Web.UI.UserControl {
		protected System.Web.UI.WebControls.HyperLink hlTo;
		protected System.Web.UI.WebControls.HyperLink hlFrom;
		protected System.Web.UI.WebControls.Label txtDate;
		protected System.Web.UI.WebControls.Label txtSubject;

		/// <summary>
		/// The DataSource setter replaces this object outright rather than merging into it, so the
		/// getter returns the caller's own data set.
		/// </summary>
		protected LANDETRO.Journaling.DAL.JournalingDataSet DS;
		protected System.Data.DataView MessageView;
		protected System.Data.DataView AttachmentsView;
		protected System.Web.UI.WebControls.HyperLink hlCC;
		protected StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtFromHeader;
		protected System.Web.UI.WebControls.Label txtToHeader;
		protected System.Web.UI.WebControls.Label txtCCHeader;
		protected System.Web.UI.WebControls.Label txtDateHeader;
		protected System.Web.UI.WebControls.Label txtSubjectHeader;
		protected System.Web.UI.WebControls.Label txtAttachmentsHeader;
		protected System.Web.UI.WebControls.Label txtHeaders;
		protected System.Web.UI.WebControls.DataList dlAttachments;

		/// <summary>
		/// Sets and Gets the data source for the MessageHeader
		/// </summary>
		public LANDETRO.Journaling.DAL.JournalingDataSet DataSource
		{
			set{ DS = value; Refresh(); }
			get{ return DS; }
		}

		private void Refresh()
		{
			// After DS is replaced, both views still point at the tables of the previous data set,
			// so they must be re-pointed before DataBind or the controls would show the old rows.
			MessageView.Table = DS.Messages;
			AttachmentsView.Table = DS.Attachments;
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
			this.DS = new LANDETRO.Journaling.DAL.JournalingDataSet();
			this.MessageView = new System.Data.DataView();
			this.AttachmentsView = new System.Data.DataView();
			((System.ComponentModel.ISupportInitialize)(this.DS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MessageView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.AttachmentsView)).BeginInit();
			// 
			// DS
			// 
			this.DS.DataSetName = "JournalingDataSet";
			this.DS.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// MessageView
			// 
			this.MessageView.Table = this.DS.Messages;
			// 
			// AttachmentsView
			// 
			this.AttachmentsView.Table = this.DS.Attachments;
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.MessageView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.AttachmentsView)).EndInit();
		}
		
		#endregion
	}
}
