/*
 * Each public lookup follows the same path. It tries the cache, and on a miss it impersonates the
 * stored identity and calls the matching method on the ADRemoting.Exchange proxy. It then maps any
 * failure to ADException, undoes the impersonation and caches the result for 30 minutes. Every
 * cached entry depends on the per-identity reset label written by ResetCache, so rewriting that
 * label evicts all of that identity's entries at once. The name properties and IsAdministrator
 * read the identity directly and make no remote call. Every lookup casts the identity to
 * WindowsIdentity, so it must be one.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Principal;
using System.Web;
using System.Web.Caching;

namespace LANDETRO.Journaling.ASPNET.Code
{
	/// <summary>
	/// Wraps the remoting Exchange lookups for one Windows identity. Results go into the ASP.NET
	/// Cache, each depending on a reset label for this identity. Apart from proxy emails, the keys
	/// include the identity, since each lookup runs with its rights. With a null cache every call
	/// goes to the remote side.
	/// </summary>
	public class AD
	{
		#region Member functions
		/// <summary>
		/// Created once per instance and shared by every lookup.
		/// </summary>
		protected LANDETRO.Journaling.ADRemoting.Exchange remEX = null;
		protected IIdentity			m_iiUser;
		private const string strCat = "AD";

		/// <summary>
		/// When null, both cache helpers do nothing.
		/// </summary>
		protected Cache m_cache;

		#region constructor
		/// <summary>
		/// Stores the identity and cache and builds the proxy; no remote call happens until a
		/// lookup runs.
		/// </summary>
		public AD(IIdentity iiUser,string strMachine, Cache cache)
		{
			m_cache = cache;

			m_iiUser = iiUser;
			remEX = new LANDETRO.Journaling.ADRemoting.Exchange();
		}

		public AD(IIdentity iiUser, string strMachine):this(iiUser,strMachine,null)
		{
		}

		#region Cache functions

		private object GetFromCache(string strKey)
		{
			if (m_cache==null)
				return null;

			return m_cache[strKey];
		}

		/// <summary>
		/// Inserting under an existing key replaces the entry, and ASP.NET removes items that
		/// depend on a replaced key, so this call drops every cached lookup for the identity. The
		/// label also expires after 30 minutes with no sliding window, which evicts its dependents
		/// as well.
		/// </summary>
		public void ResetCache()
		{
			if (m_cache==null)
				return;

			string strResetLabel = "RESET_AD_" + m_iiUser.Name;
			m_cache.Insert(strResetLabel,DateTime.Now,null,DateTime.Now.AddMinutes(30), System.TimeSpan.Zero);
			Trace.WriteLine("AD cache reset",strCat);
		}

		/// <summary>
		/// Chooses the lifetime: 30 minutes unless bPermanent is set. Every caller in this class
		/// passes false.
		/// </summary>
		private void SaveToCache(string strKey, object oObject, bool bPermanent)
		{
			if (bPermanent)
				SaveToCache(strKey,oObject,System.TimeSpan.MaxValue);
			else
				SaveToCache(strKey,oObject,System.TimeSpan.FromMinutes(30));
		}

		private void SaveToCache(string strKey, object oObject, TimeSpan tsExpire)
		{
			if (m_cache==null)
				return;

			string strResetLabel = "RESET_AD_" + m_iiUser.Name;

			// A key dependency on a cache key that does not exist counts as already changed, so
			// the label must be present before the dependent insert.
			if (m_cache[strResetLabel]==null)	// apararently cache has been cleared - re-create state label
				ResetCache();

			CacheDependency cd = new CacheDependency(null,new string[]{strResetLabel});
			// Absolute expiry with no sliding window; the entry also goes when the reset label is
			// replaced or expires.
			m_cache.Insert(strKey,oObject,cd,DateTime.Now.Add(tsExpire),System.TimeSpan.Zero);
		}
		#endregion
		#endregion
		#endregion

		#region Funcionality/Properties relating to user identity		
		public string FullUserName
		{
			get
			{
				return m_iiUser.Name;
			}
		}

		public string UserName
		{
			get
			{
				string strFUN = m_iiUser.Name;
				// Keeps the part after the first backslash, lowercased, so DOM\JSmith gives
				// jsmith. With no backslash, IndexOf returns -1 and the whole name is kept.
				string strUN = strFUN.Substring(strFUN.IndexOf('\\')+1).ToLower();
				return strUN;
			}
		}
		#endregion
		#region Miscellaneous functions
		public bool IsAdministrator
		{
			get
			{
				// Tests the stored identity for the built-in Administrators role; the cast throws
				// InvalidCastException for a non-Windows identity.
				WindowsPrincipal winPrincipal = new WindowsPrincipal((WindowsIdentity)m_iiUser);
				return winPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
		#endregion

		#region Active Directory functions

		/// <summary>
		/// Only a non-empty list is cached, so a user with no proxy addresses causes a remote call
		/// each time.
		/// </summary>
		public ArrayList GetProxyEmails(string strUser)
		{
			Trace.WriteLine("GetProxyEmails. User: "+strUser,strCat);
			ArrayList alEmails = GetFromCache("AD_GPEs_"+strUser) as ArrayList;

			if (alEmails!=null)
			{
				Trace.WriteLine("GetProxyEmails. Cached emails found: "+alEmails.Count,strCat);
				return alEmails;
			}


			WindowsImpersonationContext wiContext = null;
			// Impersonation starts before the try, and the finally undoes it on every exit from
			// the try, so the remote call runs with this user's rights.
			wiContext = ((WindowsIdentity)m_iiUser).Impersonate();
			try
			{
				alEmails = remEX.GetProxyEmails(strUser);
				Trace.WriteLine("GetProxyEmails. Emails found: "+alEmails.Count,strCat);
			}
			catch (LANDETRO.Journaling.Exceptions.ADException adException)
			{
				Trace.WriteLine("Error-GetProxyEmails: "+adException.Message,strCat);
				throw adException;
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				Trace.WriteLine("Error-GetProxyEmails: "+socketException.Message,strCat);
				// Socket failures become ADException with code CONNECTIONFAILED, so callers handle
				// a single exception type.
				throw new LANDETRO.Journaling.Exceptions.ADException("CONNECTIONFAILED",socketException);
			}
#pragma warning disable 56500
			catch (Exception ex)
			{
				Trace.WriteLine("Error-GetProxyEmails: "+ex.Message,strCat);
				// Other errors are classified by message text: one naming the SSPI exception type
				// maps to ACCESSDENIED, anything else to an ADException with an empty code.
				if (ex.Message.IndexOf("Microsoft.Samples.Security.SSPI.SSPIException")>=0)
					throw new LANDETRO.Journaling.Exceptions.ADException("ACCESSDENIED",ex);
				else
					throw new LANDETRO.Journaling.Exceptions.ADException("",ex);
			}
			finally{wiContext.Undo();}
#pragma warning restore 56500
			if (alEmails!=null && alEmails.Count>0)
				SaveToCache("AD_GPEs_"+strUser,alEmails,false);

			return alEmails;
		}

		/// <summary>
		/// Unlike GetProxyEmails, the result is cached per identity even when empty.
		/// </summary>
		public ArrayList GetAccounts()
		{
			Trace.WriteLine("GetAccounts",strCat);
			ArrayList alUsers = GetFromCache("AD_GAs_"+m_iiUser.Name) as ArrayList;

			if (alUsers!=null)
			{
				Trace.WriteLine("GetAccounts. Cached accounts found: "+alUsers.Count,strCat);
				return alUsers;
			}
			WindowsImpersonationContext wiContext = null;
			wiContext = ((WindowsIdentity)m_iiUser).Impersonate();
			try
			{
				alUsers = remEX.GetAccounts();
				Trace.WriteLine("GetAccounts. Accounts found: "+alUsers.Count,strCat);
			}
			catch (LANDETRO.Journaling.Exceptions.ADException adException)
			{
				Trace.WriteLine("Error-GetAccounts: "+adException.Message,strCat);
				throw adException;
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				Trace.WriteLine("Error-GGetAccounts: "+socketException.Message,strCat);
				throw new LANDETRO.Journaling.Exceptions.ADException("CONNECTIONFAILED",socketException);
			}
#pragma warning disable 56500
			catch (Exception ex)
			{
				Trace.WriteLine("Error-GetAccounts: "+ex.Message,strCat);
				if (ex.Message.IndexOf("Microsoft.Samples.Security.SSPI.SSPIException")>=0)
					throw new LANDETRO.Journaling.Exceptions.ADException("ACCESSDENIED",ex);
				else
					throw new LANDETRO.Journaling.Exceptions.ADException("",ex);
			}
			finally{wiContext.Undo();}
#pragma warning restore 56500

			SaveToCache("AD_GAs_"+m_iiUser.Name,alUsers,false);
			return alUsers;
		}


		public ArrayList GetConfiguredLocations()
		{
			Trace.WriteLine("GetConfiguredLocations",strCat);
			ArrayList alLocations = GetFromCache("AD_GCLs_"+m_iiUser.Name) as ArrayList;

			if (alLocations!=null)
			{
				Trace.WriteLine("GetConfiguredLocations. Cached objects found: "+alLocations.Count,strCat);
				return alLocations;
			}
			WindowsImpersonationContext wiContext = null;
			wiContext = ((WindowsIdentity)m_iiUser).Impersonate();
			try
			{
				alLocations = remEX.GetConfiguredLocations();
				Trace.WriteLine("GetConfiguredLocations. Locations found: "+alLocations.Count,strCat);
			}
			catch (LANDETRO.Journaling.Exceptions.ADException adException)
			{
				Trace.WriteLine("Error-GetConfiguredLocations: "+adException.Message,strCat);
				throw adException;
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				Trace.WriteLine("Error-GetConfiguredLocations: "+socketException.Message,strCat);
				throw new LANDETRO.Journaling.Exceptions.ADException("CONNECTIONFAILED",socketException);
			}
#pragma warning disable 56500
			catch (Exception ex)
			{
				Trace.WriteLine("Error-GetConfiguredLocations: "+ex.Message,strCat);
				if (ex.Message.IndexOf("Microsoft.Samples.Security.SSPI.SSPIException")>=0)
					throw new LANDETRO.Journaling.Exceptions.ADException("ACCESSDENIED",ex);
				else
					throw new LANDETRO.Journaling.Exceptions.ADException("",ex);
			}
			finally{wiContext.Undo();}
#pragma warning restore 56500

			SaveToCache("AD_GCLs_"+m_iiUser.Name,alLocations,false);
			return alLocations;
		}

		public ArrayList GetDomainUserGroups()
		{
			Trace.WriteLine("GetDomainUserGroups",strCat);
			ArrayList alGroups = GetFromCache("AD_GROUPS_"+m_iiUser.Name) as ArrayList;

			if (alGroups!=null)
			{
				Trace.WriteLine("GetDomainUserGroups. Cached objects found: "+alGroups.Count,strCat);
				return alGroups;
			}
			WindowsImpersonationContext wiContext = null;
			wiContext = ((WindowsIdentity)m_iiUser).Impersonate();
			try
			{
				alGroups = remEX.GetDomainUserGroups();
				Trace.WriteLine("GetDomainUserGroups. Groups found: "+alGroups.Count,strCat);

				// Rewrites the literal DOMAIN\ text in each group name to
				// Environment.UserDomainName, so DOMAIN\Admins becomes DOM\Admins when that value
				// is DOM. Replace is case-sensitive and hits every occurrence.
				for (int cb=0;cb<alGroups.Count;cb++)
					alGroups[cb] = alGroups[cb].ToString().Replace(@"DOMAIN\",System.Environment.UserDomainName+@"\");
			}
			catch (LANDETRO.Journaling.Exceptions.ADException adException)
			{
				Trace.WriteLine("Error-GetDomainUserGroups: "+adException.Message,strCat);
				throw adException;
			}
			catch (System.Net.Sockets.SocketException socketException)
			{
				Trace.WriteLine("Error-GetDomainUserGroups: "+socketException.Message,strCat);
				throw new LANDETRO.Journaling.Exceptions.ADException("CONNECTIONFAILED",socketException);
			}
#pragma warning disable 56500
			catch (Exception ex)
			{
				Trace.WriteLine("Error-GetDomainUserGroups: "+ex.Message,strCat);
				if (ex.Message.IndexOf("Microsoft.Samples.Security.SSPI.SSPIException")>=0)
					throw new LANDETRO.Journaling.Exceptions.ADException("ACCESSDENIED",ex);
				else
					throw new LANDETRO.Journaling.Exceptions.ADException("",ex);
			}
			finally{wiContext.Undo();}
#pragma warning restore 56500

			SaveToCache("AD_GROUPS_"+m_iiUser.Name,alGroups,false);
			return alGroups;
		}
		#endregion
	}
}
