using System;
using System.Resources;
using System.IO;
using LANDETRO.Journaling.Attendant.Base;
using ADODB;
using CDOEXLib;
using System.Data.OleDb;
using LANDETRO.Journaling.Archiver.Base;
using System.Data;
using LANDETRO.Journaling.Settings;
using System.DirectoryServices;
using LANDETRO.Journaling.Config;
using System.Collections;
using System.Text.RegularExpressions;
using LANDETRO.Journaling.Localization;
using LANDETRO.Journaling.ADRemoting;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LANDETRO.Journaling.Exchdb
{
	/// <summary>
	/// Summary description for exchdb.
	/// </summary>
	public class exchdb :IMailboxConnector
	{
		/// <summary>
		/// Trace category passed with every Trace.WriteLine call in this class.
		/// </summary>
		private const string CATEGORY = "EXCH";
		private IHost m_hsParent;
		/// <summary>
		/// m_mbxUrl holds the store URL of the folder currently being processed; get_mbx_url sets
		/// it and get_mails and get_inbox_url read it. m_strInboxUrl is the folder that actually
		/// gets queried.
		/// </summary>
		private string m_mbxUrl="", m_strInboxUrl;
		/// <summary>
		/// Number of FailScheme calls that triggers a scheme switch; with 5, every fifth counted
		/// failure flips _usehttp.
		/// </summary>
		private const int _maxfails = 5;
		private string m_strUserAlias;
		/// <summary>
		/// Stays -1 until get_mbx_data copies a store's LocationType into it; get_mails and
		/// get_mbx_url branch on this value.
		/// </summary>
		private int m_foldertype=-1;

		private const string m_strColumns = "\"DAV:href\"";
		private const int COL_DAVHREF = 0;
		private const int COL_DAVCONTENTCLASS = 1;
		private const int COL_DAVDISPLAYNAME = 2;
		private const int COL_SUBJECT = 3;
		private const int COL_TO = 4;
		private const int COL_FROM = 5;
		private const int COL_BODY = 6;

		/// <summary>
		/// Cache of mailboxurl entries. It is re-sorted with mailboxurlcmp after every Add, because
		/// is_email_in_url_cache looks entries up with BinarySearch, which needs the list in that
		/// order.
		/// </summary>
		private ArrayList m_urlList = new ArrayList();

		
		#region Registered events

		/// <summary>
		/// Event ids passed to LogWarning, which maps each to a localized format string; the
		/// implicit values are 4100, 4101 and 4102.
		/// </summary>
		public enum RegisteredEvents
		{
			/// <summary>
			/// Failed to open store
			/// </summary>
			ErrorOpenStore = 4100,

			/// <summary>
			/// Failed to open message
			/// </summary>
			ErrorOpenMessage,

			/// <summary>
			/// Failed to archive messages
			/// </summary>
			ErrorArchive,
		}
		#endregion
		/// <summary>
		/// Supplies the localized format strings that LogWarning fills with the error text.
		/// </summary>
		private LANDETRO.Journaling.Localization.SimpleStrings simpleStrings1;


		public exchdb(IHost hsParent)
		{
			m_strInboxUrl = m_mbxUrl + "Inbox/";
			m_hsParent = hsParent;
			// The BeginInit/EndInit pair runs the component's ISupportInitialize sequence once,
			// before LogWarning first reads strings from it.
			simpleStrings1 = new SimpleStrings();
			((ISupportInitialize)simpleStrings1).BeginInit();
			((ISupportInitialize)simpleStrings1).EndInit();
		}

		/// <summary>
		/// A folder that cannot be resolved is only traced, and the loop moves on to the next row.
		/// A stop signal ends only the current folder's message loop, so later folders are still
		/// resolved and opened, and then return at their first message. iBatchSize limits each
		/// folder separately.
		/// </summary>
		public void GetMails(ArchiveSettings config	, MailItems col	, IDle dle	, System.Threading.ManualResetEvent stopEvent, int iBatchSize)
		{
			System.Diagnostics.Trace.WriteLine("processing " + config.Folder.Rows.Count.ToString() + " mailbox(es)", CATEGORY);
			for (int idx = 0; idx < config.Folder.Rows.Count; idx++)
			{
				// get_mbx_url must succeed first, because it sets m_mbxUrl and m_foldertype, which
				// get_mails reads.
				if (get_mbx_url(config, idx))
				{
					get_mails(config, col, dle, stopEvent,iBatchSize);
				}
				else
					System.Diagnostics.Trace.WriteLine("Could not process: " + config.Folder[idx].FolderAddress, CATEGORY);
			}
		}
		/// <summary>
		/// Returns false when the store type is unsupported or the store cannot be opened or
		/// queried. It returns true after a full or batch-limited pass, and also when stopEvent is
		/// set; per-message failures do not change the result.
		/// </summary>
		bool get_mails(ArchiveSettings config
			, MailItems ds
			, IDle dle
			, System.Threading.ManualResetEvent stopEvent
			, int iBatchSize)
		{
			System.Diagnostics.Trace.WriteLine("get_mails()", CATEGORY);
			// Folder type comes from get_mbx_data: a mailbox's inbox must be looked up, a public
			// folder is read directly at its URL, and anything else is rejected.
			if (m_foldertype == LocationType.ExchangeMBStore )
			{
				// find inbox url
				if (!get_inbox_url(m_mbxUrl,out m_strInboxUrl))
				{
					System.Diagnostics.Trace.WriteLine("Error: failed to get inbox url", CATEGORY);
					FailScheme();
					return false;
				}
			}
			else if ( m_foldertype == LocationType.ExchangePFStore )
			{
				// A public folder has no inbox property, so its own URL is queried directly.
				m_strInboxUrl = m_mbxUrl;
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: Unsupported mailbox type: " + m_foldertype, CATEGORY);
				LogWarning(RegisteredEvents.ErrorOpenStore , "");
				return false;		// unsupported folder
			}

			System.Diagnostics.Trace.WriteLine("mailbox url: " + m_strInboxUrl, CATEGORY);
			string str; 
			// A shallow traversal lists only the direct children of the folder and skips hidden
			// items and subfolders. Only DAV:href is selected, because each row is later opened as
			// a full ADODB Record.
			str = "SELECT \"DAV:href\" " + "from scope('shallow traversal of \"" + m_strInboxUrl + "\"') " +
				"WHERE \"DAV:ishidden\" = FALSE AND \"DAV:isfolder\" = FALSE";
			
			// Called once per folder, before any message of that folder is archived.
			dle.ResetCaches();
			Connection objCon = null;
			Recordset objRs = null;
			try
			{
				objCon = new ADODB.Connection();
				objCon.Provider = "Exoledb.DataSource";
				System.Diagnostics.Trace.WriteLine("Created connection: " + objCon, CATEGORY);
				// -1 is ADO's unspecified option value; the connection is opened on the mailbox or
				// folder root, not on the inbox URL.
				objCon.Open(m_mbxUrl,"","",-1);
				System.Diagnostics.Trace.WriteLine("Opened connection " + m_mbxUrl, CATEGORY);
				objRs = new ADODB.Recordset();

				System.Diagnostics.Trace.WriteLine("Using recordset: " + objRs, CATEGORY);

				System.Diagnostics.Trace.WriteLine("Executing: " + str, CATEGORY);
				// A keyset cursor with optimistic locking is used so that objRs.Delete can remove
				// the current row after archiving.
				objRs.Open(str,objCon,CursorTypeEnum.adOpenKeyset,LockTypeEnum.adLockOptimistic );
				System.Diagnostics.Trace.WriteLine("executed command", CATEGORY);

				// nr is incremented before the comparison, so with iBatchSize 3 rows 1 to 3 are
				// processed and the fourth pass breaks; with iBatchSize 0 or less, no row is
				// processed.
				int nr = 0;
				while (!objRs.EOF)
				{
					// At most iBatchSize messages are processed per mailbox per call.
					if (++nr > iBatchSize)
					{
						System.Diagnostics.Trace.WriteLine("Batch size limit reached. Ending loop", CATEGORY);
						break;
					}
					// A zero timeout only polls the event. Returning here still runs the outer
					// finally, which closes and releases the recordset and connection.
					if (stopEvent.WaitOne(0, true))
						return true;
					ADODB.Record record = null;
					CDOEXLib.Message objMsg = null;
					CDOEXLib.Message outMsg = null;
					try
					{
						record  = new ADODB.Record();
						objMsg = new CDOEXLib.Message();
						outMsg = new CDOEXLib.Message();
						// Binds a read-only Record to the recordset's current row;
						// adFailIfNotExists makes the call throw if the item has disappeared
						// meanwhile.
						record.Open(objRs,objCon,ADODB.ConnectModeEnum.adModeRead,ADODB.RecordCreateOptionsEnum.adFailIfNotExists,ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified,"","");
						objMsg.DataSource.OpenObject(record,"_Record");

						// check journaling envelope
						if ( IsEnvelopeJournalingMessage(objMsg, outMsg) )		// was envelope - process original message
						{
							System.Diagnostics.Trace.WriteLine("processing envelope message", CATEGORY);
							// For an envelope report, outMsg holds the embedded original message
							// with its sender and recipients taken from the envelope, and that
							// message is the one archived.
							ProcessMessage(ds, outMsg, objMsg);
						}
						else
						{
							System.Diagnostics.Trace.WriteLine("processing normal message", CATEGORY);
							ProcessMessage(ds, objMsg);
						}
						// archive
						bool bLogged = false;
						// An archive exception leaves bLogged false, so the message is not deleted
						// and stays in the folder.
						try
						{
							bLogged = dle.ArchiveMessages(config, ds);
						}
						catch(Exception ex)
						{
							System.Diagnostics.Trace.WriteLine("Error: Failed to log message: " + ex.ToString(), CATEGORY);
							LogWarning(RegisteredEvents.ErrorArchive , ex.Message );
						}
						if ( bLogged )
						{
							// delete
							System.Diagnostics.Trace.WriteLine("Processing finished - deleting email", CATEGORY);
							// Deletion happens only when ArchiveMessages reported success, and it
							// affects only the current row.
							objRs.Delete(AffectEnum.adAffectCurrent);
						}
					}
					catch(System.Runtime.InteropServices.COMException ex)
					{
						// COM failures are separated from other failures only in the trace text;
						// both log ErrorOpenMessage and continue with the next row.
						System.Diagnostics.Trace.WriteLine("Error: Failed to process message (ADODB): " + ex.ToString(), CATEGORY);
						LogWarning(RegisteredEvents.ErrorOpenMessage , ex.Message );
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Error: Failed to process message: " + ex.ToString(), CATEGORY);
						LogWarning(RegisteredEvents.ErrorOpenMessage , ex.Message );
					}
					finally
					{
						// ReleaseComObject is repeated until the count reaches zero so the runtime
						// wrapper drops every reference, also after a failed message.
						if (outMsg != null) while(System.Runtime.InteropServices.Marshal.ReleaseComObject(outMsg) > 0) {}
						if (objMsg != null) while(System.Runtime.InteropServices.Marshal.ReleaseComObject(objMsg) > 0) {}
						if (record != null) while(System.Runtime.InteropServices.Marshal.ReleaseComObject(record) > 0) {}
						// The MailItems set is cleared after each message, failed or not, so
						// ArchiveMessages only ever sees the rows of one message.
						ds.Clear();
					}
					// A MoveNext failure ends the loop for this folder instead of failing it, and
					// "data read completed" is still traced.
					try
					{
						objRs.MoveNext();
					}
					catch(Exception)
					{
						break;
					}
				}
				System.Diagnostics.Trace.WriteLine("data read completed", CATEGORY);
			}
			catch(System.Runtime.InteropServices.COMException ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: ADODB: " + ex.ToString(), CATEGORY);
				LogWarning(RegisteredEvents.ErrorOpenStore , ex.Message );
				return false;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: " + ex.ToString(), CATEGORY);
				LogWarning(RegisteredEvents.ErrorOpenStore, ex.Message);
				return false;
			}
			finally
			{
				// release adodb stuff
				try
				{
					// State 1 is ADO's open state; closing a recordset that is already closed
					// would throw.
					if ( objRs != null && objRs.State == 1)
					{
						System.Diagnostics.Trace.WriteLine("Closing recordset", CATEGORY);
						objRs.Close();
					}
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error in finally 1: " + ex.ToString(), CATEGORY);
				}
				try
				{
					// Release the Connection object and recordset object
					System.Diagnostics.Trace.WriteLine("Releasing recordset", CATEGORY);
					// Each Close and Release step sits in its own try block, so a failure in one
					// does not skip releasing the others.
					while(objRs != null && Marshal.ReleaseComObject(objRs) > 0)
						System.Diagnostics.Trace.WriteLine("Releasing recordset", CATEGORY);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error in finally 2: " + ex.ToString(), CATEGORY);
				}

				try
				{
					if ( objCon != null && objCon.State == 1)
					{
						System.Diagnostics.Trace.WriteLine("Closing connection", CATEGORY);
						objCon.Close();
					}
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error in finally 3: " + ex.ToString(), CATEGORY);
				}
				try
				{
					System.Diagnostics.Trace.WriteLine("Releasing connection", CATEGORY);
					while(objCon != null && Marshal.ReleaseComObject(objCon) > 0)
						System.Diagnostics.Trace.WriteLine("Releasing connection", CATEGORY);
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error in finally 4: " + ex.ToString(), CATEGORY);
				}
			}
			// Reached after a full pass or when the batch limit or a MoveNext failure ended the
			// loop.
			return true;
		}
		private void ProcessMessage(MailItems ds, CDOEXLib.Message msg)
		{
			ProcessMessage(ds,msg,null);
		}
		/// <summary>
		/// Builds one Mail row and its Attachments rows from msg. Header values become strings, the
		/// body becomes bytes with a type code, and each attachment goes into memory or a temp
		/// file.
		/// </summary>
		private void ProcessMessage(MailItems ds, CDOEXLib.Message msg, CDOEXLib.Message origmsg)
		{
			ArrayList attachementList = new ArrayList();
			int bodytype =0;
			string strFrom = "";
			string strTo = "";
			string strSubject = "";
			string strThreadID = "";
			string reference = "";
			string subject = "";
			string strMessageID = "";
			string strHeaders = "";
			string strCC = "";
			bool encrypted=false;
			bool signed=false;
			
			// A missing header becomes an empty string rather than null, so the string columns of
			// the row are never null from this source.
			if (msg.Fields["urn:schemas:mailheader:message-id"].Value!=null)
				strMessageID = msg.Fields["urn:schemas:mailheader:message-id"].Value.ToString();
			else
				strMessageID = "";

			System.Diagnostics.Trace.WriteLine("Parsing message. ID=" + strMessageID, CATEGORY);

			// Reads the raw header block from the message stream before any body or attachment
			// processing.
			strHeaders = get_internet_headers(msg);
			
			// strSubject fills the subject column; the "original subject" column is set afterwards
			// from the thread-topic header.
			if (msg.Fields["urn:schemas:httpmail:subject"].Value!=null)
			{
				strSubject = msg.Fields["urn:schemas:httpmail:subject"].Value.ToString().Trim();
				if (strSubject == "")
					subject = msg.Subject.Trim();
			}
			else
				subject = msg.Subject.Trim();

			strFrom= msg.From;
			strTo = msg.To;
			strCC = msg.CC;

			// thread-topic fills the original-subject column; when it is missing or blank,
			// strSubject is used instead.
			if (msg.Fields["urn:schemas:httpmail:thread-topic"].Value!=null)
			{
				subject= msg.Fields["urn:schemas:httpmail:thread-topic"].Value.ToString().Trim();
				if (subject == "")
					subject = strSubject;
			}
			else
				subject = strSubject;

			if (msg.Fields["urn:schemas:httpmail:fromemail"].Value!=null)
				msg.Fields["urn:schemas:httpmail:fromemail"].Value.ToString();
						
			if (msg.Fields["urn:schemas:mailheader:thread-index"].Value!=null)
			{
				try
				{
					// The thread-index header is base64; its bytes become uppercase hex, so "AQI="
					// decodes to bytes 01 02 and gives "0102".
					byte[] vBytes = Convert.FromBase64String(msg.Fields["urn:schemas:mailheader:thread-index"].Value.ToString());
					string strThreadIndex = "";
					for (int i = 0; i < vBytes.Length; i++)
					{
						strThreadIndex += String.Format("{0:X2}", vBytes[i]);
					}
					strThreadID = strThreadIndex;
				}
				catch(Exception)
				{
					System.Diagnostics.Trace.WriteLine("Warning: Thread index decoding error: " + msg.Fields["urn:schemas:mailheader:thread-index"].Value.ToString(), CATEGORY);
					// generate thread id
					string strThreadIndex = "";
					// When decoding fails, 44 random bytes, each from 0 to 254 because Next(255)
					// excludes 255, give an 88-character hex id.
					System.Random rnd = new System.Random();
					for (int i = 0; i < 44; i++)
					{
						strThreadIndex += String.Format("{0:X2}", rnd.Next(255));
					}
					strThreadID = strThreadIndex;
					System.Diagnostics.Trace.WriteLine("Auto-generated thread-id: " + strThreadIndex , CATEGORY);
				}
			}
			else
				strThreadID = "";


			if (msg.Fields["urn:schemas:mailheader:references"].Value!=null)
				reference = msg.Fields["urn:schemas:mailheader:references"].Value.ToString();
			else
				reference = "";

			int ImportanceLevel;
			// The cast expects a boxed int; any other type throws, and get_mails' per-message
			// catch then skips this message.
			if (msg.Fields["urn:schemas:httpmail:importance"].Value!=null)
				ImportanceLevel	= (int)msg.Fields["urn:schemas:httpmail:importance"].Value;
			else
				ImportanceLevel	= 0;

			encrypted = checkencrypted(msg);
			signed = checksigned(msg);

			int noOfAttachments = 0;
			int bodySize = 0;
			// bodySize starts as the size of the whole message stream and is reset to 0 later if
			// no body part can be read.
			ADODB.Stream objStream = msg.GetStream();
			bodySize = objStream.Size;

			// setting mail date
			DateTime mailDate;
			try
			{
				// SqlDateTime throws for dates outside the SQL Server datetime range, for example
				// before 1753; such messages are stamped with the current time.
				mailDate = ( new System.Data.SqlTypes.SqlDateTime
					(msg.SentOn)).Value;
			}
			catch(Exception)
			{
				mailDate = DateTime.Now;
			}

			// get attachments
			ProcessAttachments(msg.BodyPart, attachementList);
			// Attachments are collected before the body, and their count is stored in the Mail
			// row.
			noOfAttachments  = attachementList.Count;
			
			object oRead = null;
			bodytype = 0;

			try
			{
				// The HTML part wins, with type 2. The text part is tried only when no HTML body
				// was read, with type 1. When neither can be read, the type stays 0. Any exception
				// here just leaves bodytype unchanged.
				CDOEXLib.IBodyPart part = msg.HTMLBodyPart;
				ADODB.Stream stm = part.GetDecodedContentStream ();
				stm.Type = ADODB.StreamTypeEnum.adTypeBinary;

				oRead = stm.Read(stm.Size);

				if (oRead!=DBNull.Value)
					bodytype = 2;

				// release references 
				while(Marshal.ReleaseComObject(part) > 0) {}
				while(Marshal.ReleaseComObject(stm) > 0) {}

			}
			catch
			{
			}

			if (bodytype == 0)
			{
				try
				{
					CDOEXLib.IBodyPart part2 =  msg.TextBodyPart;
					ADODB.Stream stm2 = part2.GetDecodedContentStream();
					stm2.Type = ADODB.StreamTypeEnum.adTypeBinary;

					oRead = stm2.Read(stm2.Size);
					if (oRead!=DBNull.Value)
						bodytype = 1;

					// release references
					while(Marshal.ReleaseComObject(part2) > 0) {}
					while(Marshal.ReleaseComObject(stm2) > 0) {}
				}
				catch
				{
				}
			}

			// With no readable body, the row stores null bytes and a body size of 0.
			if (bodytype == 0)
			{
				bodytype = 0;
				oRead = null;
				bodySize = 0;	
				System.Diagnostics.Trace.WriteLine("Warning: Empty body", CATEGORY);
			}

			System.Diagnostics.Trace.WriteLine("Message body is ready. Type=" + bodytype, CATEGORY);

			// The sender and the To and CC addresses are lowercased; the sender is also stored as
			// the logged-from value.
			MailItems.MailRow newRow = ds.Mail.AddMailRow(
				strFrom.ToLower(),  // from
				mailDate, //sent on	
				bodytype,	// body type
				strFrom.ToLower(),	// logged from (same as send from)
				ImportanceLevel,	// email importance level
				bodySize,	// body size
				strSubject,	// subject
				strThreadID,	// thread
				strMessageID,	// message ID
				reference,	// references
				subject,	// original subject
				noOfAttachments,
				(byte[]) oRead,
				strTo.ToLower(), // to
				strCC.ToLower(), // cc
				strHeaders, // internet headers
				encrypted, // is encrypted
				signed //is signed
				);

			System.Diagnostics.Trace.WriteLine("Adding attachments", CATEGORY);
			foreach(attachement att in attachementList)
			{
				object oRead3;
				oRead3 = att.StreamRead;
				// Attachments saved to disk have StreamRead set to null, not DBNull, so they still
				// pass this check and are added with null bytes plus their temp file name.
				if (oRead3 != DBNull.Value)
					ds.Attachments.AddAttachmentsRow(att.filename, att.size ,(byte[])oRead3,false, att.TmpFileName, att.FileAsTmp ,newRow);
				else
					System.Diagnostics.Trace.WriteLine("Warning: Attachment is empty: " + att.filename, CATEGORY);
			}
			attachementList.Clear();
			attachementList = null;
		}
		/// <summary>
		/// Depth-first walk over MIME parts. A part with a file name, or an embedded message, is
		/// taken as one attachment, and its children are not visited; any other part is searched
		/// through its sub-parts.
		/// </summary>
		private void ProcessAttachments(CDOEXLib.IBodyPart part, ArrayList attachementlist )
		{
			string name = part.FileName;
			// is attached email?
			if (name == "" && part.ContentMediaType == "message/rfc822")
			{
				System.Diagnostics.Trace.WriteLine("Attached email found", CATEGORY);
				
				// An embedded message without a file name is named from its subject, so a subject
				// of "Report" gives "Report.eml". If the message cannot be opened, the name is
				// "message.eml".
				CDOEXLib.Message msg = new CDOEXLib.Message(); 
				try
				{
					CDOEXLib.IDataSource source = msg.DataSource;
					source.OpenObject(part,"IBodyPart");
					name = msg.Subject + ".eml";
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Warning: Cannot rpocess attached email. " + ex.Message, CATEGORY);
					name = "message.eml";
				}
				finally
				{
					while(Marshal.ReleaseComObject(msg) > 0) {}
				}
			}

			if ( name != "" )
			{
					System.Diagnostics.Trace.WriteLine("Attachment found: " + name, CATEGORY);

					attachement att = new attachement();
					att.filename = name;
					att.stream = part.GetDecodedContentStream();
					att.size = att.stream.Size;
					
					System.Diagnostics.Trace.WriteLine("content-type: " + part.ContentMediaType, CATEGORY);
					System.Diagnostics.Trace.WriteLine("att size: " + att.size.ToString(), CATEGORY);

					// The limit is 10 * 1024 = 10240 bytes. Smaller attachments are read into
					// memory and their stream is closed; 10240 bytes or more go to a temp file.
					if ( att.size < 10* 1024) 
					{
						System.Diagnostics.Trace.WriteLine("attachment to be processed in memory", CATEGORY);
						att.stream.Type = ADODB.StreamTypeEnum.adTypeBinary;
						att.StreamRead = att.stream.Read(att.size);
						att.stream.Close();
						while(Marshal.ReleaseComObject(att.stream) > 0) {}
						att.stream = null;
						att.TmpFileName = "";
						att.FileAsTmp = false;
						attachementlist.Add(att);
					}
					else
					{
						// too big, save to disk
						System.Diagnostics.Trace.WriteLine("attachment to be processed on disk", CATEGORY);
						// The file-backed path leaves StreamRead null and keeps only the file
						// name, so ProcessMessage stores the path instead of bytes.
						att.StreamRead = null;
						att.TmpFileName = extract_att_to_temp_file(att.stream);
						while(Marshal.ReleaseComObject(att.stream) > 0) {}
						att.stream = null;
						att.FileAsTmp = true;
						attachementlist.Add(att);
					}
					return;
			}
			foreach (CDOEXLib.IBodyPart subpart in part.BodyParts)
			{
				ProcessAttachments(subpart, attachementlist );
			}
		}

		/// <summary>
		/// SaveToFile uses overwrite mode because GetTempFileName has already created the file
		/// empty.
		/// </summary>
		private string extract_att_to_temp_file(ADODB.Stream s)
		{
			string tmp2 = GetTempFileName();
			System.Diagnostics.Trace.WriteLine("saving attachment to: " + tmp2, CATEGORY);
			s.SaveToFile(tmp2, SaveOptionsEnum.adSaveCreateOverWrite);
			return tmp2;
		}
		/// <summary>
		/// Only when the envelope header check matches is outMsg loaded from the embedded message;
		/// otherwise outMsg is left untouched.
		/// </summary>
		private bool IsEnvelopeJournalingMessage(CDOEXLib.Message msg, CDOEXLib.Message outmsg)
		{
			bool ret = is_envelope_msg(msg);
			if (ret == true)
				extract_message(msg, outmsg);
			return ret;
		}

		private bool is_envelope_msg(CDOEXLib.Message msg)
		{
			// The message counts as an envelope report only when this header equals
			// "ExJournalReport" exactly, including case.
			if (msg.Fields["urn:schemas:mailheader:Content-Identifer"].Value!=null)
				if ( msg.Fields["urn:schemas:mailheader:Content-Identifer"].Value.ToString() == "ExJournalReport")
					return true;
			return false;
		}
		/// <summary>
		/// Loads the single attached message into outmsg, then replaces its From and To with the
		/// addresses listed in the envelope body. Returns false, and the caller's outmsg may be
		/// partly loaded, on any failure.
		/// </summary>
		private bool extract_message(CDOEXLib.Message msg, CDOEXLib.Message outmsg)
		{
			try
			{
				// Only a single attachment that is a message is the original message.
				if ( msg.Attachments.Count != 1 || 
					msg.Attachments[1].ContentMediaType != "message/rfc822")
					return false;

				// CDO attachment collections are 1-based, so index 1 is the only attachment.
				CDOEXLib.IBodyPart part = msg.Attachments[1];
				CDOEXLib.IDataSource src = outmsg.DataSource;
				// copy
				src.OpenObject(part,"IBodyPart");

				// extract envelope sender and fix original message sender header
				string sender = "";
				string recipients = "";
				string pattern = @"(?:^Sender:.*smtp:\s*(?<1>\S+)>|(?<=Recipients:[\s\S]*)smtp:\s*(?<2>\S+)>)";
				string body = msg.TextBody;
				Regex r = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
				for ( Match m = r.Match(body); m.Success ; m = m.NextMatch() )
				{ 
					if ( m.Groups[1].Success )
						sender = m.Groups[1].Value;
					if ( m.Groups[2].Success )
						recipients += m.Groups[2].Value + ",";
				}
				// A header is overwritten only when the extracted value is not empty after
				// trimming angle brackets and spaces.
				if ( sender.Trim("<> ".ToCharArray()) != "")
					outmsg.From = sender;
				if ( recipients.Trim("<> ".ToCharArray()) != "")
				{
					// The To header gets the comma-separated envelope list and CC is cleared, so
					// the recipients of the archived row come only from the envelope.
					outmsg.To = recipients;
					outmsg.CC = "";
				}
				// Save writes the changed headers back into outmsg's data source; without it the
				// edits to From, To and CC would not be kept.
				src.Save();
			}
			catch
			{
				System.Diagnostics.Trace.WriteLine("Warning: Envelope processing failed, revert to original", CATEGORY);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Resolves the store URL for one configured folder into m_mbxUrl. It looks in the cache
		/// first, and otherwise resolves a mailbox through its home database and server, or a
		/// public folder through the public folder tree. Any exception is logged and counted by
		/// FailScheme.
		/// </summary>
		private bool get_mbx_url(ArchiveSettings config, int folderIdx)
		{
			System.Diagnostics.Trace.WriteLine("get_mbx_url()", CATEGORY);
			try
			{
				string strUserEmail = config.Folder[folderIdx].FolderAddress;
				m_strUserAlias = "";

				string strADPath = "";

				// get_mbx_data replaces strUserEmail with the store's configured email and sets
				// m_foldertype and strADPath. It returns false when the store is not configured or
				// archiving is off for it.
				if (!get_mbx_data(config.Folder[(folderIdx)].FolderAddress, ref strUserEmail, ref m_foldertype, ref strADPath))
				{
					System.Diagnostics.Trace.WriteLine("Warning: get_mbx_data failed. Store is not supported or archiving is disabled", CATEGORY);
					return false;
				}
				
				// BinarySearch returns a non-negative index only on an exact email match; a
				// negative result means that email is not cached.
				int index = is_email_in_url_cache(strUserEmail);
				if (index >= 0)
				{
					System.Diagnostics.Trace.WriteLine("user '" + strUserEmail + "' in cache", CATEGORY);
					m_mbxUrl = ((mailboxurl)m_urlList[index]).url;
					return true;
				}
				
				DirectorySearcher searcher = new DirectorySearcher();
				DirectoryEntry root2 = new DirectoryEntry("LDAP://RootDSE");
				// get root domain
				String forestPath2 = root2.Properties["rootDomainNamingContext"][0].ToString();
				root2.Path =  "GC://" + forestPath2;

				searcher.SearchRoot = root2;

				if ( m_foldertype == LocationType.ExchangeMBStore )
				{
					System.Diagnostics.Trace.WriteLine("looking up user mailbox: " + strUserEmail, CATEGORY);
					// The email is escaped before being placed in the filter, so characters such
					// as '*' or '(' are matched literally.
					searcher.Filter =  "(&(objectClass=user)(mail=" + EscapeLdapFilterValue(strUserEmail) + "))";
					searcher.PropertiesToLoad.AddRange(new string[3] {"homeMDB", "canonicalName", "mailNickName"});
					SearchResultCollection results = searcher.FindAll();
					if (results != null && results.Count > 0)
					{
						m_strUserAlias = results[0].Properties["mailNickName"][0].ToString();
						// Follows homeMDB to the mailbox database, then msExchOwningServer to the
						// server object, whose cn is the server name used in http URLs.
						DirectoryEntry mdbPath = new DirectoryEntry("LDAP://" + results[0].Properties["homeMDB"][0].ToString());
						Object owningServerPath = mdbPath.Properties["msExchOwningServer"][0].ToString();
						DirectoryEntry serverPath = new DirectoryEntry("LDAP://" + owningServerPath);
						String owningServer   = serverPath.Properties["cn"][0].ToString();
						serverPath.Dispose();
						mdbPath.Dispose();

						System.Diagnostics.Trace.WriteLine("owningserver=" + owningServer, CATEGORY);

						String ncUrl;
						string userDomain = get_domain_from_email(strUserEmail);
						System.Diagnostics.Trace.WriteLine("User domain: " + userDomain, CATEGORY);
						// The URL base depends on the current scheme: the file scheme uses the
						// email domain and the http scheme uses the server name.
						ncUrl = GetUserNC(owningServer, userDomain);
						
						m_mbxUrl = ncUrl + m_strUserAlias + "/";

						System.Diagnostics.Trace.WriteLine("mbx_url:" + m_mbxUrl, CATEGORY);

						mailboxurl murl = new mailboxurl();
						murl.email = strUserEmail;
						murl.url = m_mbxUrl;
						// Sorting right after Add keeps the list ordered for the next
						// BinarySearch.
						m_urlList.Add(murl);
						m_urlList.Sort(new mailboxurlcmp());
						
						results.Dispose();
						searcher.Dispose();
						root2.Dispose();
						return true;
					}
					// No matching user: the method falls through to its final return false without
					// logging a warning.
					if (results != null)
						results.Dispose();
					searcher.Dispose();
					root2.Dispose();
				}
				else if ( m_foldertype == LocationType.ExchangeGroup)
				{
					System.Diagnostics.Trace.WriteLine("Groups not supported", CATEGORY);
					return false;
				}
				else if ( m_foldertype == LocationType.ExchangePFStore )
				{
					string url = "";
					System.Diagnostics.Trace.WriteLine("looking up public folder: " + strUserEmail, CATEGORY);
					System.Diagnostics.Trace.WriteLine("path: " + strADPath, CATEGORY);
					DirectoryEntry pf = null;
					try
					{
						// The public folder's directory object comes from the AD path stored with
						// its configured location.
						pf = new DirectoryEntry("GC://" + strADPath);
					}
					catch 
					{
					}
					if ( pf != null  )
					{
						System.Diagnostics.Trace.WriteLine("Found public folder", CATEGORY);
						m_strUserAlias =  pf.Properties["mailNickName"][0].ToString();
						System.Diagnostics.Trace.WriteLine("UserAlias: " + m_strUserAlias, CATEGORY);
						System.Diagnostics.Trace.WriteLine("homeMDB: " + pf.Properties["homeMDB"][0].ToString(), CATEGORY);
						DirectoryEntry publicStorePath = new DirectoryEntry("GC://" + pf.Properties["homeMDB"][0].ToString());
						string publicTree = publicStorePath.Properties["cn"][0].ToString();
						publicStorePath.Dispose();
						System.Diagnostics.Trace.WriteLine("public root: " + publicTree, CATEGORY);
						string userDomain = get_domain_from_email(strUserEmail);
						// Searches the folder tree for a folder whose public-folder email equals
						// strUserEmail and returns its permanent URL.
						if (!find_publicfolderurl(strUserEmail , publicTree,  userDomain, ref url))
						{
							System.Diagnostics.Trace.WriteLine(strUserEmail + " folder not found", CATEGORY);
							pf.Dispose();
							root2.Dispose();
							return false;
						}
						m_mbxUrl = url;

						mailboxurl murl = new mailboxurl();
						murl.email = strUserEmail;
						murl.url = m_mbxUrl;
						m_urlList.Add(murl);
						m_urlList.Sort(new mailboxurlcmp());

						pf.Dispose();
						root2.Dispose();
						return true;
					}
					else
					{
						System.Diagnostics.Trace.WriteLine(strUserEmail + " not found", CATEGORY);
						root2.Dispose();
						return false;
					}
				}
				else
					return false;
				
			}
			catch(Exception ex)
			{
				// Directory and lookup errors are logged as ErrorOpenStore and counted toward
				// switching the URL scheme.
				System.Diagnostics.Trace.WriteLine("Error: " + ex.ToString(), CATEGORY);
				LogWarning(RegisteredEvents.ErrorOpenStore , ex.Message );
				FailScheme();
				return false;
			}

			return false;
		}

		/// <summary>
		/// Escapes the characters that are special in LDAP search filters as a backslash plus two
		/// hex digits, so "a*b(c)" becomes "a\2ab\28c\29". Null is returned unchanged.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (value == null)
				return value;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\5c"); break;
					case '*': sb.Append("\\2a"); break;
					case '(': sb.Append("\\28"); break;
					case ')': sb.Append("\\29"); break;
					case '\0': sb.Append("\\00"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns the cache index on an exact match and a negative number otherwise.
		/// </summary>
		private int is_email_in_url_cache(string stringEmail)
		{
			mailboxurl m = new mailboxurl();
			m.email = stringEmail;
			int r = m_urlList.BinarySearch(m, new mailboxurlcmp());
			return r;
		}

		public class mailboxurlcmp : IComparer
		{
			public int Compare(object x, object y)
			{
				// The comparison is case-sensitive, so the same address in different case gives
				// separate cache entries; sorting and searching must both use this comparer.
				return((mailboxurl)x).email.CompareTo(((mailboxurl)y).email);
			}

		}

		/// <summary>
		/// One cache entry, pairing a resolved store URL with the email it was looked up for.
		/// </summary>
		public struct mailboxurl
		{
			public string url;
			public string email;
		}

		/// <summary>
		/// Holds one collected attachment. Either StreamRead holds its bytes and FileAsTmp is
		/// false, or TmpFileName names a file holding them and FileAsTmp is true; stream is set
		/// only while the content is being read.
		/// </summary>
		public struct attachement
		{
			public string filename;
			public int size;
			public ADODB.Stream stream;
			public object StreamRead;
			public string TmpFileName;
			public bool FileAsTmp;
		}

		private string get_domain_from_email(string strEmail)
		{
			string pattern = "@";
			char[] splitter = pattern.ToCharArray();
			string[] result;
			result = strEmail.Split(splitter);
			if (result.Length != 2)
				return "";
			return result[1];
		}

		/// <summary>
		/// Reads the message stream line by line until the first empty line, which ends the header
		/// block, and joins the lines with CRLF.
		/// </summary>
		private string get_internet_headers(CDOEXLib.IMessage msg)
		{
			string str = "";
			ADODB.Stream objStream = msg.GetStream();
			objStream.Type = StreamTypeEnum.adTypeText;
			string line;
			// -2 is ADO's line-reading mode. The empty string also returned at the end of the
			// stream ends the loop.
			while ((line = objStream.ReadText(-2)) != "")
			{
				str+=line;
				str+="\r\n";
			}
			while(Marshal.ReleaseComObject(objStream) > 0) {}
			return str;
		}

		/// <summary>
		/// Depth-first search below strRoot for a folder whose public-folder email equals strEmail
		/// exactly. On a match, strUrl gets its permanent URL. Each subfolder is searched through a
		/// new connection that is disposed after its search.
		/// </summary>
		private bool find_public_folder2(OleDbConnection con, string strEmail, string strRoot, ref string strUrl)
		{
			string strQuery;
			strQuery = "select * from SCOPE('shallow traversal of \"";
			strQuery += strRoot;
			strQuery += "\"') where \"DAV:isfolder\"=true";
			
			System.Diagnostics.Trace.WriteLine("find_public_folder2: " + strQuery, CATEGORY);
			OleDbCommand cmd2;
			OleDbDataReader reader;
			cmd2 = new OleDbCommand(strQuery, con);
			// Every subfolder at this level is checked, and searched below when it has subfolders.
			reader = cmd2.ExecuteReader();
			while(reader.Read())
			{
				for(int i = 0; i < reader.FieldCount; i++)
				{
					System.Diagnostics.Trace.WriteLine("fpf2: " + reader.GetName(i) + ":" + reader[i], CATEGORY);
				}
				object fldemail;
				// Folders without a public-folder email have DBNull here and are only searched
				// further down.
				fldemail = reader["http://schemas.microsoft.com/exchange/publicfolderemailaddress"];
				if ( fldemail != DBNull.Value)
					if ( strEmail == fldemail.ToString())
					{
						System.Diagnostics.Trace.WriteLine("find_public_folder2: folder located", CATEGORY);
						strUrl = reader["http://schemas.microsoft.com/exchange/permanenturl"].ToString();
						reader.Close();
						cmd2.Dispose();
						cmd2 = null;
						reader = null;
						return true;
					}
					
				// The cast expects DAV:hassubs to be a boolean; a DBNull value would throw to the
				// caller.
				bool hassubs = (bool) reader["DAV:hassubs"];
				if (hassubs)
				{
					// Create and open OleDbConnection object
					string strConn;
					strConn = "Provider=Exoledb.DataSource;Mode=Read;User ID=\"\";Data Source=" + strRoot + ";";
					OleDbConnection conn = new OleDbConnection(strConn); 
					conn.Open();

					// A child path is built from the display name, so root "R" and child "Sales"
					// give "R/Sales".
					string newfolder = strRoot + "/" + reader["DAV:displayname"].ToString();
					bool ret = find_public_folder2(conn, strEmail, newfolder, ref strUrl );
					conn.Dispose();
					conn = null;
					if ( ret )
					{
						reader.Close();
						reader = null;
						cmd2.Dispose();
						cmd2 = null;
						return true;
					}
				}
			}
			reader.Close();
			cmd2.Dispose();
			cmd2 = null;
			reader = null ;
			return false;
		}
		/// <summary>
		/// Looks up the configured locations and takes the first store whose name equals mbxstore
		/// and has archiving enabled. Returns false when there is none, leaving the ref values
		/// unchanged.
		/// </summary>
		private bool get_mbx_data(string mbxstore, ref string strEmail, ref int iFolderType, ref string strADPath)
		{
			LANDETRO.Journaling.ADRemoting.Exchange ex = new LANDETRO.Journaling.ADRemoting.Exchange();
			ArrayList ar = ex.GetConfiguredLocations();
			foreach ( LANDETRO.Journaling.ADRemoting.ExchangeStore st in ar )
			{
				if ( st.StoreName == mbxstore && st.IsArchiving == true )
				{
					strEmail = st.Email;
					iFolderType = st.LocationType;
					strADPath = st.ADPath;
					ex = null;
					ar = null;
					return true;
				}
			}
			ex = null;
			ar = null;
			return false;
		}

		private bool find_publicfolderurl(string strEmail, string strPublicFolderTreeName, string strDomain, ref string strUrl)
		{
			string strConn;
			string strDataSource;
			
			// The tree name is turned into a scheme-specific root URL; with the http scheme the
			// tree name is not used.
			strPublicFolderTreeName = GetPublicFolderNC(strDomain, strPublicFolderTreeName);

			strDataSource = strPublicFolderTreeName;
			
			strConn = "Provider=Exoledb.DataSource;Mode=Read;User ID=\"\";Data Source=" + strDataSource + ";";

			System.Diagnostics.Trace.WriteLine("connectionstring: " + strConn, CATEGORY);
			OleDbConnection conn = new OleDbConnection(strConn); 
			conn.Open();

			bool ret = find_public_folder2(conn, strEmail, strDataSource, ref strUrl);

			conn.Dispose();
			conn = null;
			
			return ret;
		}
		#region IMailboxConnector Members

		/// <summary>
		/// Also used as the source name for every exception reported through LogWarning.
		/// </summary>
		public string GetPluginName()
		{
			return "Exchprovider";
		}

		#endregion
		/// <summary>
		/// Get inbox folder url for current public mailbox
		/// </summary>
		private bool get_inbox_url(string strRoot, out string strInbox)
		{
			// Reads the httpmail:inbox property of strRoot through ExOLEDB. The connection is
			// opened on m_mbxUrl, so strRoot is expected to be that same mailbox. Failures are
			// logged and return false with strInbox empty.
			strInbox = "";
			bool bResult = false;
			string strCon = "Provider=Exoledb.DataSource;Mode=Read;User ID=\"\";Data Source=" + m_mbxUrl + ";";
			string strReq = "SELECT \"urn:schemas:httpmail:inbox\" from \"" + strRoot + "\"";

			System.Diagnostics.Trace.WriteLine("Opening connection" + strCon, CATEGORY);
			OleDbConnection cxn = null;
			OleDbCommand cmd = null;
			try
			{
				cxn = new OleDbConnection(strCon);
				cmd = new OleDbCommand(strReq, cxn);
				//Open connection
				cxn.Open();
				System.Diagnostics.Trace.WriteLine("[1] opened connection", CATEGORY);
				System.Diagnostics.Trace.WriteLine("[1] executing: " + strReq, CATEGORY);

				OleDbDataReader loitemlocation;
				// SingleRow is enough because the query addresses one item; its first column is
				// the inbox URL.
				loitemlocation = cmd.ExecuteReader(CommandBehavior.SingleRow );
				if (loitemlocation.Read())
				{
					strInbox = loitemlocation.GetValue(0).ToString();
					// strInbox now contains the protected inbox address for the public mailbox
					bResult = true;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: Failed to get inbox url", CATEGORY);
					LogWarning(RegisteredEvents.ErrorOpenStore, "");
					bResult =	false;
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: Failed to get inbox url, message:" + ex.Message, CATEGORY);
				LogWarning(RegisteredEvents.ErrorOpenStore, ex.Message);
				bResult =	false;
			}
			finally
			{
				if (cmd != null)
				{
					cmd.Dispose();
				}
				if (cxn != null)
				{
					cxn.Dispose();
				}
			}

			return bResult;
		}


		/// <summary>
		/// Builds the message from the localized format for eventID and reports it to the host as
		/// an ApplicationException.
		/// </summary>
		protected void LogWarning(RegisteredEvents eventID, string strInfo)
		{
			string tmp = "{0}";
			switch(eventID)
			{
				case RegisteredEvents.ErrorOpenStore:
					tmp = this.simpleStrings1.GetString ("Error.OpenStore");
					break;
				case RegisteredEvents.ErrorOpenMessage :
					tmp = this.simpleStrings1.GetString ("Error.OpenMessage");
					break;
				case RegisteredEvents.ErrorArchive:
					tmp = this.simpleStrings1.GetString ("Error.Archive");
					break;
			}
 
			// Unknown ids keep "{0}", so the message is just strInfo. A localized string with
			// placeholders other than {0} makes string.Format throw.
			string strMessage = string.Format(tmp, strInfo);
			m_hsParent.LogException (GetPluginName(), new ApplicationException(strMessage));
		}
		/// <summary>
		/// Looks only at the top-level content type, ignoring case; encrypted parts nested deeper
		/// are not detected.
		/// </summary>
		protected bool checkencrypted(CDOEXLib.Message msg)
		{
			if ( msg.BodyPart.ContentMediaType.ToLower() == "application/pkcs7-mime" ||
				msg.BodyPart.ContentMediaType.ToLower() == "application/x-pkcs7-mime")
			{
				System.Diagnostics.Trace.WriteLine("Message is encrypted: " + 
					msg.BodyPart.ContentMediaType, CATEGORY);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Only a top-level multipart/signed type counts as signed; other signature formats return
		/// false.
		/// </summary>
		protected bool checksigned(CDOEXLib.Message msg)
		{
			if ( msg.BodyPart.ContentMediaType.ToLower() == "multipart/signed")
			{
				System.Diagnostics.Trace.WriteLine("Message is signed", CATEGORY);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reserves the first free name ~ma0.tmp, ~ma1.tmp and so on in the TempPath setting by
		/// creating it empty; if ~ma0 and ~ma1 exist, ~ma2.tmp is returned. A missing folder or a
		/// failed create falls back to the system temp file.
		/// </summary>
		protected string GetTempFileName()
		{
			string tmpPath = System.Configuration.ConfigurationSettings.AppSettings["TempPath"];
			if (Directory.Exists(tmpPath))
			{
				for(int i=0;;i++)
				{
					if(File.Exists(tmpPath + "\\~ma" + (i) + ".tmp"))
						continue;

					try
					{
						// Creating and closing the file reserves the name, so a later call does
						// not pick it again.
						File.Create(tmpPath + "\\~ma" + (i) + ".tmp").Close();
						string strRet = tmpPath + "\\~ma" + (i) + ".tmp";
						return strRet;
					}
					catch
					{
						break;
					}
				}
			}

			System.Diagnostics.Trace.WriteLine("Warning: using default temp", CATEGORY);
			return Path.GetTempFileName();

		}

		/// <summary>
		/// Both fields are static, so the scheme and the failure count are shared by every instance
		/// in the process.
		/// </summary>
		private static bool _usehttp = false;
		private static int _fails = 0;

		/// <summary>
		/// Each counted failure increments _fails. On the fifth one, the scheme flips and the count
		/// restarts, and only URLs built after the flip use the new scheme.
		/// </summary>
		private void FailScheme()
		{
			if ((++_fails) >= _maxfails)
			{
				_usehttp = _usehttp == true ? false : true;
				_fails = 0;
				System.Diagnostics.Trace.WriteLine("Warning. Sheme retry limit reached. Switching, use http = " + _usehttp, CATEGORY);
			}
		}
		/// <summary>
		/// The file scheme ignores Server and the http scheme ignores Domain; both URLs end with
		/// '/', ready for the alias to be appended.
		/// </summary>
		private string GetUserNC(string Server, string Domain)
		{
			string ncUrl;
			
			if ( _usehttp == false )
			{
				ncUrl = "file://./backofficestorage/" + Domain + "/MBX/" ;
			}
			else
			{
				ncUrl = "http://" + Server + "/exchange/" ;
			}
			return ncUrl;
		}

		/// <summary>
		/// With http, the root is always the local machine's "public" path, whatever the domain or
		/// tree.
		/// </summary>
		private string GetPublicFolderNC(string Domain, string PublicFolderTreeName)
		{
			string ncUrl;
			if ( _usehttp == false)
				ncUrl = "file://./backofficestorage/" + Domain + "/" + PublicFolderTreeName;
			else
				ncUrl = "http://" + System.Environment.MachineName + "/" + "public";
			return ncUrl;
		}

		static exchdb()
		{
			if ( System.Configuration.ConfigurationSettings.AppSettings["UseFileStoreURL"] != null && System.Configuration.ConfigurationSettings.AppSettings["UseFileStoreURL"].ToString() == "true")
			{
				_usehttp = false;
				System.Diagnostics.Trace.WriteLine("Using file:// scheme", CATEGORY);
			}
			else
			{
				_usehttp = true;
				System.Diagnostics.Trace.WriteLine("Using http:// scheme", CATEGORY);
			}
			_fails = 0;

		}
	}
}
