using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;

using System.Web.Caching;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;

using LANDETRO.Journaling.ASPNET.Code;
using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.Exceptions;
using LANDETRO.Journaling.Settings;
using LANDETRO.WebComponents.Localization;

using ScriptRemoveLib;


namespace LANDETRO.Journaling.ASPNET {
		public class body : System.Web.UI.Page {
			private const string strCat = "body";
			
			protected double fMessageID = 0;
			
			protected IJournalingData pData;
			
			protected JournalingDataSet JournalDS;            
			
			protected StringsProvider StringsProvider1;
			
			private void PrintError(string strError) {
				Trace.Warn("Other", strError);
				System.Diagnostics.Trace.WriteLine("Warning: " + strError, strCat);
				Response.Clear();
				Response.Write(strError);
				Response.End();
			}
			
			private void Page_Load(object sender, System.EventArgs e) {
				string strTemp;
				AD adObj;
				string strUser;
				bool bFound;
				
				System.Diagnostics.Trace.WriteLine("Loading. SessionID: " + Session.SessionID + ", user:" + User.Identity.Name + ", ip:" + Request.UserHostAddress, strCat);
				
				// Before accessing the DB we must obtain the DataAccessLayer
				Trace.Write("DAL", "GetDataObject");
				pData = Global.GetDataObject(Cache, (System.Security.Principal.WindowsIdentity)User.Identity);
				
				// Get the Email ID
				strTemp = Request.QueryString["ID"];
				if (strTemp == "") {
					PrintError(StringsProvider1.GetString(null, "InvalidID"));
					return;
				} 
				try {
					fMessageID = Convert.ToDouble(strTemp);
				} catch {
					PrintError(StringsProvider1.GetString(null, "InvalidID"));
					return;
				}
				
				
				// On the initial page load, fill the control appropriately
				if (!IsPostBack) {
					FillDataSet();

					if (JournalDS.Bodies.Count == 0) {
						PrintError(StringsProvider1.GetString(null, "NotFound"));
						return;
					}
					
					adObj = new AD(User.Identity, "", Cache);
					strUser = adObj.UserName;
					
					if (Global.AuthorizeFullAccess(Cache, (System.Security.Principal.WindowsPrincipal)Page.User) == false) {
						// Check that user is a proxy of the From or To addresses
						bFound = false;
						
						Trace.Write("AD", "GetProxyEmails");
						foreach (string strEmail in adObj.GetProxyEmails(strUser)) {
							if (strEmail == JournalDS.Messages[0].From || ("; " + JournalDS.Messages[0].To + "; ").IndexOf("; " + strEmail + "; ") >= 0 || ("; " + JournalDS.Messages[0].CC + "; ").IndexOf("; " + strEmail + "; ") >= 0) {
								bFound = true;
								break;
							}
						}
						
						if (bFound == false) {
							PrintError(StringsProvider1.GetString(null, "Denied"));
							return;
						}
					}
					
					Refresh();
				}
			}
			
			private void FillDataSet() {
				Trace.Write("DAL", "GetEmailMessage");
				JournalDS = pData.GetEmailMessage(fMessageID);
				Trace.Write("DAL", "GetEmailBody");
				JournalDS.Merge(pData.GetEmailBody(fMessageID));               
			}
			
			private void Refresh() {
				Trace.Write("UI", "Refresh");
				
				// We are about to return the body, so clean it up
				Response.Clear();	

                string s = Encoding.GetEncoding("windows-1252").GetString(JournalDS.Bodies[0].BodyData);
				
        string path = Directory.GetParent(System.Configuration.ConfigurationSettings.AppSettings["ConfigPath"]).FullName;
				
				try {
					// Remove any scripts from the body of the email
					IHTMLParser2 parser = new HTMLParser2Class();
					parser.Initialize(path);

					if (parser.CleanString(s, SEC.SEC_ALL, "")) {
						System.Diagnostics.Trace.WriteLine("Script removed from body", strCat);
						s = parser.CleanedScript;
					}
					parser.Uninitialize();
				} catch(Exception e) {
					System.Diagnostics.Trace.WriteLine("Error: Script removal:" +e.Message, strCat);
					// A body that could not be cleaned is shown as text, so nothing in it runs.
					s = HttpUtility.HtmlEncode(s);
				}
				
				// No need for HTML wrapper as the body prints it itself

				// if the email is not HTML, wrap the body with PRE to preserve format
				if (JournalDS.Bodies[0].Type == 1) {
					Response.Write("<PRE>");
				}
				Response.BinaryWrite(Encoding.GetEncoding("windows-1252").GetBytes(s));
				if (JournalDS.Bodies[0].Type == 1) {
					Response.Write("</PRE>");
				}
				Response.End();
			}
			
			#region Web Form Designer generated code
			protected override void OnInit(EventArgs e) {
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
			private void InitializeComponent() {    
				((ISupportInitialize)(this.StringsProvider1)).BeginInit();
				((ISupportInitialize)(this.StringsProvider1)).EndInit();
				this.Error += new System.EventHandler(this.body_Error);
				this.Load += new System.EventHandler(this.Page_Load);
			}
			
			#endregion
			
			private void body_Error(object sender, System.EventArgs e) {
				#region Manage JournalingExceptions
				if (Server.GetLastError() is JournalingException) {
					JournalingException je = (JournalingException)Server.GetLastError();

					System.Diagnostics.Trace.WriteLine("Error: Application error intercepted: "+je.Message, strCat);
					
					// Clear the error from the server
					Server.ClearError();
					
					Response.Clear();
					Response.Write(je.GetLocalizedMessage());
					
					return;
				}
				#endregion
				
				Trace.Warn("Unhandled error", Server.GetLastError().Message, Server.GetLastError());
				System.Diagnostics.Trace.WriteLine("Error: " + Server.GetLastError().Message, strCat);
			}
			
	} // end of class
} // end of namespace
