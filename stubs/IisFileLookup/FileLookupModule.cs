// Stand-in for IIS's file lookup, not it: IIS finds a page or file whatever the case of its
// name ("mdbbrowse.aspx" is Administration/MDBBrowse.aspx), and Mono on Linux does not. When
// the requested file does not exist as named, this module looks for it folder by folder without
// regard to case and rewrites the request to the name it finds; otherwise the request goes on
// unchanged (and ends as a 404).
using System;
using System.IO;
using System.Web;

namespace IisFileLookup
{
	public class FileLookupModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.BeginRequest += new EventHandler(OnBeginRequest);
		}

		public void Dispose()
		{
		}

		private void OnBeginRequest(object sender, EventArgs e)
		{
			HttpContext context = ((HttpApplication)sender).Context;
			HttpRequest request = context.Request;
			if (File.Exists(request.PhysicalPath))
				return;
			string strDir = request.PhysicalApplicationPath;
			string strPath = request.ApplicationPath.TrimEnd('/');
			foreach (string strPart in request.FilePath.Substring(strPath.Length + 1).Split('/'))
			{
				if (!Directory.Exists(strDir))
					return;
				string strFound = null;
				foreach (string strEntry in Directory.GetFileSystemEntries(strDir))
				{
					if (String.Compare(Path.GetFileName(strEntry), strPart, true) == 0)
						strFound = strEntry;
				}
				if (strFound == null)
					return;
				strDir = strFound;
				strPath += "/" + Path.GetFileName(strFound);
			}
			context.RewritePath(strPath + request.Url.Query);
		}
	}
}
