using System;
using System.Text;

namespace LANDETRO.Journaling.Settings
{
	/// <summary>
	/// Keeps the database password out of plain sight in the settings file: each UTF-8 byte is
	/// mixed with a repeating key and the result is written as Base64. SimpleDecrypt undoes
	/// SimpleEncrypt.
	/// </summary>
	public class SimpleEncryption
	{
		private static readonly byte[] arKey = Encoding.ASCII.GetBytes("LANDETRO.Journaling");

		private static byte[] Mix(byte[] arData)
		{
			for (int i = 0; i < arData.Length; i++)
				arData[i] ^= arKey[i % arKey.Length];
			return arData;
		}

		public static string SimpleEncrypt(string strPlain)
		{
			if (strPlain == null || strPlain.Length == 0)
				return "";
			return Convert.ToBase64String(Mix(Encoding.UTF8.GetBytes(strPlain)));
		}

		public static string SimpleDecrypt(string strEncrypted)
		{
			if (strEncrypted == null || strEncrypted.Length == 0)
				return "";
			return Encoding.UTF8.GetString(Mix(Convert.FromBase64String(strEncrypted)));
		}
	}
}
