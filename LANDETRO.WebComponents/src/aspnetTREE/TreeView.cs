using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LANDETRO.WebComponents.aspnetTREE
{
	/// <summary>
	/// A tree of nodes with optional header columns. Clicking a node's sign expands or collapses
	/// it (TreeNodeExpanded is raised when it opens); clicking its text raises
	/// SelectedNodeChanged. The nodes are kept in view state, so they survive postbacks; the
	/// header columns are not, so the caller adds them on every request. Node text and column
	/// values are written as given: the caller encodes them.
	/// </summary>
	public class TreeView : WebControl, IPostBackEventHandler
	{
		public string TreeColumnText = "";
		private ArrayList alHeaders = new ArrayList();

		public event EventHandler SelectedNodeChanged;
		public event EventHandler TreeNodeExpanded;

		public TreeNode AddNode(string strText, string strKey, bool bExpanded, string strImage)
		{
			return TreeNode.Add(Controls, strText, strKey, bExpanded, strImage);
		}

		/// <summary>
		/// Adds a column that shows the field of each bound row, formatted with strFormat when
		/// one is given ("{0:d}").
		/// </summary>
		public void AddHeader(string strText, string strFormat, Type type, string strField, string strAlign, Unit width)
		{
			alHeaders.Add(new string[] {strText, strFormat, strField, strAlign, width.ToString()});
		}

		/// <summary>
		/// Builds the nodes from a table whose rows point at their parent through a relation of
		/// the table to itself; rows without a parent are the roots.
		/// </summary>
		public void DataSetBind(DataSet ds, string strTable, string strTextField, string strKeyField)
		{
			DataTable table = ds.Tables[strTable];
			DataRelation relation = null;
			foreach (DataRelation rel in table.ChildRelations)
			{
				if (rel.ChildTable == table)
					relation = rel;
			}
			Controls.Clear();
			foreach (DataRow row in table.Rows)
			{
				if (row.RowState != DataRowState.Deleted && (relation == null || row.GetParentRow(relation) == null))
					BindRow(Controls, row, relation, strTextField, strKeyField);
			}
		}

		private void BindRow(ControlCollection parent, DataRow row, DataRelation relation, string strTextField, string strKeyField)
		{
			TreeNode node = new TreeNode();
			node.Text = Convert.ToString(row[strTextField]);
			node.Key = Convert.ToString(row[strKeyField]);
			node.Values = new string[alHeaders.Count];
			for (int i = 0; i < alHeaders.Count; i++)
			{
				string[] header = (string[])alHeaders[i];
				object value = row[header[2]];
				node.Values[i] = header[1].Length > 0 && value != DBNull.Value ? String.Format(header[1], value) : Convert.ToString(value);
			}
			parent.Add(node);
			if (relation != null)
			{
				foreach (DataRow child in row.GetChildRows(relation))
					BindRow(node.Controls, child, relation, strTextField, strKeyField);
			}
		}

		public void ExpandAll()
		{
			ExpandAll(Controls);
		}

		private void ExpandAll(ControlCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				node.Expanded = true;
				ExpandAll(node.Controls);
			}
		}

		#region State and events

		protected override object SaveViewState()
		{
			ArrayList nodes = new ArrayList();
			foreach (TreeNode node in Controls)
				nodes.Add(node.Save());
			return new object[] {base.SaveViewState(), nodes};
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = (object[])savedState;
			base.LoadViewState(state[0]);
			Controls.Clear();
			foreach (object node in (ArrayList)state[1])
				Controls.Add(TreeNode.Load(node));
		}

		/// <summary>
		/// The argument is "e" (expand) or "s" (select) and the node's index path: "e0.2".
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			TreeNode node = null;
			ControlCollection nodes = Controls;
			foreach (string index in eventArgument.Substring(1).Split('.'))
			{
				node = (TreeNode)nodes[int.Parse(index)];
				nodes = node.Controls;
			}
			if (eventArgument[0] == 's')
			{
				if (SelectedNodeChanged != null)
					SelectedNodeChanged(this, new TreeViewNodeClickEventArgs(node));
				return;
			}
			node.Expanded = !node.Expanded;
			if (node.Expanded && TreeNodeExpanded != null)
				TreeNodeExpanded(this, new TreeViewNodeClickEventArgs(node));
		}

		#endregion

		#region Rendering

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Table; }
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			if (alHeaders.Count > 0)
			{
				writer.Write("<tr class=\"TreeHeader\"><th align=\"left\">" + Page.Server.HtmlEncode(TreeColumnText) + "</th>");
				foreach (string[] header in alHeaders)
					writer.Write("<th align=\"" + header[3] + "\" width=\"" + header[4] + "\">" + Page.Server.HtmlEncode(header[0]) + "</th>");
				writer.Write("</tr>");
			}
			RenderNodes(writer, Controls, "", 0);
		}

		private void RenderNodes(HtmlTextWriter writer, ControlCollection nodes, string strPath, int iDepth)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				TreeNode node = (TreeNode)nodes[i];
				string strNodePath = strPath + i;
				writer.Write("<tr class=\"TreeNode\"><td style=\"padding-left:" + (iDepth * 16) + "px\"><a name=\"" + node.UniqueID + "\"></a>");
				if (node.Controls.Count > 0)
					writer.Write("<a class=\"TreeSign\" href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, "e" + strNodePath) + "\">" + (node.Expanded ? "-" : "+") + "</a> ");
				if (node.Image != null)
					writer.Write("<img src=\"" + ResolveUrl("~/images/" + node.Image) + "\" alt=\"\"/> ");
				writer.Write("<a class=\"TreeText\" href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, "s" + strNodePath) + "\">" + node.Text + "</a></td>");
				foreach (string value in node.Values)
					writer.Write("<td>" + value + "</td>");
				writer.Write("</tr>");
				if (node.Expanded)
					RenderNodes(writer, node.Controls, strNodePath + ".", iDepth + 1);
			}
		}

		#endregion
	}
}
