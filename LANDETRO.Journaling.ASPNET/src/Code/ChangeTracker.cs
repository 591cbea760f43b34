/*
 * Server control that shows a change notice when a tracked field is edited on the client. The page
 * sets ErrorLabel to an element's client id and controlsList to field names. The values persist in
 * ViewState and are restored in Load. Render emits a MakeDirty script that reveals the label with
 * changesText, hooks the fields' onchange when active, and runs MakeDirty at startup when isDirty
 * is set.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Caching;
using System.Web.UI;

namespace LANDETRO.Journaling.ASPNET.Code
{
	public class changetracker : System.Web.UI.Control
	{
		protected bool dirty;
		protected bool active;
		protected string text;
		protected string label;
		protected ArrayList list;

		public changetracker()
		{
			this.Load += new EventHandler(Control_Load);
		}

		private void Control_Load(object sender, EventArgs e)
		{
			// Missing entries give the defaults: not dirty, active and an empty list.
			this.dirty = ViewState["isDirty"] != null ? (bool)ViewState["isDirty"] : false;
			this.active = ViewState["isActive"] != null ? (bool)ViewState["isActive"] : true;
			this.label = (string)ViewState["ErrorLabel"];
			this.text = (string)ViewState["changesText"];
			this.list = ViewState["controlsList"] != null ? (ArrayList)ViewState["controlsList"]  : new ArrayList();
		}

		public bool isDirty
		{
			get
			{
				return this.dirty;
			}
			set
			{
				ViewState.Add("isDirty",value);
				this.dirty = value;
			}
		}

		public bool isActive
		{
			get
			{
				return this.active;
			}
			set
			{
				ViewState["isActive"]= value;
				this.active = value;
			}
		}

		public string changesText
		{
			get
			{
				return this.text;
			}
			set
			{
				ViewState["changesText"] = value;
				this.text = value;
			}
		}

		public string ErrorLabel
		{
			get
			{
				return this.label;
			}
			set
			{
				ViewState["ErrorLabel"] = value;
				this.label = value;
			}
		}

		public ArrayList controlsList
		{
			get
			{
				return this.list;
			}
			set
			{
				this.list = value;
				ViewState["controlsList"] = this.list;
			}
		}

		protected override void Render( HtmlTextWriter output)
		{
			// Without a label there is nothing to reveal, so no script is written at all.
			if(this.label==null)
				return;

			if (this.text == null)
				this.text = "Click [Save changes] to confirm changes";

			string strScript;

			strScript = @"
			<SCRIPT language=""javascript"">
			function MakeDirty()
			{	
				"+label+@".style.visibility='visible';
				"+label+@".innerHTML='"+text+@"';
				return true;
			}
			function OnChangeSetupArray(changesarray)
			{
				for(var cb=0;cb<changesarray.length;cb++)
					changesarray[cb].onchange=MakeDirty;
			}
			</SCRIPT>";
			output.Write(strScript);

			// Each name adds the first element carrying that name attribute to the client array
			// changesarray.
			foreach(string ctrl in this.list)
				this.Page.RegisterArrayDeclaration("changesarray","document.getElementsByName('"+ctrl+"')[0]");

			// With an empty list changesarray is never declared, so the setup call is skipped.
			if (this.list.Count>0 && this.active)
			{
				strScript = @"
				<SCRIPT language=""javascript"">
				OnChangeSetupArray(changesarray)
				</SCRIPT>";
				this.Page.RegisterStartupScript("onchangesetup",strScript);
			}

			if (this.isDirty)
			{
				strScript = @"
				<SCRIPT language=""javascript"">
				MakeDirty();
				</SCRIPT>";
				this.Page.RegisterStartupScript("forcechange",strScript);
			}
		}
	}
}
