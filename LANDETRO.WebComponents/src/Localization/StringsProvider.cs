using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Web.UI;

namespace LANDETRO.WebComponents.Localization
{
	/// <summary>
	/// Hands out a page's or user control's localized strings, following the UI culture. The
	/// string for a control is named after the page or control file, the control's ID and the
	/// key: "browse.ddlAccounts.All"; without a control, or for the page itself,
	/// "browse.AuthFail". It renders nothing.
	/// </summary>
	public class StringsProvider : Control, ISupportInitialize
	{
		private static ResourceManager rmStrings = new ResourceManager("LANDETRO.WebComponents.Localization.Strings", typeof(StringsProvider).Assembly);

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// Returns the string; one that is missing comes back as its name.
		/// </summary>
		public string GetString(Control control, string strKey)
		{
			string strName = Path.GetFileNameWithoutExtension(TemplateControl.AppRelativeVirtualPath) + ".";
			if (control != null && control.ID != null && !(control is Page))
				strName += control.ID + ".";
			strName += strKey;
			string str = rmStrings.GetString(strName, CultureInfo.CurrentUICulture);
			return str != null ? str : strName;
		}

		protected override void Render(HtmlTextWriter writer)
		{
		}
	}
}
