using System;
using System.Collections;
using System.Web.UI;

namespace LANDETRO.WebComponents.aspnetTREE
{
	/// <summary>
	/// A node of the tree; its child nodes are its child controls. Key identifies what the node
	/// stands for; Values hold the text of the tree's header columns.
	/// </summary>
	public class TreeNode : Control
	{
		public string Text = "";
		public string Key = "";
		public string Image = null;
		public bool Expanded = false;
		public string[] Values = new string[0];

		public TreeNode AddNode(string strText, string strKey)
		{
			return AddNode(strText, strKey, false, null);
		}

		public TreeNode AddNode(string strText, string strKey, bool bExpanded, string strImage)
		{
			return Add(Controls, strText, strKey, bExpanded, strImage);
		}

		/// <summary>
		/// Adds a new node to the child controls of a node or of the tree.
		/// </summary>
		internal static TreeNode Add(ControlCollection parent, string strText, string strKey, bool bExpanded, string strImage)
		{
			TreeNode node = new TreeNode();
			node.Text = strText;
			node.Key = strKey;
			node.Expanded = bExpanded;
			node.Image = strImage;
			parent.Add(node);
			return node;
		}

		public void Expand()
		{
			Expanded = true;
		}

		/// <summary>
		/// The node as plain data for view state, its children included.
		/// </summary>
		internal object Save()
		{
			ArrayList children = new ArrayList();
			foreach (TreeNode child in Controls)
				children.Add(child.Save());
			return new object[] {Text, Key, Image, Expanded, Values, children};
		}

		internal static TreeNode Load(object state)
		{
			object[] data = (object[])state;
			TreeNode node = new TreeNode();
			node.Text = (string)data[0];
			node.Key = (string)data[1];
			node.Image = (string)data[2];
			node.Expanded = (bool)data[3];
			node.Values = (string[])data[4];
			foreach (object child in (ArrayList)data[5])
				node.Controls.Add(Load(child));
			return node;
		}
	}

	/// <summary>
	/// The node that was expanded or selected.
	/// </summary>
	public class TreeViewNodeClickEventArgs : EventArgs
	{
		public TreeNode Node;

		public TreeViewNodeClickEventArgs(TreeNode node)
		{
			Node = node;
		}
	}
}
