using System;
using System.Collections;

namespace LANDETRO.Journaling.ADRemoting
{
	/// <summary>
	/// A directory user: display name, account, primary e-mail and every SMTP proxy address.
	/// Users sort by name.
	/// </summary>
	[Serializable]
	public class User : IComparable
	{
		protected string strName;
		protected string strAccount;
		protected string strEmail;
		protected ArrayList alProxyEmails;

		public User()
		{
			alProxyEmails = new ArrayList();
		}

		public User(string name, string account, string email, ArrayList proxyemails)
		{
			strName = name;
			strAccount = account;
			strEmail = email;
			alProxyEmails = proxyemails;
		}

		public string Name { get { return strName; } }
		public string Account { get { return strAccount; } }
		public string Email { get { return strEmail; } }
		public ArrayList ProxyEmails { get { return alProxyEmails; } }

		public int CompareTo(object obj)
		{
			return String.Compare(strName, ((User)obj).Name, true);
		}
	}

	/// <summary>
	/// The kinds of Exchange location, as exchdb's folder types number them.
	/// </summary>
	public class LocationType
	{
		public const int ExchangeMBStore = 0;
		public const int ExchangeGroup = 1;
		public const int ExchangePFStore = 2;
	}

	/// <summary>
	/// An Exchange location that can be journaled: a mailbox or public folder store, or a
	/// mail-enabled group. Email is the address its mail is journaled to; IsArchiving tells
	/// whether journaling is on.
	/// </summary>
	[Serializable]
	public class ExchangeStore
	{
		private string strStoreName;
		private string strServerName;
		private int iLocationType;
		private string strEmail;
		private string strADPath;

		public ExchangeStore(string storeName, string serverName, int locationType, string email, string adPath)
		{
			strStoreName = storeName;
			strServerName = serverName;
			iLocationType = locationType;
			strEmail = email;
			strADPath = adPath;
		}

		public string StoreName { get { return strStoreName; } }
		public string ServerName { get { return strServerName; } }
		public bool IsLocalServer { get { return String.Compare(strServerName, Environment.MachineName, true) == 0; } }
		public int LocationType { get { return iLocationType; } }
		public string Email { get { return strEmail; } }
		public string ADPath { get { return strADPath; } }
		public bool IsArchiving { get { return strEmail != null && strEmail.Length > 0; } }
	}
}
