/*
 * Edits the database part of the journaling settings: a dropdown chooses between an Access file
 * and a SQL Server backend, each with its own panel of inputs. InitPage copies the given
 * DLESettings into a local dataset and view state and fills the inputs; SavePage writes the inputs
 * back into the caller's dataset. ValidatePage and both test buttons open a connection and then
 * run the schema checks, revealing buttons to create, upgrade or recreate the schema objects as
 * needed. The SQL password travels between postbacks encrypted in view state.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Journaling.DAL;

namespace LANDETRO.Journaling.ASPNET.Administration.UserControls
{
	/// <summary>
	///	Control to edit/view the database configration. 
	///	</summary>
	public class Database : System.Web.UI.UserControl, IAdminPageData
	{
		protected System.Web.UI.WebControls.Label txtHeading;
		protected System.Web.UI.WebControls.Label txtDBSettings;
		protected System.Web.UI.WebControls.Label txtDBType;
		protected System.Web.UI.WebControls.DropDownList lstDbType;
		protected System.Web.UI.WebControls.Label txtFile;
		protected System.Web.UI.WebControls.TextBox textMDBFile;
		protected System.Web.UI.WebControls.Button butTest;
		protected System.Web.UI.WebControls.Panel panelAccess;
		protected System.Web.UI.WebControls.Label txtServer;
		protected System.Web.UI.WebControls.TextBox txtSQLServer;
		protected System.Web.UI.WebControls.DropDownList lstSQLServers;
		protected System.Web.UI.WebControls.Button butServerList;
		protected System.Web.UI.WebControls.Label txtUser;
		protected System.Web.UI.WebControls.TextBox textSQLUser;
		protected System.Web.UI.WebControls.Label txtPassword;
		protected System.Web.UI.WebControls.TextBox textSQLPassword;
		protected System.Web.UI.WebControls.Label txtDatabase;
		protected System.Web.UI.WebControls.TextBox txtSQLDatabase;
		protected System.Web.UI.WebControls.DropDownList lstSQLDatabases;
		protected System.Web.UI.WebControls.Button butDBList;
		protected System.Web.UI.WebControls.Button butTestSQL;
		protected System.Web.UI.WebControls.Panel panelSQL;
		protected System.Web.UI.WebControls.Label txtResults;
		protected System.Web.UI.WebControls.Label txtTestResult;
		protected System.Web.UI.WebControls.Panel panelTest;
		/// <summary>
		/// Local copy of the settings, created empty by InitializeComponent on every request and
		/// rebuilt from view state by FillDataSet; lstDbType_SelectedIndexChanged writes into its
		/// first dledb row.
		/// </summary>
		protected LANDETRO.Journaling.Settings.DLESettings DleDS;
		protected System.Web.UI.WebControls.Button butUpgradeSchema;
		protected System.Web.UI.WebControls.Button butDeleteTables;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Button butCreateFile;
		protected System.Web.UI.WebControls.ImageButton butReset;
		protected System.Web.UI.HtmlControls.HtmlInputButton butBrowse;

		#region Page events
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The client function finds the file box by its UniqueID because that is the name
			// attribute the box renders with; registering under the fixed key FileUpdate keeps it
			// to one copy per page.
			string strBrowse = @"
			<SCRIPT language=""javascript"">
			function FileUpdate(newFile)
			{
				document.getElementsByName('" + textMDBFile.UniqueID + @"')[0].value=newFile;
			}
			</SCRIPT>
			";
			this.Page.RegisterClientScriptBlock("FileUpdate", strBrowse);
		}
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
			this.DleDS = new LANDETRO.Journaling.Settings.DLESettings();
			((System.ComponentModel.ISupportInitialize)(this.DleDS)).BeginInit();
			this.lstDbType.SelectedIndexChanged += new System.EventHandler(this.lstDbType_SelectedIndexChanged);
			this.butTest.Click += new System.EventHandler(this.butTest_Click);
			this.lstSQLServers.SelectedIndexChanged += new System.EventHandler(this.lstSQLServers_SelectedIndexChanged);
			this.butServerList.Click += new System.EventHandler(this.butServerList_Click);
			this.lstSQLDatabases.SelectedIndexChanged += new System.EventHandler(this.lstSQLDatabases_SelectedIndexChanged);
			this.butReset.Click += new System.Web.UI.ImageClickEventHandler(this.butReset_Click);
			this.butTestSQL.Click += new System.EventHandler(this.butTest_Click);
			this.butCreateFile.Click += new System.EventHandler(this.butCreateFile_Click);
			this.butUpgradeSchema.Click += new System.EventHandler(this.butUpgradeSchema_Click);
			this.butDeleteTables.Click += new System.EventHandler(this.butDeleteTables_Click);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.DleDS.DataSetName = "DLESettings";
            this.DleDS.Locale = new System.Globalization.CultureInfo("en-GB");
            this.Load += new System.EventHandler(this.Page_Load);
            this.PreRender += new EventHandler(MailArchiving_PreRender);
            ((System.ComponentModel.ISupportInitialize)(this.DleDS)).EndInit();
		}
		#endregion
		/// methods and events binded to IAdminPageData interface
		#region IAdminPageData Members
	
		private event RequestSaveDelegate RequestSaveEvent;
		public event RequestSaveDelegate RequestSave
		{
			add { RequestSaveEvent += value; }
			remove { RequestSaveEvent -= value; }
		}
		
		/// <summary>
		/// Populate the control from the dataset values
		/// </summary>
		/// <param name="ArchiveDS">Dataset containing archive configuration data</param>
		/// <param name="DleDS">Dataset containing dle configuration data</param>
		public void InitPage(LANDETRO.Journaling.Settings.ArchiveSettings ArchiveDS, LANDETRO.Journaling.Settings.DLESettings DleDS)
		{						
			// get the values from the dataset
			this.DleDS.Merge(DleDS);
			// The merged settings are saved as XML so FillDataSet can rebuild them on later
			// requests, when the designer-created dataset starts out empty again.
			ViewState["DleDS"] = this.DleDS.GetXml();

			// The settings must hold at least one dledb row; only the first is used.
			Settings.DLESettings.dledbRow dledb = this.DleDS.dledb[0];
			textMDBFile.Text = dledb.dbpath;
			txtSQLServer.Text = dledb.dbserver;
			// dbbackend is stored as the dropdown index: 0 means Access and any higher index means
			// SQL Server, which is how lstDbType_SelectedIndexChanged and TestConnection read it.
			lstDbType.SelectedIndex = dledb.dbbackend;
			txtSQLDatabase.Text = dledb.dbdatabase;
			textSQLUser.Text = dledb.dbuser;
			// The encrypted value is also kept so that SQLPassword can recover it after the
			// password box posts back empty.
			textSQLPassword.Text = LANDETRO.Journaling.Settings.SimpleEncryption.SimpleDecrypt(dledb.dbpass);
			ViewState["dbpass"] = dledb.dbpass;
			
			// Called directly to show the panel for the loaded backend and, for SQL Server, to
			// fill the lists; the handler does not use its arguments.
			lstDbType_SelectedIndexChanged(null,null);

			// The browse button only opens a popup window; returning false stops the click from
			// posting the form.
			butBrowse.Attributes.Add("onclick", "window.open(\"mdbbrowse.aspx\", \"_blank\", \"top=100, left=100, height=500, width=462, toolbar=no, status=yes\"); return false");
			butBrowse.Value = StringsProvider1.GetString(butBrowse, "");

			// hide browse button depending the tool only looks for SQL Server
			butDBList.Visible = false;
			txtSQLDatabase.Visible = false;

			// need to databind to update the code behind reference to the Url
			butReset.DataBind();
		}
		/// <summary>
		/// Populate the archive/dle datasets with the values from the control
		/// </summary>
		/// <param name="ArchiveDS">Dataset containing archive configuration data</param>
		/// <param name="DleDS">Dataset containing dle configuration data</param>
		public void SavePage(LANDETRO.Journaling.Settings.ArchiveSettings ArchiveDS, LANDETRO.Journaling.Settings.DLESettings DleDS)
		{				
			// Writes into the caller's dataset, not the local copy. The password is encrypted
			// again from SQLPassword, so an untouched password box keeps the stored value.
			DleDS.dledb[0].dbpath = textMDBFile.Text;
			DleDS.dledb[0].dbserver = txtSQLServer.Text;
			DleDS.dledb[0].dbbackend = lstDbType.SelectedIndex;
			DleDS.dledb[0].dbdatabase = txtSQLDatabase.Text;
			DleDS.dledb[0].dbuser = textSQLUser.Text;
			DleDS.dledb[0].dbpass = LANDETRO.Journaling.Settings.SimpleEncryption.SimpleEncrypt(SQLPassword);

			// must test connection to show messages about search type
			panelTest.Visible = true;
			txtTestResult.Visible = true;
			txtTestResult.ForeColor = System.Drawing.Color.Green;

			string strResults;
			// The data object is built from the settings just written, and its boolean answer
			// picks one of two localized messages. The message is shown in green either way.
			LANDETRO.Journaling.DAL.IJournalingData custDataObject = LANDETRO.Journaling.Settings.Global.GetCustomDataObject(DleDS);
			if (custDataObject.EnableBodySearch(true))
				strResults = StringsProvider1.GetString(txtTestResult, "FullSearchEnabled");
			else
				strResults = StringsProvider1.GetString(txtTestResult, "FullSearchDisabled");
			txtTestResult.Text = strResults;
		}
		/// <summary>
		/// Validate input to this control
		/// </summary>
		/// <returns>Returns true if no errors are found</returns>
		public bool ValidatePage()
		{
			// Validation is a live connection test followed by the schema checks in CreateTables,
			// so it can also reveal the schema buttons and change the result message.
			return TestConnection();
		}
		/// <summary>
		/// Call this method whenever this page is selected.
		/// </summary>
		public void DisplayPage()
		{
			FillDataSet();
			Refresh();
		}
		private void Refresh()
		{

		}
		/// <summary>
		/// Rebuilds DleDS from the XML that InitPage saved. Without that XML, the empty dataset
		/// from InitializeComponent stays in place.
		/// </summary>
		private void FillDataSet()
		{
			if (ViewState["DleDS"] != null)
			{
				DleDS = new LANDETRO.Journaling.Settings.DLESettings();
				DleDS.ReadXml(new System.IO.StringReader(ViewState["DleDS"].ToString()));
			}
		}
		#endregion

		#region SQL/Access

		private void lstDbType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// AcceptChanges leaves the row with no pending change after the backend choice is
			// recorded.
			DleDS.dledb[0].dbbackend = lstDbType.SelectedIndex;
			DleDS.AcceptChanges();

			if(lstDbType.SelectedIndex == 0)
			{
				panelAccess.Visible = true;
				panelSQL.Visible = false;
			}
			else
			{
				panelSQL.Visible = true;
				panelAccess.Visible = false;
				// No server name is passed, so no query runs. The database list gets only its
				// prompt, plus any database name already typed, which is then selected.
				UpdateServerList();
				UpdateDBList("");
			}
		}
		/// <summary>
		/// Remembers across postbacks whether the server dropdown replaces the server text box;
		/// when nothing is stored it reads as false.
		/// </summary>
		protected bool bShowServerList
		{
			get	{	return  (ViewState["bShowServerList"] == null)?
							false:(bool)ViewState["bShowServerList"];	}
			set	{	ViewState["bShowServerList"] = value;			}
		}
		/// <summary>
		/// In list mode the first two entries are the localized Select and Edit prompts, followed
		/// by any names from SqlLocator.GetServers. lstSQLServers_SelectedIndexChanged relies on
		/// those two fixed positions. Otherwise the text box shows, with a button that opens the
		/// list.
		/// </summary>
		private void UpdateServerList()
		{
			if(bShowServerList)
			{
				butServerList.Visible = false;
				lstSQLServers.Visible = true;
				txtSQLServer.Visible = false;
				System.Collections.ArrayList arrayServers = new System.Collections.ArrayList();
				arrayServers.Add(StringsProvider1.GetString(lstSQLServers, "Select"));
				arrayServers.Add(StringsProvider1.GetString(lstSQLServers, "Edit"));

				string[] serverList = Code.SqlLocator.GetServers();
				if (serverList != null)
					arrayServers.AddRange(serverList);

				lstSQLServers.DataSource = arrayServers;
				lstSQLServers.DataBind();
			}
			else
			{
				butServerList.Text = "V";
				butServerList.Visible = true;
				lstSQLServers.Visible = false;
				txtSQLServer.Visible = true;
			}
		}
		/// <summary>
		/// Opening the list clears both server and database, because a database chosen for the old
		/// server no longer applies.
		/// </summary>
		private void butServerList_Click(object sender, System.EventArgs e)
		{
			bShowServerList = true;
			txtSQLServer.Text = "";
			UpdateServerList();
			txtSQLDatabase.Text = "";
			UpdateDBList("");
		}
		/// <summary>
		/// Index 0 is the Select prompt and clears the server; index 1 is Edit and returns to the
		/// free-text box; any later index is a server name. Example: with servers A and B found,
		/// the items are Select, Edit, A, B, so index 3 sets the box to B. In every case the
		/// database is cleared and its list reset without a query.
		/// </summary>
		private void lstSQLServers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(lstSQLServers.SelectedIndex == 0)
				txtSQLServer.Text = "";
			else if(lstSQLServers.SelectedIndex == 1)
			{
				txtSQLServer.Text = "";
				bShowServerList = false;
				UpdateServerList();
			}
			else
				txtSQLServer.Text = lstSQLServers.SelectedValue;

			txtSQLDatabase.Text = "";
			UpdateDBList("");
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside single quotes in a connection string,
		/// where a doubled quote stands for one. Example: O'Brien becomes O''Brien. Null gives an
		/// empty string.
		/// </summary>
		private static string QuoteConnectionValue(string value)
		{
			return (value == null) ? "" : value.Replace("'", "''");
		}

		/// <summary>
		/// Rebuilds the database dropdown with the Select prompt first. Given a server, it connects
		/// to master and adds every CATALOG_NAME from INFORMATION_SCHEMA.SCHEMATA, using Windows
		/// authentication when no user name is typed. With an empty server it adds only a typed
		/// database name, if there is one. Afterwards, a typed name is reselected if it appears in
		/// the list.
		/// </summary>
		private void UpdateDBList(string strServer)
		{
			lstSQLDatabases.Items.Clear();

			// populate list of databases
			System.Collections.ArrayList colDatabases = new System.Collections.ArrayList();

			colDatabases.Add(StringsProvider1.GetString(lstSQLDatabases, "Select"));

			if(strServer!="")
			{
				System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
				string strSecurity;
				if(textSQLUser.Text == "")
				{
					strSecurity = "Integrated Security='SSPI';";
				}
				else
				{
					strSecurity = "User ID='" + QuoteConnectionValue(textSQLUser.Text) + "';Password='" + QuoteConnectionValue(SQLPassword) + "';";
				}
				try
				{
					conn.ConnectionString = "Data Source='" + QuoteConnectionValue(strServer) + "';initial catalog=master;" + strSecurity;
					string strCmd = "SELECT CATALOG_NAME FROM INFORMATION_SCHEMA.SCHEMATA";

					System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(strCmd, conn);
					conn.Open();
					System.Data.SqlClient.SqlDataReader  odr = cmd.ExecuteReader();
					while(odr.Read())
					{
						colDatabases.Add(odr[0].ToString());
					}

					butDBList.Visible = false;
					lstSQLDatabases.Visible = true;
					txtSQLDatabase.Visible = false;
				}
				catch(System.Data.SqlClient.SqlException ex)
				{
					// A failed query leaves the list with only its prompt and shows a localized
					// error in red; the controls' visibility is left as it was.
					Trace.Warn("SQL Server", "", ex);

					string strRes = StringsProvider1.GetString(txtTestResult, "DBLISTFAIL");
					panelTest.Visible = true;
					txtTestResult.Visible = true;
					txtTestResult.Text = strRes;
					txtTestResult.ForeColor = System.Drawing.Color.Red;

				}
				finally
				{
					// Runs after success and failure alike; closing a connection that never opened
					// does nothing.
					conn.Close();
				}
			}
			else if(txtSQLDatabase.Text != "")
				colDatabases.Add(txtSQLDatabase.Text);

			lstSQLDatabases.DataSource = colDatabases;
			lstSQLDatabases.DataBind();

			if(txtSQLDatabase.Text != "")
			{
				ListItem item = lstSQLDatabases.Items.FindByValue(txtSQLDatabase.Text);
				if (item != null)
					item.Selected = true;
			}

		}
		/// <summary>
		/// Index 0 is the prompt. An entry starting with '&gt;' also clears the name instead of
		/// being taken as a database.
		/// </summary>
		private void lstSQLDatabases_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lstSQLDatabases.SelectedIndex == 0)
				txtSQLDatabase.Text = "";
			else if (lstSQLDatabases.SelectedValue[0] == '>')
				txtSQLDatabase.Text = "";
			else
				txtSQLDatabase.Text = lstSQLDatabases.SelectedValue;
		}
		/// <summary>
		/// Unlike the other callers, this passes the typed server, so the catalog list is actually
		/// queried.
		/// </summary>
		private void butReset_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			txtSQLDatabase.Text = "";
			UpdateDBList(txtSQLServer.Text);
		}
		#endregion
		
		/// <summary>
		/// Runs before every render, so a newly typed password replaces the saved one from then on.
		/// </summary>
		private void MailArchiving_PreRender(object sender, EventArgs e)
		{
			// Password boxes do not render their text, so the password survives postbacks
			// encrypted in view state, not in the page.
			ViewState["dbpass"] = LANDETRO.Journaling.Settings.SimpleEncryption.SimpleEncrypt(SQLPassword);
		}

		/// <summary>
		/// The typed password, or while the box is left empty the one kept in view state.
		/// </summary>
		private string SQLPassword
		{
			// Because an empty box falls back to the saved value, blanking the box alone cannot
			// remove a stored password.
			get
			{
				if (textSQLPassword.Text == "" && ViewState["dbpass"] != null)
					return LANDETRO.Journaling.Settings.SimpleEncryption.SimpleDecrypt((string)ViewState["dbpass"]);
				return textSQLPassword.Text;
			}
		}

		private void butTest_Click(object sender, System.EventArgs e)
		{
			TestConnection();
		}
		/// <summary>
		/// Tests the chosen backend and reports in txtTestResult, green for success and red
		/// otherwise. SQL Server needs both a server and a database name. Access needs an existing
		/// file, and a missing file reveals butCreateFile instead of an error. A successful
		/// connection then goes on to CreateTables, which decides the final result.
		/// </summary>
		private bool TestConnection()
		{
			string strRes = "";
			bool bOK = false;

			// Index 0 is Access, so any later index takes the SQL Server path.
			if(lstDbType.SelectedIndex > 0)
			{
				if(txtSQLServer.Text!=""
					&& txtSQLDatabase.Text!="")
				{
					System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
					
					string strServer = "";
					string strSecurity;
					string strDB = "";
					if(txtSQLServer.Text!="")
					{
						strServer = "Data Source='" + QuoteConnectionValue(txtSQLServer.Text) + "';";
					}
					if(textSQLUser.Text == "")
					{
						strSecurity = "Integrated Security='SSPI';";
					}
					else
					{
						strSecurity = "User ID='" + QuoteConnectionValue(textSQLUser.Text) + "';Password='" + QuoteConnectionValue(SQLPassword) + "';";
					}
					if(txtSQLDatabase.Text != "")
					{
						strDB = "initial catalog='" + QuoteConnectionValue(txtSQLDatabase.Text) + "';";
					}

					try
					{
						// Opening and closing at once is the whole test; because the catalog is in
						// the string, a missing database fails here too.
						conn.ConnectionString = strServer + strDB + strSecurity;
						conn.Open();
						conn.Close();
						strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATOK"), StringsProvider1.GetString(txtTestResult, "OkSQL"));
						bOK = true;
					}
					catch(System.Data.SqlClient.SqlException ex)
					{
						// Each server error becomes its own line, joined with HTML line breaks for
						// display in the label.
						for (int i = 0; i < ex.Errors.Count;i++)
							strRes += ex.Errors[i].ToString() + "<br/>";

						strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), strRes);
						Trace.Warn("SQL Server", strRes, ex);

						bOK = false;
					}
					catch(Exception ex)
					{
						// Other failures, such as a malformed connection string rejected when
						// assigned, show their message, and bOK keeps its initial false.
						strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), ex.Message);
						Trace.Warn("SQL Server", strRes, ex);
					}
				}
				else
				{
					strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), StringsProvider1.GetString(txtTestResult, "FailSelectDatabase"));
					bOK = false;
				}
			}
			else
			{
				if (textMDBFile.Text == "")
				{
					strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), StringsProvider1.GetString(txtTestResult, "FailSelectFile"));
					bOK = false;
				}
				else if(!System.IO.File.Exists(textMDBFile.Text))
				{
					// The create-file button calls CreateTables with the current inputs.
					// CreateTables hides the button again on its next run.
					butCreateFile.Visible = true;
					strRes = StringsProvider1.GetString(txtTestResult, "CREATEDBFILE");
					bOK = false;
				}
				else
				{
					// connect to the mdb file
					System.Data.OleDb.OleDbConnection con = new System.Data.OleDb.OleDbConnection();
					try
					{
						// The Jet OLE DB provider opens the file, and the path is quoted so a
						// quote inside it cannot end the value early.
						con.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + QuoteConnectionValue(textMDBFile.Text) + "';";
						con.Open();
						con.Close();
						strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATOK"), StringsProvider1.GetString(txtTestResult, "OkAccess"));
						bOK = true;
					}
					catch(System.Data.OleDb.OleDbException ex)
					{
						for (int i = 0; i < ex.Errors.Count;i++)
							strRes += ex.Errors[i].ToString() + "<br/>";

						strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), strRes);
						Trace.Warn("MDB", strRes, ex);
					}
					catch(Exception ex)
					{
						strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), ex.Message);
						Trace.Warn("MDB", strRes, ex);
					}
				}
			}

			// if all good then create database tables
			if(bOK)
				bOK = CreateTables(ref strRes);

			// strRes now holds the message of the last step reached, because CreateTables rewrites
			// it whenever the connection succeeded.
			panelTest.Visible = true;
			txtTestResult.Visible = true;
			txtTestResult.Text = strRes;
			txtTestResult.ForeColor = (bOK)?System.Drawing.Color.Green:System.Drawing.Color.Red;

			return bOK;
		}

		/// <summary>
		/// Builds a fresh one-row settings dataset from the current inputs, so the schema calls act
		/// on what is on screen rather than on saved settings. Unlike SavePage, it stores the
		/// password unencrypted.
		/// </summary>
		private LANDETRO.Journaling.Settings.DLESettings PrepareDS()
		{
			LANDETRO.Journaling.Settings.DLESettings ds = new LANDETRO.Journaling.Settings.DLESettings();

			Settings.DLESettings.dledbRow drDLE = ds.dledb.NewdledbRow();
			drDLE.id = 0;
			drDLE.dbpath = textMDBFile.Text;
			drDLE.dbserver = txtSQLServer.Text;
			drDLE.dbbackend = lstDbType.SelectedIndex;
			drDLE.dbdatabase = txtSQLDatabase.Text;
			drDLE.dbuser = textSQLUser.Text;
			drDLE.dbpass = SQLPassword;

			ds.dledb.AdddledbRow(drDLE);

			return ds;
		}
		/// <summary>
		/// Runs the schema steps through Global.DBSchemaAction. The first call gets the settings
		/// from PrepareDS, and later calls pass null. If the schema exists and passes CheckSchema,
		/// the version check in CheckSchema decides the result; a failed check offers the upgrade
		/// button; a missing schema reports FailCreateTables. It also hides all three schema
		/// buttons first, so only the outcome's button remains.
		/// </summary>
		private bool CreateTables(ref string strRes)
		{
			bool bOk = false;

			butUpgradeSchema.Visible = false;
			butDeleteTables.Visible = false;

			butCreateFile.Visible = false;

			// create DAL
			LANDETRO.Journaling.Settings.DLESettings ds = PrepareDS();

			// The page user is cast to WindowsIdentity, so the site must use Windows
			// authentication or this cast throws.
			System.Security.Principal.WindowsIdentity user = (System.Security.Principal.WindowsIdentity)Page.User.Identity;

			try
			{
				// create Schema object
				LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.CreateSchemaObject,
					ds, user);

				// test existence
				if(LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.SchemaExists, null, user))
				{
					// test need for upgrade
					if(LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.CheckSchema, null, user))
					{
						bOk = CheckSchema(ref strRes);
					}
					else
					{
						butUpgradeSchema.Visible = true;
						butDeleteTables.Visible = false;

						strRes = StringsProvider1.GetString(txtTestResult, "UPGRADEDBOBJECTS");
						bOk = false;
					}
				}
				else
				{
					butUpgradeSchema.Visible = false;
					butDeleteTables.Visible = false;

					strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), StringsProvider1.GetString(txtTestResult, "FailCreateTables"));
					bOk = false;
				}
			}
			catch (LANDETRO.Journaling.Exceptions.JournalingException ex)
			{
				// JournalingException supplies its own localized text. Any other exception is
				// wrapped in the FORMATFAIL message and traced.
				strRes = ex.GetLocalizedMessage();
				bOk = false;
			}
			catch (Exception ex)
			{
				strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), ex.Message);
				Trace.Warn("DBManagement", strRes, ex);

				bOk = false;
			}

			try
			{
				// The drop runs whether or not the steps above succeeded, and its failure is
				// ignored so it cannot change the result.
				LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.DropSchemaObject,
					null, user);
			}
			catch
			{

			}

			return bOk;
		}
		/// <summary>
		/// A matching version succeeds and leaves strRes untouched. A mismatch offers
		/// butDeleteTables, whose handler deletes the objects and then reruns CreateTables.
		/// </summary>
		private bool CheckSchema(ref string strRes)
		{
			System.Security.Principal.WindowsIdentity user = (System.Security.Principal.WindowsIdentity)Page.User.Identity;
			if(LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.CheckSchemaVersion,
				null, user))
			{
				butUpgradeSchema.Visible = false;
				butDeleteTables.Visible = false;

				return true;
			}
			else
			{
				butDeleteTables.Visible = true;
				butUpgradeSchema.Visible = false;
				
				strRes = StringsProvider1.GetString(txtTestResult, "DELETEDBOBJECTS");
				return false;
			}
		}
		/// <summary>
		/// Uses the same create-then-drop bracket as CreateTables, but runs UpgradeSchema and, when
		/// that returns true, rechecks the version. The CREATEDBOK text stays only if CheckSchema
		/// passes, since that path leaves strRes alone. Only JournalingException is caught here.
		/// </summary>
		private void butUpgradeSchema_Click(object sender, System.EventArgs e)
		{
			butUpgradeSchema.Visible = false;
			butDeleteTables.Visible = false;

			LANDETRO.Journaling.Settings.DLESettings ds = PrepareDS();
			bool bOK = false;

			string strRes = StringsProvider1.GetString(txtTestResult, "CREATEDBOK");

			System.Security.Principal.WindowsIdentity user = (System.Security.Principal.WindowsIdentity)Page.User.Identity;
			try
			{
				// create Schema object
				LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.CreateSchemaObject,
					ds, user);


				if(LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.UpgradeSchema, null, user))
				{
					bOK = CheckSchema(ref strRes);
				}
				else
				{
					strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), StringsProvider1.GetString(txtTestResult, "FailCreateTables"));
					bOK = false;
				}

			}
			catch (LANDETRO.Journaling.Exceptions.JournalingException ex)
			{
				strRes = ex.GetLocalizedMessage();
				bOK = false;
			}

			try
			{
				LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.DropSchemaObject,
					null, user);
			}
			catch
			{ }

			panelTest.Visible = true;
			txtTestResult.Visible = true;
			txtTestResult.Text = strRes;
			txtTestResult.ForeColor = (bOK)?System.Drawing.Color.Green:System.Drawing.Color.Red;

		}

		/// <summary>
		/// Deletes the schema objects and drops the schema object, then reruns CreateTables as a
		/// fresh check. CREATEDBOK replaces the message only if that check passes. If the deletion
		/// returns false, the preset FailCreateTables message is shown.
		/// </summary>
		private void butDeleteTables_Click(object sender, System.EventArgs e)
		{
			LANDETRO.Journaling.Settings.DLESettings ds = PrepareDS();
			bool bOK = false;

			string strRes = String.Format(StringsProvider1.GetString(txtTestResult, "FORMATFAIL"), StringsProvider1.GetString(txtTestResult, "FailCreateTables"));

			System.Security.Principal.WindowsIdentity user = (System.Security.Principal.WindowsIdentity)Page.User.Identity;
			try
			{
				// create Schema object
				LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.CreateSchemaObject,
					ds, user);


				bOK = LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.DeleteSchemaObject, null, user);
			}
			catch (LANDETRO.Journaling.Exceptions.JournalingException ex)
			{
				strRes = ex.GetLocalizedMessage();
				bOK = false;
			}
			try
			{
				LANDETRO.Journaling.Settings.Global.DBSchemaAction(LANDETRO.Journaling.Settings.Global.SchemaManagementUtilsEnum.DropSchemaObject,
					null, user);
			}
			catch
			{

			}
			if(bOK)
				bOK = CreateTables(ref strRes);
			if (bOK)
				strRes = StringsProvider1.GetString(txtTestResult, "CREATEDBOK");

			panelTest.Visible = true;
			txtTestResult.Visible = true;
			txtTestResult.Text = strRes;
			txtTestResult.ForeColor = (bOK)?System.Drawing.Color.Green:System.Drawing.Color.Red;
		}

		/// <summary>
		/// CREATEFILEOK survives only when CreateTables ends through a passing version check, the
		/// one path that leaves strRes untouched.
		/// </summary>
		private void butCreateFile_Click(object sender, System.EventArgs e)
		{
			string strRes = StringsProvider1.GetString(txtTestResult, "CREATEFILEOK");
			bool bOK = CreateTables(ref strRes);
			panelTest.Visible = true;
			txtTestResult.Visible = true;
			txtTestResult.Text = strRes;
			txtTestResult.ForeColor = (bOK)?System.Drawing.Color.Green:System.Drawing.Color.Red;
		}
	}
}
