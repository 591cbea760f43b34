/*
 * Three administration user controls edit parts of the archive settings and let the host page load
 * and save them. The Exceptions and Exchange controls implement IAdminPageData: InitPage copies
 * the relevant tables out of the shared ArchiveSettings dataset into a private dataset, and
 * SavePage clears the matching table in the shared dataset and merges the edited copy back.
 * Between postbacks each control keeps its working copy as dataset XML in ViewState and rebuilds
 * the dataset from it before any change. FileBrowse shows the server's drives and folders as a
 * lazily expanded tree and raises FileSelected when a file node is picked.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Journaling.Localization;
using System.Data;
using LANDETRO.Journaling.ASPNET.Code;
using LANDETRO.Journaling.Settings;
using LANDETRO.Journaling.ADRemoting;

namespace LANDETRO.Journaling.ASPNET.Administration.UserControls
{
	/// <summary>
	/// Edits the list of exception e-mail addresses and the flag that enables them, held in the
	/// Exception and Exceptions tables of the private dataset DS.
	/// </summary>
	public class Exceptions : System.Web.UI.UserControl, IAdminPageData
	{
		protected System.Web.UI.WebControls.Button butAddException;
		protected System.Web.UI.WebControls.TextBox txtAddress;
		protected System.Web.UI.WebControls.DataGrid lstExceptions;
		/// <summary>
		/// Sorted view over DS.Exception that feeds the grid; Refresh points it at the current DS
		/// again, because FillDataSet replaces DS with a new instance.
		/// </summary>
		protected System.Data.DataView ExceptionsView;
		protected LANDETRO.Journaling.Settings.ArchiveSettings DS;
		protected System.Web.UI.WebControls.Panel groupExceptions;
		protected System.Web.UI.WebControls.Label txtError;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtHeading;
		protected System.Web.UI.WebControls.Label txtNewAddress;
		protected System.Web.UI.WebControls.CheckBox checkExceptions;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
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
			this.DS = new LANDETRO.Journaling.Settings.ArchiveSettings();
			this.ExceptionsView = new System.Data.DataView();
			((System.ComponentModel.ISupportInitialize)(this.DS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ExceptionsView)).BeginInit();
			this.checkExceptions.CheckedChanged += new System.EventHandler(this.checkExceptions_CheckedChanged);
			this.butAddException.Click += new System.EventHandler(this.butAddException_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			// 
			// DS
			// 
			this.DS.DataSetName = "ArchiveSettings";
			this.DS.Locale = new System.Globalization.CultureInfo("en-US");

			// 
			// ExceptionsView
			// 
			this.ExceptionsView.Table = this.DS.Exception;
			this.lstExceptions.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.lstExceptions_DeleteCommand);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.DS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ExceptionsView)).EndInit();

		}
		#endregion



		#region IAdminPageData Members

		private event RequestSaveDelegate requestSave;
		/// <summary>
		/// Explicit accessors serialize subscription under a lock on the control; this control
		/// never raises the event.
		/// </summary>
		public event RequestSaveDelegate RequestSave
		{
			add
			{
				lock(this){requestSave += value;}
			}
			remove
			{
				lock(this){ requestSave -= value;}
			}
		}

		public void InitPage(ArchiveSettings ArchiveDS, DLESettings DleDS)
		{
			//must fill exceptions table from the main config datatable
			DS.Merge(ArchiveDS.Exceptions);
			// Only these two tables are copied, so the XML written next holds only the exception
			// data.
			DS.Merge(ArchiveDS.Exception);
			this.ViewState["Exceptions"] = DS.GetXml();

			// Assumes the Exceptions table has at least one row; row 0 carries the enable flag and
			// is the parent of every address row.
			this.checkExceptions.Checked = DS.Exceptions[0].EnableExceptions;
			// Called directly so the panel's visibility matches the loaded flag; the handler
			// ignores both arguments, so nulls are fine.
			checkExceptions_CheckedChanged(null, null);

			Refresh();
		}

		public void SavePage(ArchiveSettings ArchiveDS, DLESettings DleDS)
		{
			//must save changes to main settings data table
			FillDataSet();
			// Reloading from ViewState first means the flag is written onto the latest copy, which
			// already holds every add and delete from earlier postbacks.
			DS.Exceptions[0].EnableExceptions = checkExceptions.Checked;
			DS.AcceptChanges();
			//clear before merge
			ArchiveDS.Exception.Clear();
			ArchiveDS.Merge(DS);
		}

		public void DisplayPage()
		{
		}

		public bool ValidatePage()
		{
			return true;
		}
		#endregion

		private void Refresh()
		{
			ExceptionsView.Table = DS.Exception;
			lstExceptions.DataSource = ExceptionsView;
			ExceptionsView.Sort = "Address";
			lstExceptions.DataBind();
		}

		private void FillDataSet()
		{
			// With no saved XML, DS stays as it is, which after InitializeComponent is an empty
			// dataset.
			if(ViewState["Exceptions"] != null)
			{
				DS = new LANDETRO.Journaling.Settings.ArchiveSettings();
				DS.ReadXml(new System.IO.StringReader(ViewState["Exceptions"].ToString()));
			}
		}

		private void butAddException_Click(object sender, System.EventArgs e)
		{
			FillDataSet();
			
			// An empty address is ignored without showing any error.
			if(txtAddress.Text == "")
			{
				return;
			}

			LANDETRO.Journaling.Regex.EmailAddress regAddress = new LANDETRO.Journaling.Regex.EmailAddress(txtAddress.Text);
			// Besides passing validation, the address must read exactly as local part, "@" and
			// domain, so any input that the parser accepts but would reassemble differently is
			// rejected.
			if(!regAddress.IsValid || regAddress.LocalPart + "@" + regAddress.Domain != txtAddress.Text)
			{
				txtError.Visible = true;
				txtError.Text = string.Format(StringsProvider1.GetString(this.txtError, "FORMAT"), StringsProvider1.GetString(this.txtError, "Invalid"));
				return;
			}

			// FindByAddress is used as the duplicate check; an address already in the list
			// produces the "Exists" message, and the list is left unchanged.
			LANDETRO.Journaling.Settings.ArchiveSettings.ExceptionRow ExceptAddressRow = DS.Exception.FindByAddress(txtAddress.Text);

			if(ExceptAddressRow != null)
			{
				txtError.Visible = true;
				txtError.Text = string.Format(StringsProvider1.GetString(this.txtError, "FORMAT"), StringsProvider1.GetString(this.txtError, "Exists"));
				return;
			}

			LANDETRO.Journaling.Settings.ArchiveSettings.ExceptionRow NewExceptRow = DS.Exception.NewExceptionRow();
			NewExceptRow.Address = txtAddress.Text;
			// Links the new address to the single Exceptions parent row, so each address belongs
			// to that row.
			NewExceptRow.ExceptionsRow = DS.Exceptions[0];
			DS.Exception.AddExceptionRow(NewExceptRow);
			// Commits the add before serializing; the XML in ViewState is then the new baseline
			// for the next postback.
			DS.AcceptChanges();
			ViewState["Exceptions"] = DS.GetXml();
			txtAddress.Text = "";
			Refresh();
		}

		private void lstExceptions_DeleteCommand(object source, DataGridCommandEventArgs e)
		{
			FillDataSet();
			// The grid's stored key for the clicked row names the address to remove; if that
			// address is no longer in the reloaded copy, nothing is deleted.
			string strDelete = lstExceptions.DataKeys[e.Item.ItemIndex].ToString();
			LANDETRO.Journaling.Settings.ArchiveSettings.ExceptionRow DeleteAddress = DS.Exception.FindByAddress(strDelete);
			if(DeleteAddress != null)
				DeleteAddress.Delete();
			// Delete only marks the row; accepting changes removes it, so the XML written next
			// leaves it out.
			DS.AcceptChanges();
			ViewState["Exceptions"] = DS.GetXml();
			Refresh();
		}

		private void checkExceptions_CheckedChanged(object sender, System.EventArgs e)
		{
			groupExceptions.Visible = checkExceptions.Checked;
		}
	}

	/// <summary>
	/// Lists the mail stores found by the AD helper and lets the user switch monitoring on or off
	/// for each store, recording monitored stores as rows of the Folder table.
	/// </summary>
	public class Exchange : System.Web.UI.UserControl, IAdminPageData
	{
		/// <summary>
		/// Store list cached for the life of one control instance, so Refresh and every
		/// IsStoreSupported call during data binding share one lookup.
		/// </summary>
		protected ArrayList arStores = null;
		/// <summary>
		/// Null until InitPage creates it or FillDataSet rebuilds it from ViewState; readers call
		/// FillDataSet lazily when it is null.
		/// </summary>
		protected ArchiveSettings DS = null;
		protected System.Web.UI.WebControls.DropDownList lstFolders;
		protected System.Web.UI.WebControls.Button butAddFolder;
		protected System.Web.UI.WebControls.DataGrid lstRcpts;
		protected System.Web.UI.WebControls.Label txtError;
		protected System.Web.UI.WebControls.Label txtNewStore;
		protected System.Web.UI.WebControls.Label txtHeading;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
 
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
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
			this.lstRcpts.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.lstRcpts_ItemCommand);
			this.lstRcpts.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.lstRcpts_ItemDataBound);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#region IAdminPageData Members

		private event RequestSaveDelegate requestSave;
		public event RequestSaveDelegate RequestSave
		{
			add
			{
				lock(this){requestSave += value;}
			}
			remove
			{
				lock(this){ requestSave -= value;}
			}
		}

		public void InitPage(ArchiveSettings ArchiveDS, LANDETRO.Journaling.Settings.DLESettings DleDS)
		{
			//must fill folders table from the main settings data table
			DS = new ArchiveSettings();
			DS.Merge(ArchiveDS.Folder);

			ViewState["Folders"] = DS.GetXml();
			
			Refresh();
		}

		public void SavePage(ArchiveSettings ArchiveDS, LANDETRO.Journaling.Settings.DLESettings DleDS)
		{
			if(DS==null) FillDataSet();
			//must save changes to main settings data table
			ArchiveDS.Folder.Clear();
			ArchiveDS.Merge(DS);
		}

		public bool ValidatePage()
		{
			return true;
		}
		#endregion

		private void Refresh()
		{
			LANDETRO.Journaling.ASPNET.Code.AD ad;
			if (arStores == null)
			{
				ad = new LANDETRO.Journaling.ASPNET.Code.AD(Page.User.Identity, string.Empty, Cache);
				Trace.Write("AD", "GetConfiguredLocations");
				arStores = ad.GetConfiguredLocations();
			}
			lstRcpts.DataSource = arStores;
			lstRcpts.DataBind();
		}

		/// <summary>
		/// A store counts as monitored when a Folder row has its name as FolderAddress.
		/// </summary>
		protected bool IsStoreMonitored(String strStore)
		{
			//check if it is monitored
			if(DS==null) FillDataSet();
			return DS.Folder.FindByFolderAddress(strStore)!=null;
		}

		/// <summary>
		/// Returns true only for the first store with a matching name that is on the local server
		/// and is a mailbox or public folder store; no match, a remote store or any other location
		/// type returns false.
		/// </summary>
		protected bool IsStoreSupported(String strStore)
		{
			LANDETRO.Journaling.ASPNET.Code.AD ad;
			if (arStores == null)
			{
				ad = new LANDETRO.Journaling.ASPNET.Code.AD(Page.User.Identity, string.Empty, Cache);
				Trace.Write("AD", "GetConfiguredLocations");
				arStores = ad.GetConfiguredLocations();
				Trace.Write("AD", string.Format("GetConfiguredLocations: Locations found:{0}",arStores.Count));
			}

			foreach(ExchangeStore stor in  arStores)
			{
				if(stor.StoreName == strStore)
				{
					if(!stor.IsLocalServer)
					{
						Trace.Write("AD", "GetConfiguredLocations:" + stor.StoreName + " is not local. Servername:" + stor.ServerName);
						return false;
					}
					switch(stor.LocationType)
					{
						case LocationType.ExchangeMBStore:
						case LocationType.ExchangePFStore:
							return true;
						default:
							return false;
					}
				}
			}
			return false;
		}

		private void FillDataSet()
		{
			if(this.ViewState["Folders"] != null)
			{
				 DS = new ArchiveSettings();
				 DS.ReadXml(new System.IO.StringReader(ViewState["Folders"].ToString()));
			}
		}
		
		public void DisplayPage()
		{
			Refresh();
		}

		/// <summary>
		/// "Monitor" toggles one store and saves right away; "Refresh" reloads the store list.
		/// </summary>
		private void lstRcpts_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			if(e.CommandName == "Monitor")
			{
				LinkButton button = (LinkButton) e.Item.FindControl("butMonitor");
				if(button == null)
				{
					//this should never occur
					return;
				}

				// Rows are identified by the grid's data key, which IsStoreMonitored and
				// IsStoreSupported compare with store names.
				string strStore = lstRcpts.DataKeys[e.Item.ItemIndex].ToString();
				
				// IsStoreMonitored also makes sure DS is loaded before the Folder table is used
				// below.
				if(IsStoreMonitored(strStore))
				{
					DS.Folder.FindByFolderAddress(strStore).Delete();
				}
				else
				{
					LANDETRO.Journaling.Settings.ArchiveSettings.FolderRow drRep = DS.Folder.NewFolderRow();
					drRep.FolderAddress = strStore;
					DS.Folder.AddFolderRow(drRep);
				}

				DS.AcceptChanges();
				ViewState["Folders"] = DS.GetXml();
				Refresh();

				// The change is saved immediately through the subscriber; if that save reports
				// failure, the same toggle is applied again to undo it, the ViewState copy is
				// rewritten to match and the grid is bound again.
				if(requestSave != null)
				{
					// With several subscribers on the multicast delegate, only the last one's
					// return value decides whether the toggle is undone.
					if(!requestSave())
					{
						//restore previous state!
						if(IsStoreMonitored(strStore))
						{
							DS.Folder.FindByFolderAddress(strStore).Delete();
						}
						else
						{
							LANDETRO.Journaling.Settings.ArchiveSettings.FolderRow drRep = DS.Folder.NewFolderRow();
							drRep.FolderAddress = strStore;
							DS.Folder.AddFolderRow(drRep);
						}

						DS.AcceptChanges();
						ViewState["Folders"] = DS.GetXml();
						Refresh();
					}
				}

			}
			if(e.CommandName == "Refresh")
			{
				// Removes the per-user cache entry and clears the field copy, so Refresh asks the
				// AD helper for the locations again.
				Cache.Remove("AD_GCLs_" + Page.User.Identity.Name);
				arStores = null;
				Refresh();
			}
		}

		private void lstRcpts_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			// Header, footer and other row types have no monitor button and are skipped.
			if(e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				LinkButton button = (LinkButton) e.Item.FindControl("butMonitor");
				if(button == null)
				{	
					//this should never occur
					return;
				}

				// Check for local store
				if(lstRcpts.DataKeys[e.Item.ItemIndex]== null || !IsStoreSupported(lstRcpts.DataKeys[e.Item.ItemIndex].ToString()))
				{
					// Not supported
					button.Text = StringsProvider1.GetString(button, "NA");
					// Unsupported stores get a disabled "NA" button, and the monitor status is not
					// looked up for them.
					button.Enabled = false;
					return;
				}
				else
				{
					// enable button
					button.Enabled = true;
				}

				// Get Monitor status
				if(IsStoreMonitored(lstRcpts.DataKeys[e.Item.ItemIndex].ToString()))
				{
					// The label names the action a click would perform: "Stop" for a monitored
					// store, "Start" otherwise.
					button.Text = StringsProvider1.GetString(button, "Stop");
				}
				else
				{
					button.Text = StringsProvider1.GetString(button, "Start");
				}
			}
		}
	}

	/// <summary>
	/// Tree of the server's drives, folders and files; each node's key holds its full path, and the
	/// computer node's key is empty.
	/// </summary>
	public class FileBrowse : System.Web.UI.UserControl
	{
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected LANDETRO.WebComponents.aspnetTREE.TreeView tvFiles;
		/// <summary>
		/// Handler signature for FileSelected; strPath is the full path of the chosen file.
		/// </summary>
		public delegate void TreeClickHandler(object sender, string strPath);
		private TreeClickHandler fileSelected;

		#region Web Form Designer generated code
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
			this.tvFiles.SelectedNodeChanged += new System.EventHandler(this.tvFiles_SelectedNodeChanged);
			this.tvFiles.TreeNodeExpanded += new System.EventHandler(this.tvFiles_TreeNodeExpanded);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion


		#region TreeEvent 

		public event TreeClickHandler FileSelected
		{
			add
			{
				lock(this){fileSelected += value;}
			}
			remove
			{
				lock(this){fileSelected -= value;}
			}
		}

		private void OnFileSelected(string strPath)
		{
			if(fileSelected != null)
			{
				fileSelected(this, strPath);
			}
		}
		
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The tree is built only on the first request, and any failure while reading drives is
			// swallowed, leaving the tree as far as it got.
			if(!IsPostBack)
			{
				try
				{
					// Get the array of drives.
					// Iterate and create a node for logical drives
					string strComputer = StringsProvider1.GetString(null, "LocalMachine");
					LANDETRO.WebComponents.aspnetTREE.TreeNode tnComputer = tvFiles.AddNode(strComputer + " (" + System.Environment.MachineName + ")", "", false, "computer.gif");
					string[] strDrives; 
					strDrives = System.IO.Directory.GetLogicalDrives();

					foreach (string strRoot in strDrives) 
					{
						PopulateDriveTree(tnComputer, strRoot);
					}
					tnComputer.Expand();
				}
				catch {}
			}
			// Binding runs on every request, including postbacks.
			tvFiles.DataBind();
		}
		private void PopulateDriveTree(LANDETRO.WebComponents.aspnetTREE.TreeNode tnParent, string strRoot)
		{
			string strLtr = StringsProvider1.GetString(null, "Drive");
			LANDETRO.WebComponents.aspnetTREE.TreeNode tnNew = tnParent.AddNode(strLtr + " " + strRoot, strRoot, false, "drive.gif");
			// The "." child is a placeholder that makes the drive show as expandable; expanding
			// the node replaces it with the real entries.
			tnNew.AddNode(".", ".");
		}

		private void BuildBranch(LANDETRO.WebComponents.aspnetTREE.TreeNode tnParent, string strDir)
		{
			try 
			{
				//get directories and files inside the current item
				string[] strDirs; 
				// Reading a folder can fail, for example on a drive that isn't ready or access is
				// denied; the empty catch then leaves the node with no children.
				strDirs = System.IO.Directory.GetFileSystemEntries(strDir);

				LANDETRO.WebComponents.aspnetTREE.TreeNode tnNew;
				System.IO.FileInfo fiBuff;
				foreach (string strItem in strDirs) 
				{
					fiBuff = new System.IO.FileInfo(strItem);
					// Folders get their own placeholder so they can be expanded later; files
					// become leaf nodes with the file icon.
					if ((fiBuff.Attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
					{
						tnNew = tnParent.AddNode(fiBuff.Name, fiBuff.FullName);
						tnNew.AddNode(".", ".");
					}
					else
					{
						tnParent.AddNode(fiBuff.Name, fiBuff.FullName, false, "file.gif");
					}
				}
			} 
			catch {} 
		}
		private void tvFiles_TreeNodeExpanded(object sender, System.EventArgs e)
		{
			//get the clicked node
			LANDETRO.WebComponents.aspnetTREE.TreeViewNodeClickEventArgs evClick = (LANDETRO.WebComponents.aspnetTREE.TreeViewNodeClickEventArgs)e;
			// The computer node has an empty key and is never rebuilt; clearing first drops the
			// placeholder and any earlier listing before the fresh one is added.
			if(evClick.Node.Key != "")
			{
				//clear node
				evClick.Node.Controls.Clear();
				//append Subnodes
				BuildBranch(evClick.Node, evClick.Node.Key);
			}
			// Jumps the browser to the expanded node's anchor after the page reloads; the fixed
			// key lets only one such script be registered per page.
			string sScript = @"
			<SCRIPT language=""javascript"">
			window.location.assign('#" + evClick.Node.UniqueID + @"');
			</SCRIPT>";
			//register startup script to navigate to the node's anchor
			Page.RegisterStartupScript("treenavigate", sScript);

		}

		private void tvFiles_SelectedNodeChanged(object sender, System.EventArgs e)
		{
			//get the clicked node
			LANDETRO.WebComponents.aspnetTREE.TreeViewNodeClickEventArgs evClick = (LANDETRO.WebComponents.aspnetTREE.TreeViewNodeClickEventArgs)e;
			if(evClick.Node.Key != "")
			{
				//check if file
				System.IO.FileInfo fiBuff = new System.IO.FileInfo(evClick.Node.Key);
				// Only paths that FileInfo does not report as directories raise FileSelected;
				// selecting a folder or drive only scrolls to it.
				if ((fiBuff.Attributes & System.IO.FileAttributes.Directory) !=  System.IO.FileAttributes.Directory)
				{
					//select file
					OnFileSelected(evClick.Node.Key);
				}

			}
			
			string sScript = @"
			<SCRIPT language=""javascript"">
			window.location.assign('#" + evClick.Node.UniqueID + @"');
			</SCRIPT>";
			//register startup script to navigate to the node's anchor
			Page.RegisterStartupScript("treenavigate", sScript);
		}
	}
}
