/*
 * A remoting User plus the number of journaled mails counted for its addresses. The count is set
 * only by the five-argument constructor and read through MailCount.
 */
using System.Collections;

namespace LANDETRO.Journaling.ASPNET.Code
{
	public class EmailAccountCount : LANDETRO.Journaling.ADRemoting.User
	{
		public EmailAccountCount()
		{
		}

		public EmailAccountCount(string name, string account, string email, ArrayList proxyemails):base(name,account,email,proxyemails)
		{
		}

		public EmailAccountCount(string name,string account, string email, ArrayList proxyemails,int mailcount):base(name,account,email,proxyemails)
		{
			this.iMailCount = mailcount;
		}

		protected int iMailCount = 0;
		public int MailCount
		{
			get
			{
				return this.iMailCount;
			}
		}

	}
}
