/*
 * Settings administration page. It admits only administrators and shows five user controls as
 * tabs, one visible at a time. On the first request the settings are loaded into ArchiveDS and
 * DleDS and each control gets InitPage. On every request the controls are created again in a fixed
 * order with fixed IDs, and the tab in StepIndex is shown. Saving reloads the settings, then
 * validates and saves each control in order. It stops at the first invalid control and shows that
 * tab; otherwise it writes everything through SaveSettings. Journaling errors reaching the page
 * Error event are cleared and shown through ErrorMessage.
 */
namespace LANDETRO.Journaling.ASPNET.Administration
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Journaling.Settings;
	using LANDETRO.Journaling.ASPNET.Code;
	using LANDETRO.Journaling.Exceptions;
	using LANDETRO.WebComponents.Localization;
	using LANDETRO.Journaling.Regex;
	using LANDETRO.Journaling.ASPNET.UserControls;
	using LANDETRO.Journaling.ASPNET.Administration.UserControls;
	
	/// <summary>
	/// Settings Administration page.
	/// Displays pages GENERAL, DATABASE, FOLDERS, EXCEPTIONS, LICENSING
	/// </summary>
	public class _default : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.PlaceHolder plhWizardStep;
		protected ArchiveSettings ArchiveDS;
		protected DLESettings DleDS;
		protected System.Web.UI.WebControls.Label txtError;
		protected System.Web.UI.WebControls.Label txtResult;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		private const string strCat="adm/default";
		protected LANDETRO.Journaling.ASPNET.UserControls.Header Header1;
		protected LANDETRO.Journaling.ASPNET.Administration.UserControls.AdminTabs ctlAdminTabs;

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
			this.DleDS = new LANDETRO.Journaling.Settings.DLESettings();
			((System.ComponentModel.ISupportInitialize)(this.ArchiveDS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DleDS)).BeginInit();
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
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
			// DleDS
			// 
			this.DleDS.DataSetName = "DLESettings";
			this.DleDS.Locale = new System.Globalization.CultureInfo("en-GB");
			this.Error += new System.EventHandler(this._default_Error);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.ArchiveDS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DleDS)).EndInit();
		}
		#endregion


		#region Private Methods
		/// <summary>
		/// The selected tab is kept in ViewState across postbacks and defaults to the first tab, 0.
		/// </summary>
		private int StepIndex
		{
			get
			{
				if (this.ViewState["StepIndex"] == null)
					return 0;
                return (int)this.ViewState["StepIndex"];
			}
			set
			{
				this.ViewState["StepIndex"] = value;
			}
		}
		#endregion

		#region Events

		private void Page_Load(object sender, System.EventArgs e)
		{
			// only list authorised administators
			System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + this.User.Identity.Name + ", ip:" + this.Request.UserHostAddress, strCat); 
			AD ad = new AD(this.Page.User.Identity, "", Cache);
			// Response.End stops the request, so a non-administrator gets a 401 with the buffered
			// output discarded, and no tabs or controls are built.
			if(!ad.IsAdministrator)
			{
				this.Trace.Warn("Authentication", "Access denied");
				System.Diagnostics.Trace.WriteLine("Warning: Authentication - Access denied", strCat);
				// 401 == Access denied code.
				Response.StatusCode = 401;
				Response.Clear();
				Response.End();
				return;
			}
			// Settings are loaded only on the first request. On postbacks the controls work from
			// the state they kept in their own ViewState.
			if (!Page.IsPostBack)
				if (!LoadSettings())
					return;
			this.Trace.Write("UI", "Loading tabs");
			//fill the tab titles
			ArrayList tabs = new ArrayList();
			// Tab index i is matched to WizardSteps[i], so the two lists must keep the same order
			// and count. The third tab, Folders, shows Exchange.ascx.
			tabs.Add(this.StringsProvider1.GetString(ctlAdminTabs, "General"));
			tabs.Add(this.StringsProvider1.GetString(ctlAdminTabs, "Database"));
			tabs.Add(this.StringsProvider1.GetString(ctlAdminTabs, "Folders"));
			tabs.Add(this.StringsProvider1.GetString(ctlAdminTabs, "Exceptions"));
			tabs.Add(this.StringsProvider1.GetString(ctlAdminTabs, "Licensing"));
			ctlAdminTabs.DataSource = tabs;
			ctlAdminTabs.DataBind();
			ctlAdminTabs.CurrentTabID = 0;
			// Event subscriptions are not kept between requests, so the handler is attached on
			// every load.
			ctlAdminTabs.IndexChanged += new EventHandler(ctlAdminTabs_IndexChanged);
			
			// Initialize the wizard data source for view
			WizardSteps.Add("UserControls/General.ascx");
			WizardSteps.Add("UserControls/Database.ascx");
			WizardSteps.Add("UserControls/Exchange.ascx");
			WizardSteps.Add("UserControls/Exceptions.ascx");
			WizardSteps.Add("UserControls/Licensing.ascx");

			LoadWizardStep();

			ShowPage(StepIndex);
		}

		#endregion

		#region Local Methods


		private void LoadWizardStep()
		{
			// Dynamically loaded controls have to be re-created on each request, with the same
			// IDs, to get their ViewState and postback events back.
			plhWizardStep.Controls.Clear();

			for (int i = 0; i < WizardSteps.Count; i++)
			{
				System.Web.UI.Control step = LoadControl((string)WizardSteps[i]);
				// These IDs are how ShowPage and _default_RequestSave find each step later, so the
				// naming must stay in step with the loop index.
				step.ID = "ctlWizardStep" + i.ToString();

				plhWizardStep.Controls.Add(step);

				// wireup the events
				((IAdminPageData)step).RequestSave += new RequestSaveDelegate(this._default_RequestSave);
                
				// Every step control must implement IAdminPageData, or the casts in this method
				// throw.
				if (!Page.IsPostBack)
				{   
					// Initialize the control
					((IAdminPageData)step).InitPage(ArchiveDS, DleDS);
				}

				// All steps start hidden; ShowPage makes exactly one visible.
				step.Visible = false;
			}
		}

		/// <summary>
		/// Rebuilt on every request by Page_Load. Its order sets both the control IDs and the tab
		/// mapping.
		/// </summary>
		private ArrayList WizardSteps = new ArrayList();

		private void ShowPage(int iPageID)
		{
			ctlAdminTabs.CurrentTabID = iPageID;

			for (int i = 0; i < WizardSteps.Count; i++)
			{
				// A missing control is skipped. DisplayPage runs only for the visible step, so for
				// example General rebuilds its data and fills its group list only when its tab is
				// shown.
				System.Web.UI.Control uc = FindControl("ctlWizardStep" + i.ToString());
				if (uc != null)
				{
					if (i == iPageID)
					{
						uc.Visible = true;
						((IAdminPageData)uc).DisplayPage();
					}
					else
						uc.Visible = false;
				}
			}
		}

		private void ctlAdminTabs_IndexChanged(object sender, EventArgs e)
		{
			StepIndex = ctlAdminTabs.CurrentTabID;
			ShowPage(StepIndex);
		}

		private bool LoadSettings()
		{
			// Retrieve the settings from the remoting server
			LANDETRO.Journaling.Settings.Global.LoadSettings(ArchiveDS, DleDS, Cache, (System.Security.Principal.WindowsIdentity)User.Identity);
			return true;
		}

		#endregion Private Methods

		#region Custom Events

		/// <summary>
		/// Save settings
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
		    _default_RequestSave();
		}

		/// <summary>
		/// Cancel settings and go back to the home page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Trace.Write("Navigation", "/");
			Response.Redirect("~/");
		}

		/// <summary>
		/// Handler for unhandled errors. Gets any journaling exceptions and shows them through the
		/// popup handlers
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _default_Error(object sender, System.EventArgs e)
		{
			// A JournalingException is cleared and shown to the user. Any other error is only
			// traced and left for ASP.NET to handle.
			if (Server.GetLastError() is JournalingException)
			{
				JournalingException exJournaling = (JournalingException)Server.GetLastError();
				System.Diagnostics.Trace.WriteLine("Error: Application error intercepted: " + exJournaling.Message, strCat); 
				Server.ClearError();
				ErrorMessage.DisplayMessage(this, exJournaling);
			}
			else
			{
				this.Trace.Warn("Unhandled error", Server.GetLastError().Message, Server.GetLastError());
				System.Diagnostics.Trace.WriteLine("Error: " + Server.GetLastError().Message, strCat); 
			}
		}

		/// <summary>
		/// Validates and saves the settings of all pages.
		/// </summary>
		private bool _default_RequestSave()
		{
			// Any exception other than the two caught below propagates out of the button click to
			// the page Error handler.
			try
			{
				//re-load settings so we don't overwrite anyone elses settings (especially those of other types)
				LANDETRO.Journaling.Settings.Global.LoadSettings(ArchiveDS, DleDS, null, (System.Security.Principal.WindowsIdentity)User.Identity);
				for (int i = 0; i < WizardSteps.Count; i++)
				{
					System.Web.UI.Control uc = FindControl("ctlWizardStep" + i.ToString());                
					if (uc != null)
					{
                  
						// Verify if valid first
						if (!((IAdminPageData)uc).ValidatePage())
						{
							// If not valid, display that page
							StepIndex = i;
							// The thrown ApplicationException is caught below to show the
							// validation message. Controls before this one have already written
							// into ArchiveDS, but SaveSettings is skipped.
							ShowPage(i);
							// Stay in this page
							throw new ApplicationException(StringsProvider1.GetString(btnOk, "ValidationFail"));
						}
						((IAdminPageData)uc).SavePage(ArchiveDS, DleDS);
					}
				}
				// Reached only when every control passed validation and saved, so all pages are
				// written together.
				LANDETRO.Journaling.Settings.Global.SaveSettings(ArchiveDS, DleDS, Cache, (System.Security.Principal.WindowsIdentity)User.Identity);
				txtResult.Text = StringsProvider1.GetString(txtResult, "Saved");
				txtResult.Visible = true;
				//just signal the cache to reset (any values we cached)
				string result = "RESET_" + Session.SessionID;
				// The entry expires absolutely five minutes from now; TimeSpan.Zero means there is
				// no sliding expiration.
				Cache.Insert(result, System.DateTime.Now, null, System.DateTime.Now.AddMinutes(5),System.TimeSpan.Zero); 
				System.Diagnostics.Trace.WriteLine("Cache reset", strCat); 
				Header1.Refresh();
				return true;
			}
			catch (JournalingException ex2)
			{
				// A JournalingException is shown with its own localized message rather than the
				// generic format used below.
				this.txtError.Visible = true;
				this.txtError.Text = ex2.GetLocalizedMessage();
				this.Trace.Warn("Settings", ex2.Message, ex2.InnerException);
				return false;
			}
			catch (ApplicationException ex3)
			{
				// This covers the validation failure thrown above, whose text is wrapped in the
				// FORMAT string.
				txtError.Visible = true;
				txtError.Text = String.Format(StringsProvider1.GetString(txtError, "FORMAT"), ex3.Message);
				this.Trace.Warn("Settings", ex3.Message, ex3.InnerException);
				return false;
			}
		}

		#endregion Custom Events
	}
}
