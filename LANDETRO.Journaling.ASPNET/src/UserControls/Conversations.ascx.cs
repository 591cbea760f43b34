using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web.Security;
using System.Web.Configuration;

using LANDETRO.Journaling.Settings;
using LANDETRO.Journaling.DAL;
using LANDETRO.WebComponents.Localization;
using aspnetTREE = LANDETRO.WebComponents.aspnetTREE;
using System.Globalization;
using System.Web.UI.WebControls;

namespace LANDETRO.Journaling.ASPNET.UserControls {
	/// <summary>
	/// Summary description for Conversations.
	/// </summary>
	public class Conversations : System.Web.UI.UserControl {
		private const string strCat = "user/conversations";

		/// <summary>
		/// Holds both the Threads and Messages tables; the threads grid binds through ThreadsView
		/// and the expanded thread's tree binds to the Messages table of the same set.
		/// </summary>
		protected LANDETRO.Journaling.DAL.JournalingDataSet	DS;
		protected System.Data.DataView				ThreadsView;
		protected LANDETRO.WebComponents.aspnetTREE.TreeView tvMessages;
		protected StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.DataGrid	dgThreads;

		public delegate void TreeClickHandler( object sender, String strID );
		public delegate void MessagesRebindHandler( object sender, String strThread );

		protected override void OnInit(EventArgs e)
		{
			// Event wiring and the data set must exist before base.OnInit, so that handlers are
			// attached before view state and postback events are processed.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.DS = new LANDETRO.Journaling.DAL.JournalingDataSet();
			this.ThreadsView = new System.Data.DataView();
			((System.ComponentModel.ISupportInitialize)(this.DS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ThreadsView)).BeginInit();
			this.dgThreads.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgThreads_ItemCommand);
			this.dgThreads.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgThreads_PageIndexChanged);
			this.dgThreads.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgThreads_CancelCommand);
			this.dgThreads.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgThreads_EditCommand);
			this.dgThreads.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgThreads_ItemDataBound);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			// 
			// DS
			// 
			this.DS.DataSetName = "JournalingDataSet";
			this.DS.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// ThreadsView
			// 
			this.ThreadsView.Table = this.DS.Threads;
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.DS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ThreadsView)).EndInit();

		}
		
		
		/// <summary>
		/// Event: MessageSelected
		/// </summary>
		public event TreeClickHandler MessageSelected;
		/// <summary>
		/// Event: RebindThreads
		/// </summary>
		public event System.EventHandler RebindThreads;
		/// <summary>
		/// Event: RebindMessages
		/// </summary>
		public event MessagesRebindHandler RebindMessages;

		/// <summary>
		/// Sets and Gets Visibility of header row
		/// </summary>
		public bool ShowHeader {
			set { dgThreads.ShowHeader = value; }
			get { return dgThreads.ShowHeader; }
		}
		
		
		/// <summary>
		/// Sets and Gets Visibility of footer row
		///  (used for paging control)
		/// </summary>
		public bool ShowPager {
			set {
				dgThreads.AllowPaging = value;
				dgThreads.ShowFooter = value;
				}
			get { return dgThreads.ShowFooter; }
		}

		/// <summary>
		/// Gets and Sets whether Conversations control should only
		/// show one single thread
		/// </summary>
		public bool ShowSingleThread {
			set
			{
				bSingleThread = value;

				// Setting the flag back to false does not turn the pager or header back on;
				// callers must restore them explicitly.
				if( bSingleThread )
				{
					ShowPager = false;
					ShowHeader = false;
				}
			}
			get { return bSingleThread; }
		}

		/// <summary>
		/// Sets and Gets how many threads are displayed by the user control
		/// (used for paging control)
		/// </summary>
		public int ThreadsCount {
			// The grid pages over a virtual count, so the bound source holds only the current page
			// and this total drives PageCount.
			set { dgThreads.VirtualItemCount = value; }
			get { return dgThreads.VirtualItemCount; }
		}

		/// <summary>
		/// Sets and Gets the current page (used for paging)
		/// </summary>
		public int CurrentPageIndex {
			set { dgThreads.CurrentPageIndex = value; }
			get { return dgThreads.CurrentPageIndex; }
		}

		/// <summary>
		/// Sets and Gets the page size for displaying threads.
		/// </summary>
		public int PageSize {
			set { dgThreads.PageSize = value; }
			get { return dgThreads.PageSize; }
		}

		/// <summary>
		/// Gets total number of pages available (used for paging)
		/// </summary>
		public int PageCount {
			get { return dgThreads.PageCount; }
		}

		/// <summary>
		/// Process an event that a DataSource needs to be reloaded onto
		/// the user control
		/// </summary>
		/// <param name="e"></param>
		private void OnRebindThreads( System.EventArgs e ){
			if( RebindThreads != null )
				RebindThreads( this, e );
		}
		
		/// <summary>
		/// Event that a message is selected within one of the threads
		/// </summary>
		/// <param name="strID"></param>
		private void OnMessageSelected( String strID ) {
			if( MessageSelected != null )
				MessageSelected( this, strID );
		}

		/// <summary>
		/// Event that Messages need to re-load themselves
		/// </summary>
		/// <param name="strThread"></param>
		private void OnRebindMessages( string strThread )
		{
			if( RebindMessages != null )
				RebindMessages( this, strThread );
		}

		/// <summary>
		/// Returns Data set
		/// </summary>
		public LANDETRO.Journaling.DAL.JournalingDataSet ThreadsDataSource	{
			get { return DS; }
			set {
				// Replace the current threads with the new ones
				DS.Threads.Clear();
				// Clear-then-merge replaces rather than appends; merging alone would keep rows
				// from the previous page whose keys differ.
				DS.Merge( value );

				// Check for empty topics
				String strNoSubject = StringsProvider1.GetString( dgThreads, "Messages.NoSubject" );
				// Runs after the merge so placeholder topics also apply to the incoming rows; rows
				// already carrying a topic are left unchanged.
				foreach( JournalingDataSet.ThreadsRow Row in DS.Threads )
				{
					if( Row.IsTopicNull() || Row.Topic.Trim() == String.Empty )
						Row.Topic = strNoSubject;
				}
			}
		}

		/// <summary>
		/// Gets Messages Data Set
		/// </summary>
		public LANDETRO.Journaling.DAL.JournalingDataSet MessagesDataSource	{
			get { return DS; }
			set
			{
				// Constraints are suspended so clearing Messages does not fail on relations to
				// other tables, then restored before the merge so the new rows are validated.
				DS.EnforceConstraints = false;
				DS.Messages.Clear();
				DS.EnforceConstraints = true;
				DS.Merge( value );
			} 
		}

		/// <summary>
		/// Resets Control for initial loading
		/// </summary>
		public void ResetControls()
		{
			dgThreads.EditItemIndex = -1;		// Turn off edit mode
			CurrentPageIndex = 0;				// Turn a page to the beginning
		}
		
		
		/// <summary>
		/// Handles Event that page has been loaded for the first time.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Tree headers must be added again on every request because the tree's columns are not
			// kept across postbacks; with no thread expanded this does nothing.
			AddTreeHeaders();

			// Post back is happening we need to re-add the pager logic
			if (Page.IsPostBack)
			{
				// Add Event Handlers to pager
				foreach (DataGridItem q in dgThreads.Controls[0].Controls)
				{
					// Only the footer row holds the pager, and its handler is not persisted, so it
					// is attached again on each postback before the postback events fire.
					if (q.ItemType == ListItemType.Footer)
					{
						NumericPager pgr = q.FindControl("ctlPager") as NumericPager;
						
						if (pgr != null)
							pgr.PageChanged += new NumericPager.PageChangeHandler(pager_PageChanged);
					}
				}
			}
		}

		public override void DataBind()
		{
			// Re-points the view at the table in case the data set was refilled since the view was
			// created.
			ThreadsView.Table = DS.Threads;
			base.DataBind ();
		}

		private aspnetTREE.TreeView AddTreeHeaders()
		{
			// Check for Edit Item index
			if( dgThreads.EditItemIndex == -1 )
			{
				return null;
			}

			// Assumes the edited row is on the current page and contains a tree; a stale
			// EditItemIndex would throw here.
			aspnetTREE.TreeView tree = (aspnetTREE.TreeView)dgThreads.Items[dgThreads.EditItemIndex].FindControl("tvMessages");
			tree.TreeColumnText = StringsProvider1.GetString( dgThreads, "Messages.Subject" );
			tree.AddHeader( StringsProvider1.GetString( dgThreads, "Messages.From" ), "", typeof(string), "From", "left", Unit.Parse("200") );
			tree.AddHeader( StringsProvider1.GetString( dgThreads, "Messages.To" ), "", typeof(string), "EmailRecipients", "left", Unit.Parse("200") );
			tree.AddHeader( StringsProvider1.GetString( dgThreads, "Messages.Date" ), StringsProvider1.GetString( dgThreads, "Messages.Date.FORMAT" ), typeof( DateTime ), "DT", "left", Unit.Parse("105") );
			tree.AddHeader( StringsProvider1.GetString( dgThreads, "Messages.Size" ), "", typeof( string ), "SZText", "left", Unit.Parse("50") );
			tree.SelectedNodeChanged += new System.EventHandler( this.TreeView_SelectedNodeChanged );
			return tree;
		}

		private void RefreshMessages( aspnetTREE.TreeView tvMessages, String strThreadID )
		{
			// Create a new column to show the file size
			if( DS.Messages.Columns[ "SZText" ] == null )
			{
				DataColumn SizeCol = new DataColumn( "SZText" );
				// Rounds up to whole kilobytes, always adding one: 0 bytes gives "1 KB", 1024
				// gives "2 KB", 1500 gives "2 KB".
				SizeCol.Expression = "Convert(Size/1024 + 1, 'System.Int32') + ' KB'";
				SizeCol.DataType = typeof( String );
				DS.Messages.Columns.Add( SizeCol );
			}

			// Check subject fields for empty ones
			string strNoSubject = StringsProvider1.GetString( dgThreads, "Messages.NoSubject" );
			foreach( JournalingDataSet.MessagesRow Row in DS.Messages )
			{
                if (Row.IsSubjectNull() || Row.Subject.Trim() == String.Empty)
                {
                    Row.Subject = strNoSubject;
                }
                else if (Row.Subject.Length > 50)
                {
                    // Truncates before encoding so an entity such as "&amp;" is never cut in half;
                    // 60 characters become 50 plus "...".
                    Row.Subject = HttpUtility.HtmlEncode(Row.Subject.Substring(0, 50)) + "...";
                }
                else Row.Subject = HttpUtility.HtmlEncode(Row.Subject);

			    // Values are encoded in place, so running this twice on the same rows would encode
			    // them twice.
			    if (!Row.IsEmailRecipientsNull())
                    Row.EmailRecipients = HttpUtility.HtmlEncode(Row.EmailRecipients);
                if (!Row.IsFromNull())
                    Row.From = HttpUtility.HtmlEncode(Row.From);
			}

			tvMessages.DataSetBind( DS, "Messages", "Subject", "ID" );
		}

		#region Event handlers

		private void dgThreads_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			dgThreads.EditItemIndex = e.Item.ItemIndex;		// Turn on edit mode
			// The key is read before rebinding, while it still refers to the row that was clicked.
			String strThreadID = dgThreads.DataKeys[ e.Item.ItemIndex ].ToString();

			// Re-load datasource
			OnRebindThreads( null );
			// The grid must be rebound in edit mode before the tree exists in the edit template
			// for AddTreeHeaders to find.
			dgThreads.DataBind();

			// Add headers
			aspnetTREE.TreeView tree = AddTreeHeaders();

			// Reload messages
			OnRebindMessages( strThreadID );
			// Messages are reloaded by the listener first, so RefreshMessages formats and binds
			// the freshly merged rows.
			RefreshMessages( tree, strThreadID );
			tree.ExpandAll();
		}

		private void dgThreads_CancelCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			dgThreads.EditItemIndex = -1;			// Turn off edit mode

			// Re-load datasource
			OnRebindThreads( null );
			dgThreads.DataBind();
		}

		/// <summary>
		/// Client has clicked on one of the tree nodes
		/// </summary>
		/// <param name="sender">aspnetTREE.TreeView</param>
		/// <param name="e">Event arguments</param>
		private void TreeView_SelectedNodeChanged(object sender, System.EventArgs e)
		{
			aspnetTREE.TreeViewNodeClickEventArgs tv = (aspnetTREE.TreeViewNodeClickEventArgs)e;
			OnMessageSelected( tv.Node.Key );
		}

		// Handle user clicking a command on the threads data grid
		private void dgThreads_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if( e.CommandName == "Refresh" )
			{
				// The per-session key with a five-minute absolute expiry marks that this session's
				// cached data should be reloaded.
				String strKey = "RESET_" + Session.SessionID;
				Cache.Insert( strKey, DateTime.Now, null, DateTime.Now.AddMinutes( 5 ), TimeSpan.Zero );
				System.Diagnostics.Trace.WriteLine( "Cache reset", strCat );
				// Force update of the data
				ResetControls();		// Reset control props

				// Reload event
				OnRebindThreads( null );
				dgThreads.DataBind();
			}
		}

		/// <summary>
		/// User click has changed the current page being displayed.
		/// Need to re-bind the DataGrid since it doesn't do it automatically.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void dgThreads_PageIndexChanged( object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e )
		{
			// Leaving edit mode avoids keeping the index of a row that belongs to the previous
			// page.
			dgThreads.EditItemIndex = -1;
			dgThreads.CurrentPageIndex = e.NewPageIndex;

			// Force update of the data
			OnRebindThreads( null );
			dgThreads.DataBind();
		}


		/// <summary>
		/// Event handler for numeric pager's PageChange event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="iNewPage"></param>
		private void pager_PageChanged( object sender, int iNewPage )
		{
			// Routes the custom pager through the same path as the grid's built-in paging.
			DataGridPageChangedEventArgs e = new DataGridPageChangedEventArgs(sender, iNewPage);
			dgThreads_PageIndexChanged(dgThreads, e);
		}

		#endregion
		
		
		private void dgThreads_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Rename "topic" into a more suitable form if in new mode
			if( ShowSingleThread )
			{
				// Get topic link
				LinkButton TopicLink = null;
				TopicLink = (LinkButton)e.Item.FindControl( "lnkTopic" );
				if( TopicLink == null ) TopicLink = (LinkButton)e.Item.FindControl( "lnkTopicEdit" );

				// In single-thread mode the topic link shows a fixed label, in both normal and
				// edit templates.
				if( TopicLink != null ) TopicLink.Text = StringsProvider1.GetString( dgThreads, "Topic.Single" );
			}
		}

		protected bool bSingleThread = false;
	}
}
