/*
 * Wraps a DataList as a row of admin tabs. The host fills it through DataSource, selects a tab
 * through CurrentTabID, and is told of clicks through IndexChanged. Binding gives each item an
 * active or inactive CSS class, and the first item gets an extra Left suffix.
 */
namespace LANDETRO.Journaling.ASPNET.Administration.UserControls
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class AdminTabs : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DataList lstTabs;

		private void InitializeComponent()
		{
			this.lstTabs.ItemDataBound += new System.Web.UI.WebControls.DataListItemEventHandler(this.lstTabs_ItemDataBound);
			this.lstTabs.SelectedIndexChanged += new System.EventHandler(this.lstTabs_SelectedIndexChanged);
		}

		private event System.EventHandler IndexChangedEvent;
		public int CurrentTabID
		{
			get { return lstTabs.SelectedIndex; }
			set
			{
				// An index past the end selects the last item instead, so with 3 items a value of
				// 5 selects index 2. Rebinding then reapplies the tab classes.
				if (value < lstTabs.Items.Count)
					lstTabs.SelectedIndex = value;
				else
					lstTabs.SelectedIndex = lstTabs.Items.Count - 1;

				lstTabs.DataBind();
			}
		}
		public System.Collections.ArrayList DataSource
		{
			set { lstTabs.DataSource = value; }
		}
		public event System.EventHandler IndexChanged
		{
			add { IndexChangedEvent += value; }
			remove { IndexChangedEvent -= value; }
		}
		private void lstTabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Re-raises the event with this control as sender, so listeners see the tab control
			// rather than the inner list.
			if (IndexChangedEvent != null)
				IndexChangedEvent(this, e);
		}
		private void lstTabs_ItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
		{
			if (e.Item.ItemIndex == lstTabs.SelectedIndex)
				e.Item.CssClass = "adminTabActive" + ((e.Item.ItemIndex == 0)?"Left":"");
			else
				e.Item.CssClass = "adminTabInactive" + ((e.Item.ItemIndex == 0)?"Left":"");
		}
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
	}
}
