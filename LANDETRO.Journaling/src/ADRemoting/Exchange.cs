using System;
using System.Collections;
using System.Configuration;
using System.DirectoryServices;
using LANDETRO.Journaling.Exceptions;

namespace LANDETRO.Journaling.ADRemoting
{
	/// <summary>
	/// Directory look-ups for the archiver, served to the web application over remoting. It
	/// searches the directory at the LDAP path in appSettings ADPath; a failure comes out as an
	/// ADException, with the code CONNECTIONFAILED when the directory cannot be reached.
	/// </summary>
	public class Exchange : MarshalByRefObject
	{
		private const string strCat = "ADRemoting";

		/// <summary>
		/// The SMTP addresses of an account, lowercased; empty for an unknown account.
		/// </summary>
		public ArrayList GetProxyEmails(string strUser)
		{
			ArrayList alEmails = new ArrayList();
			foreach (SearchResult result in Search("(&(objectClass=user)(sAMAccountName=" + strUser + "))"))
				alEmails = ProxyEmails(result);
			return alEmails;
		}

		/// <summary>
		/// Every user with a mailbox.
		/// </summary>
		public ArrayList GetAccounts()
		{
			ArrayList alUsers = new ArrayList();
			foreach (SearchResult result in Search("(&(objectClass=user)(mail=*))"))
				alUsers.Add(new User(Value(result, "displayName"), Value(result, "sAMAccountName"), Value(result, "mail"), ProxyEmails(result)));
			return alUsers;
		}

		/// <summary>
		/// The mailbox and public folder stores, and the mail-enabled groups.
		/// </summary>
		public ArrayList GetConfiguredLocations()
		{
			ArrayList alLocations = new ArrayList();
			foreach (SearchResult result in Search("(|(objectClass=msExchPrivateMDB)(objectClass=msExchPublicMDB)(&(objectClass=group)(mail=*)))"))
			{
				string strClasses = String.Join(" ", (string[])new ArrayList(result.Properties["objectClass"]).ToArray(typeof(string))).ToLower();
				if (strClasses.IndexOf("group") >= 0)
					alLocations.Add(new ExchangeStore(Value(result, "cn"), "", LocationType.ExchangeGroup, Value(result, "mail"), result.Path));
				else
					alLocations.Add(new ExchangeStore(Value(result, "cn"), Value(result, "msExchOwningServer"),
						strClasses.IndexOf("msexchpublicmdb") >= 0 ? LocationType.ExchangePFStore : LocationType.ExchangeMBStore,
						Value(result, "msExchMessageJournalRecipient"), result.Path));
			}
			return alLocations;
		}

		/// <summary>
		/// The names of the directory's groups, bare as the local system knows them.
		/// </summary>
		public ArrayList GetDomainUserGroups()
		{
			ArrayList alGroups = new ArrayList();
			foreach (SearchResult result in Search("(objectClass=group)"))
				alGroups.Add(Value(result, "sAMAccountName"));
			return alGroups;
		}

		private static SearchResultCollection Search(string strFilter)
		{
			string strPath = ConfigurationSettings.AppSettings["ADPath"];
			System.Diagnostics.Trace.WriteLine("Search " + strPath + " " + strFilter, strCat);
			try
			{
				DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(strPath), strFilter);
				searcher.SearchScope = SearchScope.Subtree;
				return searcher.FindAll();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error-Search: " + ex.Message, strCat);
				for (Exception inner = ex; inner != null; inner = inner.InnerException)
				{
					if (inner is System.Net.Sockets.SocketException || inner.Message.IndexOf("Connect Error") >= 0)
						throw new ADException("CONNECTIONFAILED", ex);
				}
				throw new ADException("", ex);
			}
		}

		private static string Value(SearchResult result, string strProperty)
		{
			ResultPropertyValueCollection values = result.Properties[strProperty];
			return values != null && values.Count > 0 ? values[0].ToString() : "";
		}

		private static ArrayList ProxyEmails(SearchResult result)
		{
			ArrayList alEmails = new ArrayList();
			if (result.Properties["proxyAddresses"] == null)
				return alEmails;
			foreach (object address in result.Properties["proxyAddresses"])
			{
				string str = address.ToString();
				if (str.ToLower().StartsWith("smtp:"))
					alEmails.Add(str.Substring(5).ToLower());
			}
			return alEmails;
		}
	}
}
