// Stand-in for SQL Server, not the product: speaks enough TDS 7.4 on a loopback port for the
// managed SqlClient (PRELOGIN without encryption, LOGIN7 with any SQL login, SQL batches, RPC
// calls to procedures and sp_executesql, output parameters, errors) and answers SQL Server
// Browser requests over UDP. Statements run through TSqlRunner on SQLite, one file a database
// (the lowercased name with .sqlite) in the data folder from its setting.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
	/// <summary>
	/// Listens on a loopback port for TDS connections and runs each accepted client on its own
	/// background thread; it can also answer SQL Server Browser requests on a UDP port. Each
	/// Connection reassembles packets into whole messages and dispatches them by message type to
	/// the prelogin, login, batch, RPC or attention handler. The handler's reply is a token stream
	/// built by TokenWriter, which Send splits back into packets. Login opens the per-connection
	/// TSqlRunner that later batches and RPC calls run their statements through.
	/// </summary>
	public class TdsServer
	{
		private const int PACKET_SIZE = 4096;
		private TcpListener listener;
		private UdpClient browser;
		private string strDataDir;
		private int iPort;

		public TdsServer(int port, int browserPort, string dataDir)
		{
			iPort = port;
			strDataDir = Path.GetFullPath(dataDir);
			listener = new TcpListener(IPAddress.Loopback, port);
			if (browserPort > 0)
				browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, browserPort));
		}

		public void Start()
		{
			listener.Start();
			Thread th = new Thread(new ThreadStart(AcceptLoop));
			th.IsBackground = true;
			th.Start();
			if (browser != null)
			{
				th = new Thread(new ThreadStart(BrowserLoop));
				th.IsBackground = true;
				th.Start();
			}
		}

		public void Stop()
		{
			listener.Stop();
			if (browser != null)
				browser.Close();
		}

		private void AcceptLoop()
		{
			try
			{
				while (true)
				{
					Connection conn = new Connection(listener.AcceptTcpClient(), strDataDir);
					Thread th = new Thread(new ThreadStart(conn.Serve));
					th.IsBackground = true;
					th.Start();
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// SQL Server Browser: a broadcast or unicast request (0x02, 0x03, 0x04) is answered with
		/// the one instance and its TCP port.
		/// </summary>
		private void BrowserLoop()
		{
			try
			{
				while (true)
				{
					IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
					byte[] request = browser.Receive(ref remote);
					if (request.Length == 0 || request[0] < 2 || request[0] > 4)
						continue;
					// Every request gets the same single default instance with a fixed version
					// string. The instance name a 0x04 request asks for is never compared, whereas
					// SQL Server Browser answers that request only for a matching instance.
					byte[] text = Encoding.ASCII.GetBytes("ServerName;" + Dns.GetHostName().ToUpper() + ";InstanceName;MSSQLSERVER;IsClustered;No;Version;16.0.1000.6;tcp;" + iPort + ";;");
					byte[] response = new byte[text.Length + 3];
					response[0] = 0x05;
					response[1] = (byte)(text.Length & 0xFF);
					response[2] = (byte)(text.Length >> 8);
					Array.Copy(text, 0, response, 3, text.Length);
					browser.Send(response, response.Length, remote);
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// One client connection: reads TDS messages and answers each with a token stream.
		/// </summary>
		private class Connection
		{
			private TcpClient client;
			private NetworkStream stream;
			private string strDataDir;
			private TSqlRunner runner;
			private byte bPacketId = 1;

			public Connection(TcpClient client, string dataDir)
			{
				this.client = client;
				stream = client.GetStream();
				strDataDir = dataDir;
			}

			public void Serve()
			{
				try
				{
					while (true)
					{
						byte type;
						byte[] message = ReadMessage(out type);
						if (message == null)
							break;
						switch (type)
						{
							case 0x12: Send(PreLoginResponse()); break;
							case 0x10: Send(Login(message)); break;
							case 0x01: Send(Batch(message)); break;
							case 0x03: Send(Rpc(message)); break;
							case 0x06: Send(Attention()); break;
						}
					}
				}
				catch (IOException)
				{
				}
				catch (SocketException)
				{
				}
				finally
				{
					if (runner != null)
						runner.Dispose();
					client.Close();
				}
			}

			#region Packets

			private byte[] ReadExact(int iCount)
			{
				byte[] buffer = new byte[iCount];
				int iRead = 0;
				while (iRead < iCount)
				{
					int n = stream.Read(buffer, iRead, iCount - iRead);
					if (n <= 0)
						return null;
					iRead += n;
				}
				return buffer;
			}

			private byte[] ReadMessage(out byte type)
			{
				MemoryStream message = new MemoryStream();
				type = 0;
				while (true)
				{
					byte[] header = ReadExact(8);
					if (header == null)
						return null;
					type = header[0];
					int iLength = (header[2] << 8) | header[3];
					byte[] payload = ReadExact(iLength - 8);
					if (payload == null)
						return null;
					message.Write(payload, 0, payload.Length);
					if ((header[1] & 0x01) != 0)
						return message.ToArray();
				}
			}

			private void Send(byte[] data)
			{
				int iOffset = 0;
				do
				{
					int iChunk = Math.Min(PACKET_SIZE - 8, data.Length - iOffset);
					byte[] packet = new byte[iChunk + 8];
					packet[0] = 0x04;
					packet[1] = (byte)(iOffset + iChunk >= data.Length ? 0x01 : 0x00);
					packet[2] = (byte)((iChunk + 8) >> 8);
					packet[3] = (byte)((iChunk + 8) & 0xFF);
					packet[5] = 0x33;
					packet[6] = bPacketId++;
					Array.Copy(data, iOffset, packet, 8, iChunk);
					stream.Write(packet, 0, packet.Length);
					iOffset += iChunk;
				}
				while (iOffset < data.Length);
			}

			#endregion

			private static byte[] Attention()
			{
				TokenWriter w = new TokenWriter();
				w.Done(0xFD, 0x20, 0, false);
				return w.ToArray();
			}

			#region Login

			private static byte[] PreLoginResponse()
			{
				// VERSION (6 bytes), ENCRYPTION = not supported, INSTOPT, MARS off
				return new byte[] {
					0x00, 0x00, 0x15, 0x00, 0x06,
					0x01, 0x00, 0x1B, 0x00, 0x01,
					0x02, 0x00, 0x1C, 0x00, 0x01,
					0x04, 0x00, 0x1D, 0x00, 0x01,
					0xFF,
					0x10, 0x00, 0x03, 0xE8, 0x00, 0x00,
					0x02,
					0x00,
					0x00 };
			}

			/// <summary>
			/// The user name and password in LOGIN7 are never read, so any login succeeds, unlike
			/// SQL Server, which refuses a login it cannot authenticate.
			/// </summary>
			private byte[] Login(byte[] login)
			{
				int iOffset = BitConverter.ToUInt16(login, 68);
				int iLength = BitConverter.ToUInt16(login, 70);
				string strDatabase = iLength > 0 ? Encoding.Unicode.GetString(login, iOffset, iLength * 2) : "master";
				TokenWriter w = new TokenWriter();
				try
				{
					runner = new TSqlRunner(Path.Combine(strDataDir, strDatabase.ToLower() + ".sqlite"));
				}
				catch (Exception ex)
				{
					w.Error(4060, "Cannot open database \"" + strDatabase + "\" requested by the login. " + ex.Message);
					w.Done(0xFD, 0x02, 0, false);
					return w.ToArray();
				}
				w.EnvChange(1, strDatabase, "master");
				w.EnvChangeCollation();
				// The packet size is fixed at 4096 whatever the client asked for, whereas SQL
				// Server adopts the size the client requests in LOGIN7.
				w.EnvChange(4, PACKET_SIZE.ToString(), PACKET_SIZE.ToString());
				// LOGINACK: interface SQL, TDS 7.4, program name and version
				MemoryStream ack = new MemoryStream();
				ack.WriteByte(0x01);
				ack.Write(new byte[] {0x74, 0x00, 0x00, 0x04}, 0, 4);
				TokenWriter.WriteBVarChar(ack, "Microsoft SQL Server");
				ack.Write(new byte[] {16, 0, 0x03, 0xE8}, 0, 4);
				w.Token(0xAD, ack.ToArray());
				w.Done(0xFD, 0, 0, false);
				return w.ToArray();
			}

			#endregion

			#region Requests

			/// <summary>
			/// Skips ALL_HEADERS, whose first DWORD is its own total length.
			/// </summary>
			private static int SkipHeaders(byte[] message)
			{
				return (int)BitConverter.ToUInt32(message, 0);
			}

			private byte[] Batch(byte[] message)
			{
				int iStart = SkipHeaders(message);
				string sql = Encoding.Unicode.GetString(message, iStart, message.Length - iStart);
				TokenWriter w = new TokenWriter();
				ArrayList results = new ArrayList();
				try
				{
					runner.ExecuteBatch(sql, results);
					w.Results(results, 0xFD, true);
				}
				catch (TSqlException ex)
				{
					w.Results(results, 0xFD, false);
					w.Error(ex.Number, ex.Message);
					w.Done(0xFD, 0x02, 0, false);
				}
				return w.ToArray();
			}

			private byte[] Rpc(byte[] message)
			{
				int i = SkipHeaders(message);
				string strName;
				int iNameLength = BitConverter.ToUInt16(message, i);
				i += 2;
				if (iNameLength == 0xFFFF)
				{
					int iProcId = BitConverter.ToUInt16(message, i);
					i += 2;
					// Only procedure ID 10 is mapped to a name. Other well-known IDs, such as
					// those for sp_prepare and sp_execute, become sp_procid_ names, while SQL
					// Server runs them as its system procedures.
					strName = iProcId == 10 ? "sp_executesql" : "sp_procid_" + iProcId;
				}
				else
				{
					strName = Encoding.Unicode.GetString(message, i, iNameLength * 2);
					i += iNameLength * 2;
				}
				i += 2;
				ArrayList parameters = new ArrayList();
				while (i < message.Length)
				{
					SqlParam prm = new SqlParam();
					int iLen = message[i++];
					prm.Name = Encoding.Unicode.GetString(message, i, iLen * 2);
					i += iLen * 2;
					prm.Output = (message[i++] & 0x01) != 0;
					prm.Value = TdsTypes.ReadParameter(message, ref i, prm);
					parameters.Add(prm);
				}

				TokenWriter w = new TokenWriter();
				ArrayList results = new ArrayList();
				try
				{
					runner.ExecuteProcedure(strName, parameters, results);
					w.Results(results, 0xFF, false);
					for (int p = 0; p < parameters.Count; p++)
					{
						SqlParam prm = (SqlParam)parameters[p];
						if (prm.Output)
							w.ReturnValue(p, prm);
					}
					w.Done(0xFE, 0, 0, false);
				}
				catch (TSqlException ex)
				{
					w.Results(results, 0xFF, false);
					w.Error(ex.Number, ex.Message);
					w.Done(0xFE, 0x02, 0, false);
				}
				return w.ToArray();
			}

			#endregion
		}

		/// <summary>
		/// Builds a token stream: result sets, DONE tokens, errors, environment changes.
		/// </summary>
		private class TokenWriter
		{
			private MemoryStream ms = new MemoryStream();

			public byte[] ToArray()
			{
				return ms.ToArray();
			}

			public static void WriteBVarChar(Stream s, string text)
			{
				s.WriteByte((byte)text.Length);
				byte[] b = Encoding.Unicode.GetBytes(text);
				s.Write(b, 0, b.Length);
			}

			private void UShort(int value)
			{
				ms.WriteByte((byte)(value & 0xFF));
				ms.WriteByte((byte)((value >> 8) & 0xFF));
			}

			private void Bytes(byte[] b)
			{
				ms.Write(b, 0, b.Length);
			}

			public void Token(byte token, byte[] data)
			{
				ms.WriteByte(token);
				UShort(data.Length);
				Bytes(data);
			}

			public void EnvChange(byte type, string newValue, string oldValue)
			{
				MemoryStream env = new MemoryStream();
				env.WriteByte(type);
				WriteBVarChar(env, newValue);
				WriteBVarChar(env, oldValue);
				Token(0xE3, env.ToArray());
			}

			public void EnvChangeCollation()
			{
				Token(0xE3, new byte[] {0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00});
			}

			public void Done(byte token, int status, long count, bool bCount)
			{
				Done(token, status, count, bCount, 0xC1);
			}

			public void Done(byte token, int status, long count, bool bCount, int curcmd)
			{
				ms.WriteByte(token);
				UShort(status | (bCount ? 0x10 : 0));
				// the current command: SELECT (0xC1) for a result set, INSERT (0xC3) for a row count
				UShort(curcmd);
				Bytes(BitConverter.GetBytes(count));
			}

			public void Error(int number, string message)
			{
				MemoryStream err = new MemoryStream();
				err.Write(BitConverter.GetBytes(number), 0, 4);
				err.WriteByte(1);
				err.WriteByte(16);
				err.Write(BitConverter.GetBytes((ushort)message.Length), 0, 2);
				byte[] text = Encoding.Unicode.GetBytes(message);
				err.Write(text, 0, text.Length);
				WriteBVarChar(err, "SQLSTANDIN");
				WriteBVarChar(err, "");
				err.Write(BitConverter.GetBytes(1), 0, 4);
				Token(0xAA, err.ToArray());
			}

			public void ReturnValue(int ordinal, SqlParam prm)
			{
				ms.WriteByte(0xAC);
				UShort(ordinal);
				WriteBVarChar(ms, prm.Name);
				ms.WriteByte(0x01);
				Bytes(new byte[] {0, 0, 0, 0, 0, 0});
				Bytes(prm.TypeInfo);
				TdsTypes.WriteValue(ms, ColumnType.Int, prm.Value);
			}

			/// <summary>
			/// Each result is a result set (COLMETADATA, ROWs, DONE with the row count), a row
			/// count, or null for a statement without one. The last DONE of a batch has no MORE
			/// flag when bFinal is set.
			/// </summary>
			public void Results(ArrayList results, byte doneToken, bool bFinal)
			{
				for (int r = 0; r < results.Count; r++)
				{
					int iMore = (bFinal && r == results.Count - 1) ? 0 : 0x01;
					if (results[r] is ResultSet)
					{
						ResultSet rs = (ResultSet)results[r];
						ms.WriteByte(0x81);
						UShort(rs.Names.Length);
						for (int c = 0; c < rs.Names.Length; c++)
						{
							Bytes(new byte[] {0, 0, 0, 0, 0x09, 0x00});
							Bytes(TdsTypes.TypeInfo(rs.Types[c]));
							WriteBVarChar(ms, rs.Names[c]);
						}
						foreach (object[] row in rs.Rows)
						{
							ms.WriteByte(0xD1);
							for (int c = 0; c < row.Length; c++)
								TdsTypes.WriteValue(ms, rs.Types[c], row[c]);
						}
						Done(doneToken, iMore, rs.Rows.Count, true);
					}
					else if (results[r] is int)
						Done(doneToken, iMore, (int)results[r], true, 0xC3);
					else
						Done(doneToken, iMore, 0, false);
				}
				if (bFinal && results.Count == 0)
					Done(doneToken, 0, 0, false);
			}
		}
	}
}
