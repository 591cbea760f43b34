// Stand-in for the CDOEXLib COM library (CDO for Exchange), not it: the interfaces, classes and
// members exchdb calls. Opening a message from the Exchange store fails with a COMException,
// since the store is not on this machine, so the members that read a message have the plainest
// bodies.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace CDOEXLib
{
	public class Field
	{
		public object Value = null;
	}

	public class Fields
	{
		public Field this[string name]
		{
			get { return new Field(); }
		}
	}

	public interface IDataSource
	{
		void OpenObject(object source, string interfaceName);
		void Save();
	}

	public interface IBodyPart
	{
		string FileName { get; }
		string ContentMediaType { get; }
		ADODB.Stream GetDecodedContentStream();
		IBodyParts BodyParts { get; }
	}

	/// <summary>
	/// Body parts and attachments; the index is 1-based, as in CDO.
	/// </summary>
	public interface IBodyParts : IEnumerable
	{
		int Count { get; }
		IBodyPart this[int index] { get; }
	}

	public interface IMessage
	{
		Fields Fields { get; }
		ADODB.Stream GetStream();
	}

	public class BodyParts : IBodyParts
	{
		public int Count { get { return 0; } }
		public IBodyPart this[int index] { get { return null; } }

		public IEnumerator GetEnumerator()
		{
			return new ArrayList().GetEnumerator();
		}
	}

	public class Message : IMessage, IDataSource
	{
		private Fields fields = new Fields();
		public string Subject = "";
		public string From = "";
		public string To = "";
		public string CC = "";
		public DateTime SentOn = DateTime.MinValue;
		public string TextBody = "";
		public IBodyPart BodyPart = null;
		public IBodyPart HTMLBodyPart = null;
		public IBodyPart TextBodyPart = null;
		public BodyParts Attachments = new BodyParts();

		public Fields Fields { get { return fields; } }
		public IDataSource DataSource { get { return this; } }

		public ADODB.Stream GetStream()
		{
			return null;
		}

		public void OpenObject(object source, string interfaceName)
		{
			throw new COMException("The object cannot be opened: the Exchange store is not installed on this machine.", unchecked((int)0x80040E19));
		}

		public void Save()
		{
		}
	}
}
