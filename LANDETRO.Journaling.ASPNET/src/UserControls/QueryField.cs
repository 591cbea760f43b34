/*
 * Builds one row of a search query: the user picks a boolean connector, a field and a comparison
 * operator and types a value, and the QueryClause property turns that choice into a clause. On
 * load the control registers the script the calendar popup uses to write back a date, and fills
 * the field and connector lists only when they are empty. Choosing a field rebuilds the comparison
 * operators for that field's type and shows the calendar link only for date fields. Settings are
 * kept in ViewState so they survive postbacks.
 */
namespace LANDETRO.Journaling.ASPNET.UserControls
{
	using System;
	using System.Data;

	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using LANDETRO.Journaling.DAL;

	public class QueryField : System.Web.UI.UserControl
	{
		#region Protected Variables
		protected System.Web.UI.WebControls.DropDownList dropBooleanOperator;
		protected System.Web.UI.WebControls.DropDownList dropField;
		protected System.Web.UI.WebControls.DropDownList dropComparisonOperator;
		protected System.Web.UI.WebControls.DropDownList dropValue;
		protected System.Web.UI.WebControls.TextBox txtValue;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkCalendar;
		protected LANDETRO.WebComponents.Localization.StringsProvider StringsProvider1;
		#endregion
		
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
			this.dropField.SelectedIndexChanged += new System.EventHandler(this.dropField_SelectedIndexChanged);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.QueryField_Load);

		}
		#endregion
		
		public bool UseSQLSyntax
		{
			get
			{
				// An unset value reads as false.
				if (ViewState["UseSQLSyntax"] == null)
					return false;
				else
					return (bool)ViewState["UseSQLSyntax"];
			}
			set
			{
				ViewState["UseSQLSyntax"] = value;
			}
		}

		public bool DisplayBoolean
		{
			get
			{
				// Defaults to true, so the connector list shows unless a caller turns it off.
				if (ViewState["DisplayBoolean"] == null)
					return true;
				else
					return (bool)ViewState["DisplayBoolean"];
			}
			set
			{
				ViewState["DisplayBoolean"] = value;
				// The setter also toggles the list itself, but the getter reads only ViewState.
				dropBooleanOperator.Visible = value;
					
			}
		}

		public bool BodySearchSupported
		{
			get
			{
				if (ViewState["BodySearchSupported"] == null)
					return false;
				else
					return (bool)ViewState["BodySearchSupported"];
			}
			set
			{
				ViewState["BodySearchSupported"] = value;			
			}
		}


		public string BooleanOperator
		{
			get 
			{
				// Throws when the selected value is not one of the list's items, for example when
				// the list has no items.
				if (dropBooleanOperator.Items.FindByValue(dropBooleanOperator.SelectedValue) == null)
					throw new Exception("Invalid Boolean Operator");
				else
					return dropBooleanOperator.SelectedValue;
			}
		}

		public string FieldName
		{
			get 
			{
				if (dropField.Items.FindByValue(dropField.SelectedValue) == null)
					throw new Exception("Invalid Field Name");
				else
					return dropField.SelectedValue;
			}
		}

		public string ComparisonOperator
		{
			get 
			{
				if (dropComparisonOperator.Items.FindByValue(dropComparisonOperator.SelectedValue) == null)
					throw new Exception("Invalid Comparison Operator");
				else
					return dropComparisonOperator.SelectedValue;
			}
		}
		
		public string FieldValue
		{
			get 
			{
				return txtValue.Text;
			}
		}

		public SqlDbType DataType
		{
			get 
			{
				// "[Size]" gives Int, both date fields give DateTime, and every other value,
				// including "[Body]" and the "0" placeholder, falls back to NVarChar.
				switch (dropField.SelectedItem.Value)
				{
					case "[Size]":
						return SqlDbType.Int;
					case "[DT]":
					case "DateValue(DT)":
						return SqlDbType.DateTime;

					default:
						return SqlDbType.NVarChar;
				}
			}
		}

        public QueryClause QueryClause
		{
			get 
			{
				// "0" is the "Select" placeholder added first by LoadFields, so a row with no
				// field chosen yields null and callers must skip it.
				if (dropField.SelectedValue == "0")
					return null;

				return new QueryClause(BooleanOperator, FieldName, ComparisonOperator, FieldValue, DataType);
			}
		}

		public void Clear()
		{
			// An index of -1 clears the selection without removing items; the comparison operators
			// built for the last field stay in place.
			dropBooleanOperator.SelectedIndex = -1;
			dropField.SelectedIndex = -1;
			dropComparisonOperator.SelectedIndex = -1;
			dropValue.Items.Clear();
			txtValue.Text = string.Empty;
			dropValue.Visible = false;
			txtValue.Visible = true;
		}
		
		private void dropField_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The operator list is rebuilt from scratch on each change, so the operators of the
			// previous field never linger.
			dropComparisonOperator.Items.Clear();

			// FieldName throws if no valid field is selected, so this handler needs a filled field
			// list.
			if (FieldName == "[Body]")
			{
				// "[Body]" takes CONTAINS and FREETEXT; it is checked first because its DataType
				// is NVarChar and would otherwise get "=" and LIKE.
				dropComparisonOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropComparisonOperator, "CONTAINS"),"CONTAINS"));
				dropComparisonOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropComparisonOperator, "FREETEXT"),"FREETEXT"));
			}
			else
				if (DataType == SqlDbType.NVarChar)
			{
				dropComparisonOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropComparisonOperator, "Equals"),"="));
				dropComparisonOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropComparisonOperator, "Like"),"LIKE"));
			}
			else
			{
				dropComparisonOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropComparisonOperator, "Equals"),"="));
				dropComparisonOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropComparisonOperator, "Greater"),">"));
				dropComparisonOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropComparisonOperator, "Less"),"<"));
			}

			// The calendar link is only shown for date fields.
			if (DataType == SqlDbType.DateTime)
			{
				lnkCalendar.Visible = true;
				
				// "[DT]" opens the calendar with its time part; "DateValue(DT)" adds
				// showtime=false. Both pass txtValue.UniqueID so the popup can call DateUpdate
				// with the text box's name.
				if (FieldName == "[DT]")
				{
					lnkCalendar.Attributes.Add("onclick","window.open(\"calendar.aspx?control=" + txtValue.UniqueID + "\", \"_blank\", \"top=200; left=400; height=200, width=250, toolbar=no, status=no\"); return false");
					lnkCalendar.Attributes.Add("onkeypress","window.open(\"calendar.aspx?control=" + txtValue.UniqueID + "\", \"_blank\", \"top=200; left=400; height=200, width=250, toolbar=no, status=no\"); return false");
				}
				else
				{
					lnkCalendar.Attributes.Add("onclick","window.open(\"calendar.aspx?showtime=false&control=" + txtValue.UniqueID + "\", \"_blank\", \"top=200; left=400; height=200, width=250, toolbar=no, status=no\"); return false");
					lnkCalendar.Attributes.Add("onkeypress","window.open(\"calendar.aspx?showtime=false&control=" + txtValue.UniqueID + "\", \"_blank\", \"top=200; left=400; height=200, width=250, toolbar=no, status=no\"); return false");
				}
			}
			else
				lnkCalendar.Visible = false;
		}

		private void QueryField_Load(object sender, System.EventArgs e)
		{
			// Specify javascript function that will be called by calendar.aspx when a date is available
			string javascript =  "\r\n\t\t\t\t<SCRIPT language=\"javascript\">\r\n\t\t\t\tfunction DateUpdate(dateControl, newValue)\r\n\t\t\t\t{\r\n\t\t\t\t\tdocument.getElementsByName(dateControl)[0].value=newValue;\r\n\t\t\t\t}\r\n\t\t\t\t</SCRIPT>\r\n\t\t\t\t";
			// The "DateUpdate" key makes the block register only once per page, even with several
			// QueryField rows.
			Page.RegisterClientScriptBlock("DateUpdate", javascript);
			
			DataBind();

			// Lists restored from ViewState on postback are not empty, so the user's selection is
			// kept instead of being reset.
			if (dropField.Items.Count == 0)
				LoadFields();

		}

		public void LoadFields()
		{
			dropField.Items.Clear();
			// The placeholder comes first, so a freshly filled row selects it and QueryClause
			// returns null.
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "Select"),"0"));
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "From"),"[From]"));
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "To"),"[To]"));
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "Subject"),"[Subject]"));
			// This value names the date-only field and matches the "DateValue(DT)" case in
			// DataType.
			string strSQLField = "DateValue(DT)";

			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "Date"),strSQLField));
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "DT"),"[DT]"));
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "Size"),"[Size]"));
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "AttachName"),"[FileName]"));
			dropField.Items.Add(new ListItem(StringsProvider1.GetString(dropField, "body"),"[Body]"));

			dropBooleanOperator.Items.Clear();
			dropBooleanOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropBooleanOperator, "And"),"AND"));
			// The connector values "AND" and "AND NOT" become the clause's BooleanOperator.
			dropBooleanOperator.Items.Add(new ListItem(StringsProvider1.GetString(dropBooleanOperator, "AndNot"),"AND NOT"));
	
			// Called with the placeholder selected: FieldName gives "0", DataType gives NVarChar,
			// so the operators become "=" and LIKE and the calendar link is hidden.
			dropField_SelectedIndexChanged(null, null);
		}
		

	}
}
