/*
 * Streams one stored e-mail attachment to the browser. Page_Load reads the message ID and
 * attachment ID from the query string, and FillDataSet loads the message row and the attachment
 * row into one dataset. Before Refresh writes the bytes, the caller must either hold full access
 * or have one of their proxy addresses appear in the message's From, To or CC fields. Each failure
 * goes through PrintError, which replaces the response with a short message and ends it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;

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


namespace LANDETRO.Journaling.ASPNET {
		public class attachment : System.Web.UI.Page {
			/// <summary>
			/// Category passed to System.Diagnostics.Trace so that this page's log lines can be
			/// told apart from other pages'.
			/// </summary>
			private const string strCat = "attachment";
			
			/// <summary>
			/// Parsed from the ID query value; FillDataSet and Refresh both use it, so it must be
			/// set before either of them runs.
			/// </summary>
			protected double fMessageID = 0;
			protected int iAttachID = 0;
			
			protected IJournalingData pData;
			
			protected JournalingDataSet JournalDS;            
			
			protected StringsProvider StringsProvider1;
			
			/// <summary>
			/// Discards anything already buffered, sends only the message text and ends the
			/// response, so callers return right after it and nothing else gets written.
			/// </summary>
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
				// The data access object is fetched per request from the cache for this Windows
				// identity; the cast throws unless the request was authenticated with a
				// WindowsIdentity.
				pData = Global.GetDataObject(Cache, (System.Security.Principal.WindowsIdentity)User.Identity);
				
				// Get the Email ID
				strTemp = Request.QueryString["ID"];
				if (strTemp == "") {
					PrintError(StringsProvider1.GetString(null, "InvalidID"));
					return;
				} 
				try {
					// Message IDs are parsed as double; any text that Convert cannot parse goes to
					// the catch block and produces the InvalidID message.
					fMessageID = Convert.ToDouble(strTemp);
				} catch {
					PrintError(StringsProvider1.GetString(null, "InvalidID"));
					return;
				}

				// Get the Attachment ID
				strTemp = Request.QueryString["AID"];
				if (strTemp == "") {
					PrintError(StringsProvider1.GetString(null, "InvalidAttachID"));
					return;
				} 
				try {
					iAttachID = Convert.ToInt32(strTemp);
				} catch {
					PrintError(StringsProvider1.GetString(null, "InvalidAttachID"));
					return;
				}
				
				// On the initial page load, fill the control appropriately
				if (!IsPostBack) {
					FillDataSet();

					// Both tables need a row: Messages[0] is read by the proxy check below, and
					// Refresh looks up the attachment row.
					if (JournalDS.Messages.Count == 0 || JournalDS.Attachments.Count == 0) {
						PrintError(StringsProvider1.GetString(null, "NotFound"));
						return;
					}
					
					adObj = new AD(User.Identity, "", Cache);
					strUser = adObj.UserName;
					
					// Full-access users skip the address check entirely.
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
					
					// The attachment is written only on the first request; on a postback this
					// handler sends nothing.
					Refresh();
				}
			}
			
			private void FillDataSet() {
				Trace.Write("DAL", "GetEmailMessage");
				JournalDS = pData.GetEmailMessage(fMessageID);
				Trace.Write("DAL", "GetEmailAttachment");
				// Merge adds the attachment rows to the message dataset, so one dataset answers
				// both the Messages check and the attachment lookup.
				JournalDS.Merge(pData.GetEmailAttachment(fMessageID, iAttachID));
			}
			
			private void Refresh() {
				Trace.Write("UI", "Refresh");
				
				JournalingDataSet.AttachmentsRow dr;
				byte[] ucBytes;
				
				// Finds the row by its two-part key of message ID and attachment ID; the result is
				// null when the merged table lacks that pair.
				dr = JournalDS.Attachments.FindByIDAttID(fMessageID, iAttachID);
				if (dr==null) {
  					PrintError("Attachment not found");
					return;
				}
				
				// Get and convert the attachment
				if (dr.Compressed) {
					// The attachment is compressed, so perform the decompression
					try {
						// Rows flagged Compressed hold packed bytes; a failure here is reported as
						// text instead of sending partial data.
						ucBytes = Compression.Decompress(dr.AttData);
					} catch(Exception) {
						PrintError("Decompression error");
						return;
					}
				} else {
					ucBytes = dr.AttData;
				}

				// Clears anything buffered earlier so that the body holds only the attachment
				// bytes.
				Response.Clear();
				// Sends a generic binary type plus a Content-Disposition naming the stored file
				// name, so the browser receives the raw bytes under that name.
				Response.ContentType = "application/octet-stream";
				Response.AddHeader("Content-Disposition", "inline; filename=" + dr.FileName);
				Response.BinaryWrite(ucBytes);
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
				this.Error += new System.EventHandler(this.attachment_Error);
				this.Load += new System.EventHandler(this.Page_Load);

			}
			
			#endregion
			
			/// <summary>
			/// A JournalingException is cleared and its localized message becomes the whole
			/// response; any other error is only traced and left to ASP.NET's normal error
			/// handling.
			/// </summary>
			private void attachment_Error(object sender, System.EventArgs e) {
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
