using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace LANDETRO.Journaling.Localization
{
	/// <summary>
	/// Designer component that hands out the archiver's localized strings from the embedded
	/// Strings resource, following the thread's UI culture.
	/// </summary>
	public class SimpleStrings : Component, ISupportInitialize
	{
		private static ResourceManager rmStrings = new ResourceManager("LANDETRO.Journaling.Localization.Strings", typeof(SimpleStrings).Assembly);
		private CultureInfo ciCulture = null;

		public void BeginInit()
		{
		}

		/// <summary>
		/// Takes the UI culture of the thread that initializes the component.
		/// </summary>
		public void EndInit()
		{
			ciCulture = CultureInfo.CurrentUICulture;
		}

		/// <summary>
		/// Returns the string for the key; a key without a string comes back as itself.
		/// </summary>
		public string GetString(string strKey)
		{
			string str = rmStrings.GetString(strKey, ciCulture != null ? ciCulture : CultureInfo.CurrentUICulture);
			return str != null ? str : strKey;
		}
	}
}
