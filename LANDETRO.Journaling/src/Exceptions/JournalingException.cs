using System;
using System.Runtime.Serialization;
using LANDETRO.Journaling.Localization;

namespace LANDETRO.Journaling.Exceptions
{
	/// <summary>
	/// Base of the archiver's own errors. GetLocalizedMessage formats the message with the
	/// string named after the exception's type and code, in the current UI culture.
	/// </summary>
	[Serializable]
	public class JournalingException : ApplicationException
	{
		private string strCode = "";

		public JournalingException(string message) : base(message)
		{
		}

		public JournalingException(string message, Exception inner) : base(message, inner)
		{
		}

		protected JournalingException(string code, string message, Exception inner) : base(message, inner)
		{
			strCode = code;
		}

		protected JournalingException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			strCode = info.GetString("Code");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Code", strCode);
		}

		public virtual string GetLocalizedMessage()
		{
			SimpleStrings strings = new SimpleStrings();
			string strKey = GetType().Name + (strCode.Length > 0 ? "." + strCode : "");
			return string.Format(strings.GetString(strKey), Message);
		}
	}

	/// <summary>
	/// A data layer failure; the message is the database's own.
	/// </summary>
	[Serializable]
	public class DALException : JournalingException
	{
		public DALException(string message, Exception inner) : base(message, inner)
		{
		}

		protected DALException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// A directory look-up failure, with the code AD.cs gives it: CONNECTIONFAILED, ACCESSDENIED,
	/// or empty for any other failure.
	/// </summary>
	[Serializable]
	public class ADException : JournalingException
	{
		public ADException(string code, Exception inner) : base(code, inner != null ? inner.Message : code, inner)
		{
		}

		protected ADException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
