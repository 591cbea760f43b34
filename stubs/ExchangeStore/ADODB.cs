// Stand-in for the ADODB COM library, not it: the classes and members exchdb calls. There is no
// Exchange store (Exoledb.DataSource) here, so opening a connection, recordset or record fails
// with a COMException, as it does on a machine without Exchange. Nothing that needs an opened
// store can run, so those members have the plainest bodies.
using System;
using System.Runtime.InteropServices;

namespace ADODB
{
	public enum CursorTypeEnum { adOpenKeyset = 1 }
	public enum LockTypeEnum { adLockOptimistic = 3 }
	public enum AffectEnum { adAffectCurrent = 1 }
	public enum ConnectModeEnum { adModeRead = 1 }
	public enum RecordCreateOptionsEnum { adFailIfNotExists = -1 }
	public enum RecordOpenOptionsEnum { adOpenRecordUnspecified = -1 }
	public enum StreamTypeEnum { adTypeBinary = 1, adTypeText = 2 }
	public enum SaveOptionsEnum { adSaveCreateOverWrite = 2 }

	internal class Store
	{
		internal static COMException NotAvailable(string strWhat)
		{
			return new COMException("Provider cannot be found: the Exchange store (Exoledb.DataSource) is not installed on this machine. " + strWhat, unchecked((int)0x800A0E7A));
		}
	}

	public class Connection
	{
		public string Provider = "";
		public int State = 0;

		public void Open(string connectionString, string userId, string password, int options)
		{
			throw Store.NotAvailable(connectionString);
		}

		public void Close()
		{
			State = 0;
		}
	}

	public class Recordset
	{
		public int State = 0;
		public bool EOF = true;

		public void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType)
		{
			throw Store.NotAvailable(Convert.ToString(source));
		}

		public void MoveNext()
		{
		}

		public void Delete(AffectEnum affectRecords)
		{
		}

		public void Close()
		{
			State = 0;
		}
	}

	public class Record
	{
		public void Open(object source, object activeConnection, ConnectModeEnum mode, RecordCreateOptionsEnum createOptions, RecordOpenOptionsEnum options, string userName, string password)
		{
			throw Store.NotAvailable(Convert.ToString(source));
		}
	}

	public class Stream
	{
		public StreamTypeEnum Type = StreamTypeEnum.adTypeBinary;

		public int Size
		{
			get { return 0; }
		}

		public object Read(int numBytes)
		{
			return null;
		}

		public string ReadText(int numChars)
		{
			return "";
		}

		public void SaveToFile(string fileName, SaveOptionsEnum options)
		{
		}

		public void Close()
		{
		}
	}
}
