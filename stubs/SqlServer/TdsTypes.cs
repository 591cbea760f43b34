// Stand-in for SQL Server, not the product: reads RPC parameter values and writes column and
// parameter values in their TDS forms (INTN, FLTN, DATETIMN, BITN, NVARCHAR and VARBINARY, the
// long ones as PLP).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
	public class TdsTypes
	{
		private static readonly DateTime dtBase = new DateTime(1900, 1, 1);
		private static readonly byte[] arCollation = new byte[] {0x09, 0x04, 0xD0, 0x00, 0x34};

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
				case 0x26: case 0x6D: case 0x6F: case 0x68:
				{
					i++;
					prm.TypeInfo = Slice(m, iStart, i - iStart);
					int iLen = m[i++];
					value = iLen == 0 ? null : ReadFixed(type, m, i, iLen);
					i += iLen;
					return value;
				}
				case 0x38: case 0x3E: case 0x3D: case 0x32: case 0x30: case 0x34: case 0x7F:
				{
					int iLen = type == 0x32 || type == 0x30 ? 1 : type == 0x34 ? 2 : type == 0x38 ? 4 : 8;
					prm.TypeInfo = new byte[] {(byte)(type == 0x3E ? 0x6D : type == 0x3D ? 0x6F : type == 0x32 ? 0x68 : 0x26), (byte)iLen};
					value = ReadFixed(type, m, i, iLen);
					i += iLen;
					return value;
				}
				case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
				{
					int iMax = BitConverter.ToUInt16(m, i);
					i += 2;
					bool bText = type != 0xA5 && type != 0xAD;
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
					return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Default.GetString(data);
				}
				default:
					throw new TSqlException(8016, "The stand-in does not read parameters of TDS type 0x" + type.ToString("X2") + ".");
			}
		}

		private static object ReadFixed(byte type, byte[] m, int i, int iLen)
		{
			switch (type)
			{
				case 0x6D: case 0x3E:
					return iLen == 4 ? (double)BitConverter.ToSingle(m, i) : BitConverter.ToDouble(m, i);
				case 0x6F: case 0x3D:
					if (iLen == 4)
						return dtBase.AddDays(BitConverter.ToUInt16(m, i)).AddMinutes(BitConverter.ToUInt16(m, i + 2));
					return dtBase.AddDays(BitConverter.ToInt32(m, i)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, i + 4) / 0.3));
				case 0x68: case 0x32:
					return m[i] != 0;
				default:
					if (iLen == 1) return (int)m[i];
					if (iLen == 2) return (int)BitConverter.ToInt16(m, i);
					if (iLen == 4) return BitConverter.ToInt32(m, i);
					return BitConverter.ToInt64(m, i);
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

		/// <summary>
		/// Writes an output value in the form of the parameter's own TYPE_INFO.
		/// </summary>
		public static void WriteParameterValue(Stream s, byte[] typeInfo, object value)
		{
			switch (typeInfo[0])
			{
				case 0x26: WriteValue(s, ColumnType.Int, value); break;
				case 0x6D: WriteValue(s, ColumnType.Float, value); break;
				case 0x6F: WriteValue(s, ColumnType.DateTime, value); break;
				case 0x68: WriteValue(s, ColumnType.Bit, value); break;
				default:
					bool bPlp = typeInfo[1] == 0xFF && typeInfo[2] == 0xFF;
					ColumnType type = typeInfo[0] == 0xA5 || typeInfo[0] == 0xAD ? ColumnType.VarBinary : ColumnType.NVarChar;
					if (bPlp)
					{
						WriteValue(s, type, value);
						break;
					}
					if (value == null || value == DBNull.Value)
					{
						Write(s, new byte[] {0xFF, 0xFF});
						break;
					}
					byte[] data = type == ColumnType.NVarChar ? Encoding.Unicode.GetBytes(ToText(value)) : (byte[])value;
					Write(s, BitConverter.GetBytes((ushort)data.Length));
					Write(s, data);
					break;
			}
		}
	}
}
