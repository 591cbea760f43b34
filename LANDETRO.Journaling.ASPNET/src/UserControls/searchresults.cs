namespace LANDETRO.Journaling.ASPNET.UserControls
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Text;
	using System.Resources;
	using System.Globalization;	

	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using LANDETRO.Journaling.DAL;

	/// <summary>
	/// Result grid for message searches; paging and sorting only change state and raise
	/// RebindCommand, so the host page must reload the data.
	/// </summary>
	public class searchresults : UserControl
	{
		#region Protected Variables
		protected LANDETRO.Journaling.DAL.JournalingDataSet DS;
		protected DataGrid dgResults;
		protected System.Web.UI.HtmlControls.HtmlTable tblOptions;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtSortInstructions;
		protected System.Data.DataView MessagesView;
		#endregion
		
		#region Data Source
		public LANDETRO.Journaling.DAL.JournalingDataSet DataSource
		{
			get { return DS; }
			set { DS = value; 
					// A new data source gets a new UniqueID in view state.
					CreateUniqueID();
				}
		}
		#endregion
		
		#region Event handling

		public event System.EventHandler RebindCommand;

		private void OnRebindCommand(EventArgs e)
		{
			if (RebindCommand != null)
				RebindCommand(this, e);
		}
		#endregion

		public override void DataBind()
		{
			// An empty result hides both the grid and the options table rather than showing an
			// empty grid.
			if (DS.Messages.Count == 0)
			{
				dgResults.Visible = false;
				tblOptions.Visible = false;
			}
			else
			{
				// If we don't have a subject, write some text replacing the subject (for example an icon).
				// Otherwise, it will appear without a full width border.
				string noSubjectText = StringsProvider1.GetString(dgResults, "txtSubject.NoSubject");

				foreach (JournalingDataSet.MessagesRow row in DS.Messages)
				{
					if ((row.IsSubjectNull()) || (row.Subject.Trim() == string.Empty))
					{
						// This writes the placeholder into the data set rows themselves, not just
						// into the display.
						row.Subject = noSubjectText;
					}
				}

				// The view is reattached because DataSource may have replaced DS after
				// InitializeComponent bound the view.
				MessagesView.Table = DS.Messages;

				dgResults.Visible = true;
				tblOptions.Visible = true;
				dgResults.DataBind();
			}
		}

		#region OnInit
		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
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
			this.DS = new LANDETRO.Journaling.DAL.JournalingDataSet();
			this.MessagesView = new System.Data.DataView();
			((System.ComponentModel.ISupportInitialize)(this.DS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MessagesView)).BeginInit();
			// 
			// DS
			// 
			this.DS.DataSetName = "JournalingDataSet";
			this.DS.Locale = new System.Globalization.CultureInfo("en-US");
			//
			// MessagesView
			//
			this.MessagesView.Table = this.DS.Messages;
			this.Load += new System.EventHandler(this.searchresults_Load);
			this.dgResults.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgResults_ItemCommand);
			this.dgResults.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgResults_PageIndexChanged);
			this.dgResults.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgResults_SortCommand);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.MessagesView)).EndInit();

		}
		#endregion
		
		#region Handling User Data
		/// <summary>
		/// GetUniqueID: Returns a unique identifier for the user session.
		/// </summary>
		/// <returns>Unique ID for the user session.</returns>
		private string GetUniqueID()
		{
			if (ViewState["UniqueID"] == null)
				return CreateUniqueID();
			else
				return ViewState["UniqueID"].ToString();
		}

		/// <summary>
		/// CreateUniqueID: Creates a unique identifier for the user session.
		/// </summary>
		/// <returns>Unique ID for the user session.</returns>
		private string CreateUniqueID()
		{
			Random rand = new Random();
			// Session ID plus a random number, e.g. "abc123_1804289383"; this is not guaranteed
			// unique.
			string uid = Session.SessionID + "_" + rand.Next();		
			ViewState["UniqueID"] = uid;

			return uid;
		}
		#endregion
		
		#region Events
		/// <summary>
		/// dgResults_SortCommand: Executed when a sort event occurs.
		/// </summary>
		/// <param name="source">Datagrid component.</param>
		/// <param name="e">Event arguments.</param>
		private void dgResults_SortCommand(object source, DataGridSortCommandEventArgs e)
		{
			SortField = e.SortExpression;
			// A new sort order starts again at the first page.
			dgResults.CurrentPageIndex = 0;
			OnRebindCommand(null);
		}

		/// <summary>
		/// dgResults_PageIndexChanged: Executed when a paging event occurs.
		/// </summary>
		/// <param name="source">Datagrid component.</param>
		/// <param name="e">Event arguments.</param>
		private void dgResults_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			dgResults.CurrentPageIndex = e.NewPageIndex;
			OnRebindCommand(null);
		}

		/// <summary>
		/// dgResults_ItemCommand: Executed when a command event occurs.
		/// </summary>
		/// <param name="source">Datagrid component.</param>
		/// <param name="e">Event arguments.</param>
		private void dgResults_ItemCommand(object source, DataGridCommandEventArgs e)
		{
		}
		#endregion

		#region Grid Properties
		public int MessagesCount
		{
			get 
			{
				// The grid uses custom paging, so the total count comes from the host, not from
				// the bound rows.
				return dgResults.VirtualItemCount;
			}
			set
			{
				dgResults.VirtualItemCount = value;
			}
		}

		public int PageSize
		{
			get 
			{
				return dgResults.PageSize;
			}
			set
			{
				dgResults.PageSize = value;
			}
		}

		public int PageCount
		{
			get 
			{
				// PageCount computed automatically once RecordCount and PageSize are set.
				return dgResults.PageCount;
			}
		}

		public int CurrentPageIndex
		{
			get
			{
				return dgResults.CurrentPageIndex;
			}
			set
			{
				dgResults.CurrentPageIndex = value;
			}
		}

		#endregion

		#region Sort Properties
		public string SortField
		{
			get
			{
				object val = ViewState["SortField"];
				if (val == null)
					return "[DT] DESC";
				else
					return (string)val;
			}
			set
			{
				// If the same column is selected for sorting
				// then switch ascending on/off for the same column.
				if(value == SortField)
					SortAscending = !SortAscending;
				else
					SortAscending = true;

				ViewState["SortField"] = value;
			}
		}
		
		public bool SortAscending
		{
			get
			{
				object val = ViewState["SortAscending"];
				if (val == null)
					return true;
				else
					return (bool)val;
			}
			set
			{
				ViewState["SortAscending"] = value;
			}
		}
		#endregion

		#region Pager handling
		/// <summary>
		/// Hooks the pager controls of the result grid on postback
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void searchresults_Load(object sender, System.EventArgs e)
		{
			// The footer pager is created dynamically, so its PageChanged handler must be attached
			// again on every postback.
			if (Page.IsPostBack && dgResults.Controls.Count > 0)
			{
				//Find the pager Controls in each DataGrid Item
				foreach (DataGridItem aDataGridItem in dgResults.Controls[0].Controls)
				{
					if (aDataGridItem.ItemType == ListItemType.Footer)
					{
						NumericPager currentPager = aDataGridItem.FindControl("ctlPager") as NumericPager;
						if (currentPager != null)
						{
							currentPager.PageChanged += new NumericPager.PageChangeHandler(pager_PageChanged);								
						}
					}
				}
			}			
		}
        
		/// <summary>
		/// Occurs when another page is selected in the result grid
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="iNewPage">New page index</param>
		private void pager_PageChanged(object sender, int iNewPage)
		{
			// Create the events and slap them in the other event handler routine
			DataGridPageChangedEventArgs evt = new DataGridPageChangedEventArgs(sender, iNewPage);
			// Sends pager clicks through the same handler as built-in paging.
			dgResults_PageIndexChanged(dgResults, evt);
		}
        #endregion
	}
}
