// Stand-in for the ScriptRemoveLib COM component, not it: CleanString removes scripts, event
// handlers, javascript: links and other active content from an HTML body by handing it to
// HtmlSanitizer, and reports whether anything was removed. The content of the elements it drops
// is kept, so that text (a plain-text body with "<name@host>" in it) survives; that of scripts
// and styles goes with them.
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
			sanitizer.KeepChildNodes = true;
			sanitizer.RemovingTag += new EventHandler<RemovingTagEventArgs>(OnRemovingTag);
		}

		private void OnRemovingTag(object sender, RemovingTagEventArgs e)
		{
			if (e.Tag.LocalName == "script" || e.Tag.LocalName == "style")
				e.Tag.TextContent = "";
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
