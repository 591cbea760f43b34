using System;
using System.Text.RegularExpressions;

namespace LANDETRO.Journaling.Regex
{
	/// <summary>
	/// Finds an e-mail address in a text and splits it into local part and domain. The address
	/// may stand inside other text; callers compare the rebuilt address with their input.
	/// </summary>
	public class EmailAddress
	{
		private static readonly System.Text.RegularExpressions.Regex reAddress = new System.Text.RegularExpressions.Regex(
			@"(?<local>[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*)@(?<domain>[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?(?:\.[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?)+)");
		private Match match;

		public EmailAddress(string strAddress)
		{
			match = reAddress.Match(strAddress == null ? "" : strAddress);
		}

		public bool IsValid
		{
			get { return match.Success; }
		}

		public string LocalPart
		{
			get { return match.Groups["local"].Value; }
		}

		public string Domain
		{
			get { return match.Groups["domain"].Value; }
		}
	}
}
