// Stand-in for SQL Server, not the product: reads RPC parameter values (INTN, FLTN, DATETIMN,
// NVARCHAR and VARBINARY, as SqlClient sends the archiver's) and writes column and output values
// in their TDS forms (INTN, FLTN, DATETIMN, BITN, NVARCHAR and VARBINARY, the long ones as PLP).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	public class TdsTypes
	{
		private static readonly DateTime dtBase = new DateTime(1900, 1, 1);

		public static byte[] TypeInfo(ColumnType type)
		{
			switch (type)
			{
				case ColumnType.Int: return new byte[] {0x26, 4};
				case ColumnType.Float: return new byte[] {0x6D, 8};
				case ColumnType.DateTime: return new byte[] {0x6F, 8};
				case ColumnType.Bit: return new byte[] {0x68, 1};
				case ColumnType.VarBinary: return new byte[] {0xA5, 0xFF, 0xFF};
				default: return new byte[] {0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34};
			}
		}

		public static void WriteValue(Stream s, ColumnType type, object value)
		{
			if (type == ColumnType.NVarChar || type == ColumnType.VarBinary)
			{
				if (value == DBNull.Value || value == null)
				{
					Write(s, BitConverter.GetBytes(ulong.MaxValue));
					return;
				}
				byte[] data = type == ColumnType.NVarChar ? Encoding.Unicode.GetBytes(ToText(value)) : (byte[])value;
				Write(s, BitConverter.GetBytes((ulong)data.Length));
				if (data.Length > 0)
				{
					Write(s, BitConverter.GetBytes((uint)data.Length));
					Write(s, data);
				}
				Write(s, BitConverter.GetBytes((uint)0));
				return;
			}
			if (value == DBNull.Value || value == null)
			{
				s.WriteByte(0);
				return;
			}
			byte[] b;
			switch (type)
			{
				case ColumnType.Int: b = BitConverter.GetBytes(Convert.ToInt32(value)); break;
				case ColumnType.Float: b = BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
				case ColumnType.Bit: b = new byte[] {(byte)(Convert.ToBoolean(value) ? 1 : 0)}; break;
				default:
					DateTime dt = TSqlRunner.ParseDate(value);
					b = new byte[8];
					BitConverter.GetBytes((dt.Date - dtBase).Days).CopyTo(b, 0);
					BitConverter.GetBytes((uint)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3)).CopyTo(b, 4);
					break;
			}
			s.WriteByte((byte)b.Length);
			Write(s, b);
		}

		private static string ToText(object value)
		{
			if (value is DateTime)
				return ((DateTime)value).ToString(TSqlRunner.DATE_FORMAT, CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static void Write(Stream s, byte[] b)
		{
			s.Write(b, 0, b.Length);
		}

		/// <summary>
		/// Reads a parameter's TYPE_INFO and value; the TYPE_INFO is kept for an output value.
		/// </summary>
		public static object ReadParameter(byte[] m, ref int i, SqlParam prm)
		{
			int iStart = i;
			byte type = m[i++];
			object value;
			switch (type)
			{
				case 0x26: case 0x6D: case 0x6F:
				{
					i++;
					prm.TypeInfo = Slice(m, iStart, i - iStart);
					int iLen = m[i++];
					value = iLen == 0 ? null : ReadFixed(type, m, i);
					i += iLen;
					return value;
				}
				case 0xE7: case 0xA5:
				{
					int iMax = BitConverter.ToUInt16(m, i);
					i += 2;
					bool bText = type == 0xE7;
					if (bText)
						i += 5;
					prm.TypeInfo = Slice(m, iStart, i - iStart);
					prm.IsString = bText;
					byte[] data;
					if (iMax == 0xFFFF)
						data = ReadPlp(m, ref i);
					else
					{
						int iLen = BitConverter.ToUInt16(m, i);
						i += 2;
						data = iLen == 0xFFFF ? null : Slice(m, i, iLen);
						if (data != null)
							i += iLen;
					}
					if (data == null || !bText)
						return data;
					return Encoding.Unicode.GetString(data);
				}
				default:
					// Any other parameter type fails with error 8016, whereas SQL Server accepts
					// parameters of every TDS data type.
					throw new TSqlException(8016, "The stand-in does not read parameters of TDS type 0x" + type.ToString("X2") + ".");
			}
		}

		private static object ReadFixed(byte type, byte[] m, int i)
		{
			switch (type)
			{
				case 0x6D:
					return BitConverter.ToDouble(m, i);
				case 0x6F:
					return dtBase.AddDays(BitConverter.ToInt32(m, i)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, i + 4) / 0.3));
				default:
					return BitConverter.ToInt32(m, i);
			}
		}

		private static byte[] ReadPlp(byte[] m, ref int i)
		{
			ulong total = BitConverter.ToUInt64(m, i);
			i += 8;
			if (total == ulong.MaxValue)
				return null;
			MemoryStream data = new MemoryStream();
			while (true)
			{
				int iChunk = (int)BitConverter.ToUInt32(m, i);
				i += 4;
				if (iChunk == 0)
					return data.ToArray();
				data.Write(m, i, iChunk);
				i += iChunk;
			}
		}

		private static byte[] Slice(byte[] m, int i, int iLen)
		{
			byte[] b = new byte[iLen];
			Array.Copy(m, i, b, 0, iLen);
			return b;
		}
	}
}
