// Stand-in for the ADODB COM library, not it: the classes and members exchdb calls. There is no
// Exchange store (Exoledb.DataSource) here, so opening a connection, recordset or record fails
// with a COMException, as it does on a machine without Exchange; a Stream holds bytes in memory.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ADODB
{
	public enum CursorTypeEnum { adOpenKeyset = 1 }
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

		public void Open(object source, object activeConnection, CursorTypeEnum cursorType)
		{
			throw Store.NotAvailable(Convert.ToString(source));
		}

		public void MoveNext()
		{
			throw Store.NotAvailable("MoveNext");
		}

		public void Delete(AffectEnum affectRecords)
		{
			throw Store.NotAvailable("Delete");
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

	/// <summary>
	/// Bytes in memory, read whole as binary or line by line as text.
	/// </summary>
	public class Stream
	{
		private byte[] arData;
		private int iPosition = 0;
		public StreamTypeEnum Type = StreamTypeEnum.adTypeBinary;

		public Stream(byte[] data)
		{
			arData = data;
		}

		public int Size
		{
			get { return arData.Length; }
		}

		public object Read(int numBytes)
		{
			int iCount = Math.Min(numBytes, arData.Length - iPosition);
			byte[] b = new byte[iCount];
			Array.Copy(arData, iPosition, b, 0, iCount);
			iPosition += iCount;
			return b;
		}

		/// <summary>
		/// Reads one line (-2, adReadLine) without its line end; "" at the end of the stream.
		/// </summary>
		public string ReadText(int numChars)
		{
			string strRest = Encoding.ASCII.GetString(arData, iPosition, arData.Length - iPosition);
			int iEnd = strRest.IndexOf("\r\n");
			string strLine = iEnd >= 0 ? strRest.Substring(0, iEnd) : strRest;
			iPosition += Encoding.ASCII.GetByteCount(strLine) + (iEnd >= 0 ? 2 : 0);
			return strLine;
		}

		public void SaveToFile(string fileName, SaveOptionsEnum options)
		{
			File.WriteAllBytes(fileName, arData);
		}

		public void Close()
		{
		}
	}
}
