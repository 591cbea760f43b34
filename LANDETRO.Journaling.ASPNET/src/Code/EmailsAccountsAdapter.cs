/*
 * Builds a list of EmailAccountCount from remoting users. Each count is the sum of the Count
 * column of the Emails rows matching the user's proxy addresses, and an address with no row adds
 * nothing.
 */
using System;
using System.Collections;
using LANDETRO.Journaling.DAL;
using LANDETRO.Journaling.ADRemoting;

namespace LANDETRO.Journaling.ASPNET.Code
{
	public class EmailsAccountsAdapter : CollectionBase
	{
		public EmailsAccountsAdapter(ArrayList users, JournalingDataSet.EmailsDataTable emails)
		{
			int iCount;
			JournalingDataSet.EmailsRow emailRow;
			EmailAccountCount emailCount;
			
			foreach (User oUser in users)
			{
				iCount = 0;
				foreach (string strEmail in oUser.ProxyEmails)
				{
					emailRow = emails.FindByEmail(strEmail);
					if (emailRow!=null)
						iCount += emailRow.Count;
				}
				emailCount = new EmailAccountCount(oUser.Name,oUser.Account,oUser.Email,oUser.ProxyEmails,iCount);
				this.InnerList.Add(emailCount);
			}
		}
		public void Sort()
		{
			this.InnerList.Sort();
		}
	}
}
