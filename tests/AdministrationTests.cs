using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Xunit;

namespace LANDETRO.Journaling.Tests
{
	[Collection("Web host")]
	public class AdministrationTests
	{
		private const string PAGE = "Administration/default.aspx";

		private static WebSession Tab(int iTab)
		{
			WebSession root = new WebSession("root");
			root.Get(PAGE);
			root.Post(PAGE, "ctlAdminTabs$lstTabs$ctl0" + iTab + "$lnkAdminTab", "");
			return root;
		}

		private static string Text(WebSession session, string strId)
		{
			return Regex.Match(session.Html, "id=\"" + strId + "\"[^>]*>([^<]*)").Groups[1].Value;
		}

		[Fact]
		public void OnlyAdministratorsGetIn()
		{
			WebSession bob = new WebSession("bob");
			bob.Get(PAGE);
			Assert.Equal(401, bob.Status);
			bob.Get("Administration/MDBBrowse.aspx");
			Assert.Equal(401, bob.Status);
		}

		[Fact]
		public void GeneralTabOffersTheDirectoryGroupsAndRefusesABadAdminEmail()
		{
			WebSession root = Tab(0);
			Assert.Contains("<option selected=\"selected\" value=\"mailauditors\">mailauditors</option>", root.Html);
			Assert.Contains("<option value=\"staff\">staff</option>", root.Html);
			root.Post(PAGE, "", "", "ctlWizardStep0$txtAdminEmail", "admin at example.com", "btnOk", "Save");
			Assert.Equal("Cannot save: the administrator e-mail address is not valid", Text(root, "ctlWizardStep0_txtError"));
			Assert.Equal("The settings were not saved: a page holds values that are not valid", Text(root, "txtError"));
		}

		[Fact]
		public void DatabaseTabFindsServersAndDatabasesAndUpgradesTheTables()
		{
			WebSession root = Tab(1);
			Assert.Contains("function FileUpdate", root.Html);
			root.Post(PAGE, "ctlWizardStep1$butServerList", "");
			Assert.Contains("<option value=\"127.0.0.1,14330\">", root.Html);
			root.Post(PAGE, "ctlWizardStep1$lstSQLServers", "", "ctlWizardStep1$lstSQLServers", "127.0.0.1,14330");
			root.Post(PAGE, "", "", "ctlWizardStep1$butReset.x", "1", "ctlWizardStep1$butReset.y", "1");
			Assert.Contains("<option value=\"journal\">journal</option>", root.Html);

			SqlConnection conn = new SqlConnection("Server=127.0.0.1,14330;Database=Journal;User ID=sa;Password=");
			conn.Open();
			// An older database: a procedure is missing and the version is behind.
			new SqlCommand("DROP PROCEDURE Maintenance", conn).ExecuteNonQuery();
			new SqlCommand("UPDATE db_settings SET value = 0 WHERE name = 'SchemaVersion'", conn).ExecuteNonQuery();
			root.Post(PAGE, "", "", "ctlWizardStep1$lstSQLDatabases", "journal", "ctlWizardStep1$textSQLPassword", "s3cret", "ctlWizardStep1$butTestSQL", "Test");
			Assert.DoesNotContain("s3cret", root.Html);
			Assert.Equal("The journal tables are from an older version; upgrade them.", Text(root, "ctlWizardStep1_txtTestResult"));
			root.Post(PAGE, "", "", "ctlWizardStep1$butUpgradeSchema", "Upgrade tables");
			Assert.Equal("The journal tables are ready.", Text(root, "ctlWizardStep1_txtTestResult"));
			Assert.Equal(1, new SqlCommand("SELECT value FROM db_settings WHERE name = 'SchemaVersion'", conn).ExecuteScalar());
			Assert.Equal(1, new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = 'Maintenance'", conn).ExecuteScalar());
			Assert.Equal(15, new SqlCommand("SELECT COUNT(*) FROM arc", conn).ExecuteScalar());
			conn.Close();

			root.Post(PAGE, "ctlWizardStep1$lstDbType", "", "ctlWizardStep1$lstDbType", "0");
			root.Post(PAGE, "", "", "ctlWizardStep1$textMDBFile", "/tmp/none.mdb", "ctlWizardStep1$butTest", "Test");
			Assert.Equal("The database file does not exist; it can be created.", Text(root, "ctlWizardStep1_txtTestResult"));
			root.Post(PAGE, "", "", "ctlWizardStep1$textMDBFile", "/etc/hostname", "ctlWizardStep1$butTest", "Test");
			// OleDb cannot be had here: the test ends on the error page.
			Assert.Contains("error.aspx?stat=500", root.Url);
			Assert.Equal("Error: The server could not complete the request.", Text(root, "txtError"));
		}

		[Fact]
		public void ExchangeTabOffersLocalStoresAndSavingStaysBehindTheLicence()
		{
			WebSession root = Tab(2);
			Assert.Matches("<td>Mailbox Store \\(MAIL2\\)</td><td>MAIL2</td><td>journal@example.com</td><td><a[^>]*>Not available</a>", root.Html);
			Match local = Regex.Match(root.Html, "<td>Mailbox Store \\(" + Environment.MachineName + "\\)</td>.*?__doPostBack\\(&#39;([^&]*butMonitor)&#39;[^>]*>Start archiving<", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			root.Post(PAGE, local.Groups[1].Value, "");
			Assert.Equal("The settings were not saved: a page holds values that are not valid", Text(root, "txtError"));
			Assert.Equal("The licence key is not valid.", Text(root, "ctlWizardStep4_txtLicStatus"));
		}

		[Fact]
		public void ExceptionsTabAddsRefusesAndDeletesAddresses()
		{
			WebSession root = Tab(3);
			root.Post(PAGE, "ctlWizardStep3$checkExceptions", "", "ctlWizardStep3$checkExceptions", "on");
			root.Post(PAGE, "", "", "ctlWizardStep3$checkExceptions", "on", "ctlWizardStep3$txtAddress", "boss", "ctlWizardStep3$butAddException", "Add");
			Assert.Equal("Cannot add the address: this is not a valid e-mail address", Text(root, "ctlWizardStep3_txtError"));
			root.Post(PAGE, "", "", "ctlWizardStep3$checkExceptions", "on", "ctlWizardStep3$txtAddress", "boss@example.com", "ctlWizardStep3$butAddException", "Add");
			Assert.Contains("<td>boss@example.com</td>", root.Html);
			root.Post(PAGE, "", "", "ctlWizardStep3$checkExceptions", "on", "ctlWizardStep3$txtAddress", "boss@example.com", "ctlWizardStep3$butAddException", "Add");
			Assert.Equal("Cannot add the address: this address is already in the list", Text(root, "ctlWizardStep3_txtError"));
			root.Post(PAGE, "ctlWizardStep3$lstExceptions$ctl01$ctl00", "", "ctlWizardStep3$checkExceptions", "on");
			Assert.DoesNotContain("<td>boss@example.com</td>", root.Html);
		}

		[Fact]
		public void CancelGoesHome()
		{
			WebSession root = Tab(4);
			root.Post(PAGE, "", "", "btnCancel", "Cancel");
			Assert.Contains("browse.aspx", root.Html);
		}

		[Fact]
		public void FileBrowserHandsTheChosenFileBack()
		{
			WebSession root = new WebSession("root");
			root.Get("Administration/mdbbrowse.aspx");
			root.Post("Administration/mdbbrowse.aspx", "ctlBrowse$tvFiles", "e0.0");
			string strEtc = Regex.Match(root.Html, "'(s[0-9.]+)'\\)\">etc<").Groups[1].Value;
			root.Post("Administration/mdbbrowse.aspx", "ctlBrowse$tvFiles", "e" + strEtc.Substring(1));
			string strFile = Regex.Match(root.Html, "'(s[0-9.]+)'\\)\">hostname<").Groups[1].Value;
			Assert.Contains("value=\"OK\" disabled=\"disabled\" id=\"btnOK\"", root.Html);
			root.Post("Administration/mdbbrowse.aspx", "ctlBrowse$tvFiles", strFile);
			Assert.Equal("/etc/hostname", Text(root, "txtFileName"));
			root.Post("Administration/mdbbrowse.aspx", "", "", "btnOK", "OK");
			Assert.Contains("window.opener.FileUpdate('/etc/hostname')", root.Html);
		}
	}
}
