/*
 * End-to-end tests of the web archive viewer: browsing threads, changing login, viewing messages,
 * bodies and attachments, searching, the accounts page, the calendar pop-up and error pages. Each
 * test signs in through a WebSession, which keeps the last page's HTML, URL, status and body
 * between Get and Post calls. The tests depend on messages already in the Journal database and on
 * which users may see them, and the class joins the "Web host" collection so it shares that host
 * with other tests.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace LANDETRO.Journaling.Tests
{
	[Collection("Web host")]
	public class WebViewerTests
	{
		/// <summary>
		/// Collects every ID from message.aspx links, sorts them as strings and joins them with
		/// commas, so links to 3 and 1 give "1,3" and no links give "".
		/// </summary>
		private static string Ids(string html)
		{
			ArrayList ids = new ArrayList();
			foreach (Match m in Regex.Matches(html, "message\\.aspx\\?ID=(\\d+)'"))
				ids.Add(m.Groups[1].Value);
			ids.Sort();
			return String.Join(",", (string[])ids.ToArray(typeof(string)));
		}

		[Fact]
		public void BrowseExpandsAThreadIntoItsMessages()
		{
			WebSession bob = new WebSession("bob");
			bob.Get("browse.aspx");
			Assert.Contains("bob@example.com", bob.Html);
			// A user without full access sees their own address and no account drop-down; a user
			// with it gets an option for each account.
			Assert.DoesNotContain("ddlAccounts", bob.Html);
			// The topic link's postback script is HTML-encoded in this markup, so the quotes
			// appear as &#39;.
			MatchCollection topics = Regex.Matches(bob.Html, "__doPostBack\\(&#39;([^&]*lnkTopic)&#39;,&#39;&#39;\\)\">Budget 2024<");
			bob.Post("browse.aspx", topics[0].Groups[1].Value, "");
			Assert.DoesNotContain("type=\"text\"", bob.Html);
			Match reply = Regex.Match(bob.Html, "__doPostBack\\('([^']*tvMessages)','(s[0-9.]+)'\\)\">RE: Budget 2024<");
			// The reply is the first child of the first thread node, hence the value path s0.0.
			Assert.Equal("s0.0", reply.Groups[2].Value);
			// Collapsing and expanding the tree keeps its one header row of five columns.
			bob.Post("browse.aspx", reply.Groups[1].Value, "e0");
			bob.Post("browse.aspx", reply.Groups[1].Value, "e0");
			Assert.Contains("RE: Budget 2024", bob.Html);
			Assert.Equal(5, Regex.Matches(Regex.Match(bob.Html, "<tr class=\"TreeHeader\">.*?</tr>").Value, "<th").Count);
			bob.Post("browse.aspx", reply.Groups[1].Value, reply.Groups[2].Value);
			// Choosing the reply node leads to the page for message 2.
			Assert.EndsWith("message.aspx?ID=2", bob.Url);

			WebSession alice = new WebSession("alice");
			alice.Get("browse.aspx");
			Assert.Contains("<option value=\"bob\">Bob Jones</option>", alice.Html);
		}

		[Fact]
		public void ChangeLoginAsksAgainAndLetsAnotherUserIn()
		{
			WebSession bob = new WebSession("bob");
			bob.Get("browse.aspx");
			bob.Post("browse.aspx", "butLoginChange", "");
			// Changing login sends the browser to a LogOff URL naming the current user, which
			// answers 401 with a Basic challenge so it asks for credentials again.
			Assert.EndsWith("browse.aspx?LogOff=bob", bob.Url);
			Assert.Equal(401, bob.Status);
			Assert.Equal("Basic realm=\"MailArchiver\"", bob.Challenge);
			Assert.Equal("Signing in as another user failed.", bob.Html);

			WebSession alice = new WebSession("alice");
			// A different user on that LogOff URL is sent to plain browse.aspx and sees their own
			// mail.
			alice.Get("browse.aspx?LogOff=bob");
			Assert.EndsWith("/browse.aspx", alice.Url);
			Assert.Contains("alice@example.com", alice.Html);
		}

		[Fact]
		public void MessageShowsHeadersAndRefusesOthersMail()
		{
			WebSession bob = new WebSession("bob");
			bob.Get("message.aspx?ID=1");
			Assert.Contains("mailto:alice@example.com", bob.Html);
			Assert.Contains("attachment.aspx?ID=1&amp;AID=1'>plan.txt", bob.Html);
			Assert.Contains("body.aspx?ID=1", bob.Html);
			// The headers button posts back and shows the raw headers, Subject line included.
			bob.Post("message.aspx?ID=1", "ctlInetHeaders$butShowHeaders", "");
			Assert.Contains("Subject: Budget 2024", bob.Html);

			WebSession root = new WebSession("root");
			root.Get("message.aspx?ID=2");
			// A user who is neither sender nor recipient gets the refusal, and the body page
			// leaves out the message text.
			Assert.Contains("You have no access to this message.", root.Html);
			Assert.DoesNotContain("Looks good", root.Get("body.aspx?ID=2"));
		}

		[Fact]
		public void AnAddressThatHoldsTheUsersGrantsNoAccess()
		{
			SqlConnection conn = new SqlConnection("Server=127.0.0.1,14330;Database=Journal;User ID=sa;Password=");
			conn.Open();
			// Adds message 50 with a body and an attachment; its recipient address only contains a
			// user's name, and all three pages are expected to refuse that user.
			SqlCommand cmd = new SqlCommand("INSERT INTO arc (id, thread_id, message_id, [date], full_subject, clean_subject, recipients, [size]) VALUES (50, 'T9', '<50@example.com>', '2024-08-01', 'Hi Jim', 'Hi Jim', 'jimbob@example.com', 500);" +
				"INSERT INTO arc_add (id, email, type) VALUES (50, 'carol@partner.example', 0);INSERT INTO arc_add (id, email, type) VALUES (50, 'jimbob@example.com', 1);" +
				"INSERT INTO arc_bodies (id, type, Body) VALUES (50, 1, @data);INSERT INTO arc_att (id, att_id, FileName, [size], compressed, att_data) VALUES (50, 1, 'jim.txt', 3, 0, @data)", conn);
			cmd.Parameters.AddWithValue("@data", Encoding.ASCII.GetBytes("Jim"));
			cmd.ExecuteNonQuery();
			try
			{
				WebSession bob = new WebSession("bob");
				Assert.Contains("You have no access to this message.", bob.Get("message.aspx?ID=50"));
				Assert.Equal("You have no access to this message.", bob.Get("body.aspx?ID=50"));
				Assert.Contains("You have no access to this attachment.", bob.Get("attachment.aspx?ID=50&AID=1"));
			}
			finally
			{
				// Deletes child rows before the arc row, so the database is left as it was even if
				// an assertion failed.
				new SqlCommand("DELETE FROM arc_att WHERE id = 50;DELETE FROM arc_bodies WHERE id = 50;DELETE FROM arc_add WHERE id = 50;DELETE FROM arc WHERE id = 50", conn).ExecuteNonQuery();
				conn.Close();
			}
		}

		[Fact]
		public void BodyComesWithoutScriptsAndTextInPre()
		{
			WebSession bob = new WebSession("bob");
			string html = bob.Get("body.aspx?ID=3");
			Assert.Contains("Come along!", html);
			// HTML bodies come back without script tags or their code, while plain-text bodies
			// come wrapped in PRE with & escaped.
			Assert.DoesNotContain("<script", html);
			Assert.DoesNotContain("alert", html);
			Assert.StartsWith("<PRE>Hello Bob,", bob.Get("body.aspx?ID=1"));
			Assert.Contains("&amp; Co, see you.", bob.Html);
		}

		[Fact]
		public void AttachmentIsDecompressed()
		{
			WebSession alice = new WebSession("alice");
			alice.Get("attachment.aspx?ID=1&AID=1");
			// The attachment is stored compressed and is expected to come back as the plain text;
			// an unknown AID gives a not-found page.
			Assert.Equal("Plan: spend less, save more.\r\n", Encoding.ASCII.GetString(alice.Body));
			Assert.Contains("The attachment was not found.", alice.Get("attachment.aspx?ID=1&AID=7"));
		}

		/// <summary>
		/// Opens the search form, posts back on the field drop-down so the page redraws for that
		/// field, then submits operator, value and the Search button; returns the IDs found.
		/// </summary>
		private static string Search(WebSession session, string strField, string strOperator, string strValue)
		{
			session.Get("search.aspx");
			session.Post("search.aspx", "ctl02$dropField", "", "ctl02$dropField", strField);
			session.Post("search.aspx", "", "", "ctl02$dropComparisonOperator", strOperator, "ctl02$txtValue", strValue, "btnPerformQuery", "Search");
			return Ids(session.Html);
		}

		[Fact]
		public void SearchFindsByEachFieldWithinTheUsersMail()
		{
			WebSession bob = new WebSession("bob");
			Assert.Equal("1", Search(bob, "[From]", "=", "alice@example.com"));
			Assert.Equal("4", Search(bob, "[To]", "LIKE", "partner"));
			Assert.Equal("1,2", Search(bob, "[Subject]", "LIKE", "budget"));
			Assert.Contains("2 messages found", bob.Html);
			Assert.Equal("3", Search(bob, "DateValue(DT)", "=", "2024-06-01"));
			Assert.Equal("1,3", Search(bob, "[Size]", ">", "435"));
			Assert.Equal("1", Search(bob, "[FileName]", "LIKE", "plan"));
			// Body search on CONTAINS returns nothing and a note that full-text search is needed.
			Assert.Equal("", Search(bob, "[Body]", "CONTAINS", "party"));
			Assert.Contains("needs full-text search", bob.Html);

			WebSession root = new WebSession("root");
			// The same search for another user finds only the messages that user may see.
			Assert.Equal("1", Search(root, "[Subject]", "LIKE", "budget"));

			// Eleven reports: ten on the first page, the oldest on the second.
			Assert.Equal(10, Search(bob, "[Subject]", "LIKE", "weekly report").Split(',').Length);
			Assert.Contains("11 messages found", bob.Html);
			// Results come ten to a page, so the eleventh report is reached through the "2"
			// navigation link.
			Match page2 = Regex.Match(bob.Html, "__doPostBack\\(&#39;([^&]*butNav)&#39;,&#39;&#39;\\)\">2<");
			bob.Post("search.aspx", page2.Groups[1].Value, "");
			Assert.Equal("11", Ids(bob.Html));
		}

		[Fact]
		public void AccountsNeedFullAccess()
		{
			WebSession alice = new WebSession("alice");
			alice.Get("accounts.aspx");
			Assert.Equal(200, alice.Status);
			Assert.Matches("<td>Bob Jones</td><td>bob</td><td>bob@example.com</td><td>15</td>", alice.Html);
			WebSession bob = new WebSession("bob");
			bob.Get("accounts.aspx");
			// The accounts page needs full access, so a user without it gets 401.
			Assert.Equal(401, bob.Status);
		}

		[Fact]
		public void CalendarWritesTheChosenDateBack()
		{
			WebSession bob = new WebSession("bob");
			bob.Get("calendar.aspx?showtime=false&control=ctl02$txtValue");
			Match day = Regex.Match(bob.Html, "__doPostBack\\('Calendar1','(\\d+)'\\)\"[^>]*>15<");
			bob.Post("calendar.aspx?showtime=false&control=ctl02$txtValue", "Calendar1", day.Groups[1].Value);
			Assert.Contains("window.opener.DateUpdate('ctl02\\u0024txtValue', '" + new DateTime(2000, 1, 1).AddDays(int.Parse(day.Groups[1].Value)).ToShortDateString() + "')", bob.Html);
		}

		[Fact]
		public void ErrorAndLogOffPages()
		{
			WebSession bob = new WebSession("bob");
			Assert.Contains("Error: The page was not found.", bob.Get("nosuchpage.aspx"));
			// A missing page and an unmapped status code each get their own error text; an unknown
			// user is refused with 401.
			Assert.Contains("Error: An unknown error occurred.", bob.Get("error.aspx?stat=418"));
			Assert.Contains("value=\"Close\"", bob.Get("logoff.aspx"));
			WebSession stranger = new WebSession("nosuchuser");
			stranger.Get("browse.aspx");
			Assert.Equal(401, stranger.Status);
		}
	}
}
