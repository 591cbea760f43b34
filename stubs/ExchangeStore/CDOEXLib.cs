// Stand-in for the CDOEXLib COM library (CDO for Exchange), not it: the interfaces, classes and
// members exchdb calls, holding a message in memory. Opening a message from the Exchange store
// fails with a COMException, since the store is not on this machine.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace CDOEXLib
{
	public class Field
	{
		public object Value = null;
	}

	/// <summary>
	/// The message's properties by name; a missing one has a null Value.
	/// </summary>
	public class Fields
	{
		private Hashtable htFields = new Hashtable();

		public Field this[string name]
		{
			get
			{
				if (htFields[name] == null)
					htFields[name] = new Field();
				return (Field)htFields[name];
			}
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
		private ArrayList alParts = new ArrayList();

		public int Count { get { return alParts.Count; } }
		public IBodyPart this[int index] { get { return (IBodyPart)alParts[index - 1]; } }

		public IEnumerator GetEnumerator()
		{
			return alParts.GetEnumerator();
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

		/// <summary>
		/// The whole message as sent: its header fields, then the text body.
		/// </summary>
		public ADODB.Stream GetStream()
		{
			string str = "From: " + From + "\r\nTo: " + To + "\r\nSubject: " + Subject + "\r\n\r\n" + TextBody;
			return new ADODB.Stream(Encoding.ASCII.GetBytes(str));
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
