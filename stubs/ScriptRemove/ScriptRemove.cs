// Stand-in for the ScriptRemoveLib COM component, not it: CleanString removes scripts, event
// handlers, javascript: links and other active content from an HTML body by handing it to
// HtmlSanitizer, and reports whether anything was removed.
using System;
using Ganss.Xss;

namespace ScriptRemoveLib
{
	public enum SEC
	{
		SEC_ALL = 0
	}

	public interface IHTMLParser2
	{
		void Initialize(string path);
		bool CleanString(string text, SEC level, string options);
		string CleanedScript { get; }
		void Uninitialize();
	}

	public class HTMLParser2Class : IHTMLParser2
	{
		private HtmlSanitizer sanitizer;
		private string strCleaned = "";

		/// <summary>
		/// The path names the settings folder of the original component; nothing is read here.
		/// </summary>
		public void Initialize(string path)
		{
			sanitizer = new HtmlSanitizer();
		}

		public bool CleanString(string text, SEC level, string options)
		{
			strCleaned = sanitizer.Sanitize(text);
			return strCleaned != text;
		}

		public string CleanedScript
		{
			get { return strCleaned; }
		}

		public void Uninitialize()
		{
			sanitizer = null;
		}
	}
}
