/*
 * Starts and stops the archiver for integration tests and drives it over HTTP as a signed-in user.
 * WebHost deletes the journal database and runs start.sh with --no-build when it is created, then
 * runs start.sh stop when disposed; xUnit shares one instance across the "Web host" collection.
 * WebSession keeps Basic credentials and a cookie jar, and each Get or Post records the final
 * response in Html, Url, Status, Challenge and Body. Post builds its form from the Html of the
 * previous call, so the page must be fetched before posting to it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace LANDETRO.Journaling.Tests
{
	/// <summary>
	/// Test helper: the whole archiver started by start.sh (stand-ins, attendant, sample mail,
	/// nginx and fastcgi-mono-server4), stopped again at the end.
	/// </summary>
	public class WebHost : IDisposable
	{
		public WebHost()
		{
			File.Delete("/tmp/landetro/journal.sqlite");
			Process p = Process.Start("bash", Path.Combine(DirectoryStandIn.Root, "start.sh") + " --no-build");
			p.WaitForExit();
			// A nonzero exit throws here, so the collection's tests do not run against a host that
			// failed to start.
			if (p.ExitCode != 0)
				throw new Exception("start.sh failed");
		}

		public void Dispose()
		{
			Process.Start("bash", Path.Combine(DirectoryStandIn.Root, "start.sh") + " stop").WaitForExit();
		}
	}

	[Xunit.CollectionDefinition("Web host")]
	public class WebHostCollection : Xunit.ICollectionFixture<WebHost>
	{
	}

	/// <summary>
	/// Test helper: a browser session of one signed-in user. Post sends the page's form back
	/// the way __doPostBack does, with the given fields changed.
	/// </summary>
	public class WebSession
	{
		private string strAuth;
		private CookieContainer cookies = new CookieContainer();
		public string Html = "";
		public string Url = "";
		public int Status;
		public string Challenge;
		public byte[] Body;

		public WebSession(string strUser)
		{
			// The password is always "x", so only the user name tells sessions apart.
			strAuth = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(strUser + ":x"));
		}

		public string Get(string strPage)
		{
			return Send(strPage, null);
		}

		public string Post(string strPage, string strTarget, string strArgument, params string[] fields)
		{
			Hashtable form = Fields();
			form["__EVENTTARGET"] = strTarget;
			form["__EVENTARGUMENT"] = strArgument;
			// The fields come as name and value pairs, so Post(page, "btn", "", "txt", "5") sets
			// txt to 5; an odd count throws on the last name.
			for (int i = 0; i < fields.Length; i += 2)
				form[fields[i]] = fields[i + 1];
			StringBuilder data = new StringBuilder();
			// Hashtable order is unspecified, so the fields may be sent in any order.
			foreach (DictionaryEntry field in form)
				data.Append(Uri.EscapeDataString((string)field.Key) + "=" + Uri.EscapeDataString((string)field.Value) + "&");
			return Send(strPage, data.ToString());
		}

		/// <summary>
		/// The hidden and text inputs and the selected option of each list on the page.
		/// </summary>
		private Hashtable Fields()
		{
			Hashtable form = new Hashtable();
			foreach (Match m in Regex.Matches(Html, "<input[^>]*type=\"(?:hidden|text)\"[^>]*>|<input name=\"[^\"]*\" type=\"text\"[^>]*>"))
			{
				Match name = Regex.Match(m.Value, "name=\"([^\"]+)\"");
				Match value = Regex.Match(m.Value, "value=\"([^\"]*)\"");
				// Inputs are keyed by their name attribute, so a later input with the same name
				// overwrites an earlier one.
				form[name.Groups[1].Value] = value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : "";
			}
			foreach (Match m in Regex.Matches(Html, "<select name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
			{
				Match option = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				if (!option.Success)
					option = Regex.Match(m.Groups[2].Value, "<option value=\"([^\"]*)\"");
				if (option.Success)
					form[m.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value);
			}
			return form;
		}

		/// <summary>
		/// Sends the request and follows redirects itself, signed in again as a browser does.
		/// </summary>
		private string Send(string strPage, string strData)
		{
			Uri url = new Uri("http://127.0.0.1:8080/" + strPage);
			HttpWebResponse response;
			while (true)
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Headers["Authorization"] = strAuth;
				request.CookieContainer = cookies;
				// Redirects are followed by hand so that every hop carries the Authorization
				// header and the cookies.
				request.AllowAutoRedirect = false;
				if (strData != null)
				{
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					byte[] data = Encoding.UTF8.GetBytes(strData);
					request.GetRequestStream().Write(data, 0, data.Length);
				}
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException ex)
				{
					// Error statuses arrive as a WebException, and its response is used so that
					// pages such as 401 are still returned.
					response = (HttpWebResponse)ex.Response;
				}
				if ((int)response.StatusCode < 300 || (int)response.StatusCode >= 400)
					break;
				// Only 3xx statuses loop; a relative Location is resolved against the current URL.
				url = new Uri(url, response.Headers["Location"]);
				// The request after a redirect is a GET without the form data.
				strData = null;
				response.Close();
			}
			Status = (int)response.StatusCode;
			Challenge = response.Headers["WWW-Authenticate"];
			Url = url.ToString();
			MemoryStream body = new MemoryStream();
			response.GetResponseStream().CopyTo(body);
			response.Close();
			Body = body.ToArray();
			// Body keeps the raw bytes for downloads, and its UTF-8 text becomes the page the next
			// Post reads fields from.
			Html = Encoding.UTF8.GetString(Body);
			return Html;
		}
	}
}
