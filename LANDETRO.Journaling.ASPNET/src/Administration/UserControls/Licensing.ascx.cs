/*
 * Shows the license key and the product version and build, and reports the license status.
 * InitPage copies the License table into DS, keeps it as XML in ViewState, fills the key and
 * version labels and runs CheckLicense. CheckLicense reads the key through Regcount and sets the
 * mailbox count, the current-usage line and a colored status message. SavePage restores DS from
 * ViewState when needed and swaps the edited key into the caller's License table. ValidatePage,
 * the test button and a change of the key text all run CheckLicense again.
 */
namespace LANDETRO.Journaling.ASPNET.Administration.UserControls
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.Security;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using LANDETRO.WebComponents.Localization;
	using LANDETRO.Journaling.Settings;
	using LANDETRO.Journaling.RCRemoting;

	/// <summary>
	///		Summary description for Licensing.
	/// </summary>
	public class Licensing : System.Web.UI.UserControl, IAdminPageData
	{

		#region Custom Events

		/// <summary>
		/// NotImplement event add and remove constructors for implementing controls.
		/// </summary>
		private RequestSaveDelegate i_OnRequestSave = null;
		/// <summary>
		/// The handlers are kept in i_OnRequestSave, as in the other admin controls.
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
		protected System.Web.UI.WebControls.Label txtLicensing;
		protected System.Web.UI.WebControls.Label txtKey;
		protected System.Web.UI.WebControls.TextBox txtLicKey;
		protected System.Web.UI.WebControls.Label txtStatus;
		protected System.Web.UI.WebControls.Label txtLicStatus;
		protected System.Web.UI.WebControls.Button butTestKey;
		protected System.Web.UI.WebControls.Label txtMailboxes;
		protected System.Web.UI.WebControls.Label txtLicMailboxes;
		protected System.Web.UI.WebControls.Label txtCurrent;
		protected System.Web.UI.WebControls.Label txtLicCurrent;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtVersioning;
		protected System.Web.UI.WebControls.Label txtVersion;
		protected System.Web.UI.WebControls.Label txtProdVersion;
		protected System.Web.UI.WebControls.Label txtBuild;
		protected System.Web.UI.WebControls.Label txtProdBuild;
		#endregion Controls


		#region Events

		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		#endregion Events

		#region Methods

		/// <summary>
		/// Update the UI with the current license status
		/// </summary>
		private void Refresh()
		{
			CheckLicense();
		}

		/// <summary>
		/// Restore the internal dataset from the viewstate
		/// </summary>
		private void FillDataSet()
		{
			// The ViewState key is written by InitPage. SavePage therefore relies on InitPage
			// having run on an earlier request of the same page.
			if (this.ViewState["License"] != null)
			{
				DS = new ArchiveSettings();
				DS.ReadXml(new System.IO.StringReader(this.ViewState["License"].ToString()));
			}
		}

		/// <summary>
		/// Check that the key is valid and
		/// update the UI to represent the license status.
		/// </summary>
		/// <returns></returns>
		private bool CheckLicense()
		{
			// result is inverted: it stays true for an unusable key and turns false once
			// IsLicKeyValid is true. The method returns its negation.
			bool result = true;
			bool checkError = false;
			bool isEval = false;
			bool isEvalExpired = false;
			bool isAboveLimit = false;
			bool isGracePeriod = false;
			bool isFreeExpired = false;
			bool isUnlimited = false;
			int evalDays = 0;
			int licUsers = 0;
			int countedUsers = 0;
			int countedTime = 0;
			string messageFormat = "{0}";
			try
			{
				Regcount reg = new Regcount(txtLicKey.Text);
				uint Counted = 0;
				uint LicSmtpUsers = 0;
				reg.SetParams(Counted, ref LicSmtpUsers);
				if (reg.IsLicKeyValid)
				{
					result = false;
					licUsers = reg.LicensedUsers;
					isEvalExpired = reg.IsEvalExpired;
					try
					{
						// Usage figures are read in their own try. If any of them throws, the
						// current-usage label is blanked and isAboveLimit is cleared, so the
						// failure cannot trigger the above-limit status.
						isAboveLimit = reg.IsAboveUserLimit;
						countedUsers = reg.LastCountedUsers;
						countedTime = reg.LastCountedTime;
						messageFormat = this.StringsProvider1.GetString(txtLicCurrent, "FORMAT");
						txtLicCurrent.Text = String.Format(messageFormat, countedTime, countedUsers);
					}
					catch{
						 txtLicCurrent.Text = "";
						 isAboveLimit = false;
					}
					isGracePeriod = reg.IsGracePeriodExpired;
					isFreeExpired = reg.IsFreeVersionExpired;
					isEval = reg.IsEvaluation;
					if (isEval)
						evalDays = reg.EvaluationPeriod;
					isUnlimited = reg.IsUnlimited;
				}
				reg.Dispose();
			}
			catch(Exception ex)
			{
				checkError = true;
				Trace.Warn("error", ex.Message, ex);
			}
			// licUsers stays 0 when the key is invalid. For 25 licensed users, the FORMAT string
			// gets 25 as its {0}. Red states below blank this label again.
			if (!isUnlimited)
			{
				messageFormat = this.StringsProvider1.GetString(txtLicMailboxes,"FORMAT");
				txtLicMailboxes.Text = String.Format(messageFormat, licUsers);
			}
			else
				txtLicMailboxes.Text = this.StringsProvider1.GetString(txtLicMailboxes, "UNLIMITED");
			txtLicStatus.ForeColor = Color.Green;
			// The first matching case sets the status, in this order: check error, invalid key,
			// free version expired, grace period expired, above limit or evaluation expired,
			// evaluation, registered. Only the first three turn the label red.
			if (checkError)
			{
				messageFormat = this.StringsProvider1.GetString(txtLicStatus,"FORMATERROR");
				txtLicStatus.Text = String.Format(messageFormat, "");
				txtLicStatus.ForeColor = Color.Red;
				txtLicMailboxes.Text = "";
			}
			else
				if (result)
			{
				messageFormat = this.StringsProvider1.GetString(txtLicStatus,"FORMATINCORRECT");
				txtLicStatus.Text = String.Format(messageFormat, "");
				txtLicStatus.ForeColor = Color.Red;
				txtLicMailboxes.Text = "";
			}
			else if (isFreeExpired)
			{
				messageFormat = this.StringsProvider1.GetString(txtLicStatus,"EXPIRED");
				txtLicStatus.Text = String.Format(messageFormat, "");
				txtLicStatus.ForeColor = Color.Red;
				txtLicMailboxes.Text = "";
			}
			else if (isGracePeriod)
				txtLicStatus.Text = this.StringsProvider1.GetString(txtLicStatus,"FREEVERSION");
			else if (isAboveLimit || isEvalExpired)
				txtLicStatus.Text = this.StringsProvider1.GetString(txtLicStatus,"GRACEPERIOD");
			else if (isEval)
			{
				// The evaluation message gets the day count read from EvaluationPeriod.
				messageFormat = this.StringsProvider1.GetString(txtLicStatus,"FORMATEVALUATION");
				txtLicStatus.Text = String.Format(messageFormat, evalDays);
			}
			else
				txtLicStatus.Text = this.StringsProvider1.GetString(txtLicStatus,"REGISTERED");

			// The return value depends only on result. checkError changes what is displayed, not
			// what is returned.
			return !result;
		}

		#endregion Methods

		#region Member Fields

		protected ArchiveSettings DS = null;

		#endregion Member Fields

		#region IAdminPageData Members

        public void InitPage(ArchiveSettings ArchiveDS, DLESettings DleDS)
		{
			// copy relevant info into internal ArchiveSettings object and serialise it into the viewstate
			//
			DS = new ArchiveSettings();
			// DS holds only the License table, so SavePage later merges back just that table.
			DS.Merge(ArchiveDS.License);
			this.ViewState["License"] = DS.GetXml();
			txtLicKey.Text = DS.License[0].LicenseKey;
			// Version is shown as MajorVer.MinorVer, for example 3.1 from major 3 and minor 1.
			txtProdVersion.Text = string.Format("{0}.{1}", ArchiveDS.Other[0].MajorVer, ArchiveDS.Other[0].MinorVer);
			txtProdBuild.Text = ArchiveDS.Other[0].Build.ToString();
			Refresh();
		}
        
		public void SavePage(ArchiveSettings ArchiveDS, DLESettings DleDS)
		{
			// Each request creates a new control, and InitPage runs only on the first one. On a
			// postback DS is therefore null here and must be rebuilt from ViewState.
			if (DS == null)
			{
				FillDataSet();
			}
			DS.License[0].LicenseKey = txtLicKey.Text;
			// The caller's License rows are cleared before the merge so that DS's row is the only
			// one left.
			ArchiveDS.License.Clear();
			ArchiveDS.Merge(DS);
		}

		public bool ValidatePage()
		{
			return CheckLicense();
		}

		public void DisplayPage()
		{
		}

		#endregion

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
			// txtLicKey
			// 
			this.txtLicKey.TextChanged += new System.EventHandler(this.txtLicKey_TextChanged);
			// 
			// butTestKey
			// 
			this.butTestKey.Click += new System.EventHandler(this.butTestKey_Click);
			// 
			// StringsProvider1
			// 
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			// 
			// StringsProvider1
			// 
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			// 
			// Licensing
			// 
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		
		/// <summary>
		/// Re-evaluates the key in the text box and updates the status labels; the result is not
		/// used.
		/// </summary>
		private void butTestKey_Click(object sender, System.EventArgs e)
		{
			CheckLicense();
		}

		private void txtLicKey_TextChanged(object sender, System.EventArgs e)
		{
			CheckLicense();
		}
	}
}
