// Stand-in for IIS's integrated Windows sign-in, not it: there is no password check. The user
// name given at the browser's Basic prompt (a "DOMAIN\" prefix is dropped) becomes the
// request's WindowsPrincipal for that local account; Mono maps it to the Unix account, and
// root is the administrator. Without a name, or with an unknown one, the answer is 401. As in
// IIS, every 401 answer, the pages' own too, carries the Basic challenge, so the browser asks again.
using System;
using System.Security.Principal;
using System.Text;
using System.Web;

namespace WindowsSignIn
{
	public class WindowsSignInModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.AuthenticateRequest += new EventHandler(OnAuthenticateRequest);
			application.EndRequest += new EventHandler(OnEndRequest);
		}

		public void Dispose()
		{
		}

		private void OnAuthenticateRequest(object sender, EventArgs e)
		{
			HttpApplication application = (HttpApplication)sender;
			string strHeader = application.Request.Headers["Authorization"];
			if (strHeader != null && strHeader.StartsWith("Basic "))
			{
				string strCredentials = Encoding.UTF8.GetString(Convert.FromBase64String(strHeader.Substring(6)));
				string strUser = strCredentials.Split(':')[0];
				strUser = strUser.Substring(strUser.IndexOf('\\') + 1);
				// Mono answers an unknown account with an identity without a name.
				WindowsIdentity identity = new WindowsIdentity(strUser);
				if (identity.Name.Length > 0)
				{
					application.Context.User = new WindowsPrincipal(identity);
					return;
				}
			}
			application.Response.StatusCode = 401;
			application.CompleteRequest();
		}

		private void OnEndRequest(object sender, EventArgs e)
		{
			HttpResponse response = ((HttpApplication)sender).Response;
			if (response.StatusCode == 401)
				response.AddHeader("WWW-Authenticate", "Basic realm=\"MailArchiver\"");
		}
	}
}
