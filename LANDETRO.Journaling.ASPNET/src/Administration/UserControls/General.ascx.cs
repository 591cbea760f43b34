/*
 * Edits the general mail archiving options: the inbound, outbound and internal enable flags, which
 * attachments to save, attachment compression, the administrator email and the all-access group.
 * InitPage copies the MailArchiving and Other tables into the control's own ArchiveDS, stores that
 * as XML in ViewState and sets the controls from it. DisplayPage rebuilds ArchiveDS from ViewState
 * and then fills the groups list. SavePage writes the control values back into the caller's
 * dataset, and ValidatePage checks only the email. The two CheckedChanged handlers keep the
 * attachment and compression boxes enabled only when a checked box above them allows it.
 */
namespace LANDETRO.Journaling.ASPNET.Administration.UserControls
{
	using System;
	using System.Data;
	using System.Collections;
	using System.Web;
	using System.Web.UI;
	using System.Web.Security;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using LANDETRO.WebComponents.Localization;
	using LANDETRO.Journaling.Settings;
	using LANDETRO.Journaling.ASPNET.Code;
	using LANDETRO.Journaling.Regex;
	using LANDETRO.Journaling.Exceptions;

	/// <summary>
	///		Summary description for General.
	/// </summary>
	public class General : System.Web.UI.UserControl, IAdminPageData
	{

		#region Custom Events

		/// <summary>
		/// NotImplement event add and remove constructors for implementing controls.
		/// </summary>
		private RequestSaveDelegate i_OnRequestSave = null;
		/// <summary>
		/// Each handler is wrapped in a new delegate and combined into i_OnRequestSave. Removal
		/// still works because delegates compare equal when they have the same target and method.
		/// </summary>
		public event RequestSaveDelegate RequestSave
		{
			add
			{
				i_OnRequestSave += new RequestSaveDelegate(value);
			}
			remove
			{
				i_OnRequestSave -= new RequestSaveDelegate(value);
			}
		}

		#endregion Custom Events

		#region Controls

		protected System.Web.UI.WebControls.Label txtHeading;
		protected System.Web.UI.WebControls.Label txtType;
		protected System.Web.UI.WebControls.Label txtOther;
		protected System.Web.UI.WebControls.Label txtEmail;
		protected System.Web.UI.WebControls.TextBox txtAdminEmail;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtError;
		protected System.Web.UI.WebControls.Panel pnlError;
		protected System.Web.UI.WebControls.Label txtOptions;
		protected System.Web.UI.WebControls.CheckBox checkInbound;
		protected System.Web.UI.WebControls.CheckBox checkInboundAtt;
		protected System.Web.UI.WebControls.CheckBox checkOutbound;
		protected System.Web.UI.WebControls.CheckBox checkOutboundAtt;
		protected System.Web.UI.WebControls.CheckBox checkInternal;
		protected System.Web.UI.WebControls.CheckBox checkInternalAtt;
		protected System.Web.UI.WebControls.CheckBox checkCompress;
		protected System.Web.UI.WebControls.Label txtAccessGroup;
		protected System.Web.UI.WebControls.Label txtGroup;
		protected System.Web.UI.WebControls.DropDownList ddlGroups;
		protected System.Web.UI.WebControls.ImageButton butReset;
		/// <summary>
		/// The control's own copy of the settings. InitializeComponent creates it empty, InitPage
		/// merges the caller's tables into it, and FillDataSet replaces it with the copy kept in
		/// ViewState.
		/// </summary>
		protected ArchiveSettings ArchiveDS;
		#endregion Controls


		#region Events

		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}

		#endregion Events

		#region Methods

		/// <summary>
		/// Fill the groups dropdown and select the configured all access group
		/// </summary>
		private void Refresh()
		{
			// The list is filled only while it is empty. On a postback the items come back from
			// ViewState, so the group lookup is not repeated. butReset_Click empties the list
			// first to force a refill.
			if (ddlGroups.Items.Count == 0)
			{
				AD ad = new AD(this.Page.User.Identity, "", Cache);
				this.Trace.Write("AD", "GetDomainUserGroups");
				ArrayList groups = ad.GetDomainUserGroups();
				ddlGroups.Items.Clear();
				ddlGroups.Items.Add(new ListItem(this.StringsProvider1.GetString(ddlGroups, "Select"), ""));
				groups.Sort();
				string selectedGroup = "";
				// This needs ArchiveDS to hold an Other row. DisplayPage arranges that by calling
				// FillDataSet before this method.
				if (!ArchiveDS.Other[0].IsAllAccessGroupNull())
				{
					selectedGroup = ArchiveDS.Other[0].AllAccessGroup;
				}
				foreach (object entry in groups)
				{
					string group = entry as string;
					ListItem item = new ListItem();
					item.Text = group;
					item.Value = group;
					ddlGroups.Items.Add(item);
					// The match ignores case and tests every group, so if several groups match,
					// the last one added stays selected. If no group matches, SelectedIndex is not
					// set here.
					if (String.Compare(group, selectedGroup, true) == 0)
					{
						ddlGroups.SelectedIndex = ddlGroups.Items.Count - 1;
					}
				}
			}
		}

		private void FillDataSet()
		{
			// With no stored XML, ArchiveDS is left as InitializeComponent created it.
			if(this.ViewState["ArchiveDS"] != null)
			{
				ArchiveDS = new ArchiveSettings();
				ArchiveDS.ReadXml(new System.IO.StringReader(this.ViewState["ArchiveDS"].ToString()));
			}
		}
        
		#endregion Methods


		#region IAdminPageData Members

		public void InitPage(ArchiveSettings ArchiveDS, DLESettings DleDS)
		{
			// copy relevant info into internal ArchiveSettings object and serialise it into the viewstate
			//
			this.ArchiveDS.Merge(ArchiveDS.MailArchiving);
			this.ArchiveDS.Merge(ArchiveDS.Other);
			// The XML is stored so that later requests, which get a new control instance, can
			// restore the settings in FillDataSet.
			this.ViewState["ArchiveDS"] = this.ArchiveDS.GetXml();
			checkInboundAtt.Checked = this.ArchiveDS.MailArchiving[0].SaveInboundAtt;
			checkOutboundAtt.Checked = this.ArchiveDS.MailArchiving[0].SaveOutboundAtt;
			checkInternalAtt.Checked = this.ArchiveDS.MailArchiving[0].SaveInternalAtt;
			checkCompress.Checked = this.ArchiveDS.MailArchiving[0].CompressAttachments;
			checkInbound.Checked = this.ArchiveDS.MailArchiving[0].EnableInbound;
			checkOutbound.Checked = this.ArchiveDS.MailArchiving[0].EnableOutbound;
			checkInternal.Checked = this.ArchiveDS.MailArchiving[0].EnableInternal;
			txtAdminEmail.Text = ArchiveDS.Other[0].AdminEmail;
			// Setting Checked in code does not raise CheckedChanged, so the handlers are called
			// directly to bring the Enabled states in line with the loaded values.
			checkInbound_CheckedChanged(null, null);
			checkAttachments_CheckedChanged(null, null);
			DataBind();
		}

		/// <summary>
		/// Overwrites the first MailArchiving row and the first Other row of the caller's dataset
		/// in place. Those rows must already exist.
		/// </summary>
		public void SavePage(ArchiveSettings ArchiveDS, DLESettings DleDS)
		{
			ArchiveDS.MailArchiving[0].SaveInboundAtt = checkInboundAtt.Checked;
			ArchiveDS.MailArchiving[0].SaveOutboundAtt = checkOutboundAtt.Checked;
			ArchiveDS.MailArchiving[0].SaveInternalAtt = checkInternalAtt.Checked;
			ArchiveDS.MailArchiving[0].CompressAttachments = checkCompress.Checked;
			ArchiveDS.MailArchiving[0].EnableInbound = checkInbound.Checked;
			ArchiveDS.MailArchiving[0].EnableOutbound = checkOutbound.Checked;
			ArchiveDS.MailArchiving[0].EnableInternal = checkInternal.Checked;
			ArchiveDS.Other[0].AdminEmail = txtAdminEmail.Text;
			ArchiveDS.Other[0].AllAccessGroup = ddlGroups.SelectedValue;
		}

		public bool ValidatePage()
		{
			bool result = true;
			EmailAddress emailValidator = new EmailAddress(txtAdminEmail.Text);
			// The address is rejected unless the parser accepts it and its parts put back together
			// as LocalPart@Domain equal the typed text exactly. If the parser altered anything,
			// for example by trimming a leading space, the rebuilt string differs and validation
			// fails.
			if ((!emailValidator.IsValid)||
				(emailValidator.LocalPart + "@" + emailValidator.Domain != txtAdminEmail.Text))
					{
						result = false;
						pnlError.Visible = true;
						txtError.Text = String.Format(this.StringsProvider1.GetString(txtError, "FORMAT"), this.StringsProvider1.GetString(txtError, "Invalid"));
					}
			return result;
		}

		public void DisplayPage()
		{
			FillDataSet();
			Refresh();
		}

		#endregion

		# region Control Events

		private void checkInbound_CheckedChanged(object sender, System.EventArgs e)
		{
			// Each attachment box is enabled only while its own channel box is checked. Its
			// Checked value is left as it is.
			checkInboundAtt.Enabled = checkInbound.Checked;
			checkOutboundAtt.Enabled = checkOutbound.Checked;
			checkInternalAtt.Enabled = checkInternal.Checked;
			checkAttachments_CheckedChanged(null, null);
		}

		private void checkAttachments_CheckedChanged(object sender, System.EventArgs e)
		{
			// Compression is enabled only if at least one attachment box is both checked and
			// enabled. Inbound on with inbound attachments checked enables it; inbound off
			// disables it even though inbound attachments stay checked.
			if (((checkInboundAtt.Checked) && (checkInboundAtt.Enabled)) ||
				((checkOutboundAtt.Checked) && (checkOutboundAtt.Enabled)) ||
				((checkInternalAtt.Checked) && (checkInternalAtt.Enabled)))
			{
				checkCompress.Enabled = true;
			}
			else
			{
				checkCompress.Enabled = false;
			}
		}

		private void butReset_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// reset groups cache and refresh the dropdown
			AD ad = new AD(this.Page.User.Identity, "", Cache);
			// Items are cleared after ResetCache so the empty-list test in Refresh passes and the
			// groups are looked up again.
			ad.ResetCache();
			ddlGroups.Items.Clear();
			Refresh();
		}		
		#endregion Control Events

		#region Web Form Designer generated code

		/// <summary>
		/// Raises Init event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// ArchiveDS
			//
			this.ArchiveDS = new LANDETRO.Journaling.Settings.ArchiveSettings();
			((System.ComponentModel.ISupportInitialize)(this.ArchiveDS)).BeginInit();
			// 
			// checkInbound
			// 
			this.checkInbound.CheckedChanged += new System.EventHandler(this.checkInbound_CheckedChanged);
			// 
			// checkInboundAtt
			// 
			this.checkInboundAtt.CheckedChanged += new System.EventHandler(this.checkAttachments_CheckedChanged);
			// 
			// checkOutbound
			// 
			this.checkOutbound.CheckedChanged += new System.EventHandler(this.checkInbound_CheckedChanged);
			// 
			// checkOutboundAtt
			// 
			this.checkOutboundAtt.CheckedChanged += new System.EventHandler(this.checkAttachments_CheckedChanged);
			// 
			// checkInternal
			// 
			this.checkInternal.CheckedChanged += new System.EventHandler(this.checkInbound_CheckedChanged);
			// 
			// checkInternalAtt
			// 
			this.checkInternalAtt.CheckedChanged += new System.EventHandler(this.checkAttachments_CheckedChanged);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			// 
			// StringsProvider1
			// 
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			// 
			// ArchiveDS
			// 
			this.ArchiveDS.DataSetName = "ArchiveSettings";
			this.ArchiveDS.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// butReset
			// 
			this.butReset.Click += new System.Web.UI.ImageClickEventHandler(this.butReset_Click);
			// 
			// General
			// 
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.ArchiveDS)).EndInit();

		}
		#endregion
	}
}
