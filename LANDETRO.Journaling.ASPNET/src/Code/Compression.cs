/*
 * Converts byte arrays to gzip form and back, entirely in memory, through SharpZipLib streams.
 * Both methods log the sizes and rethrow ZipException as ApplicationException; other exceptions
 * pass through unchanged.
 */
using System;
using System.Diagnostics;
using System.IO;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;

namespace LANDETRO.Journaling.ASPNET.Code
{
	public class Compression
	{
		private const string strCat = "Compression";
		public static byte[] Compress(byte[] baSource)
		{
			Trace.WriteLine("Compress. Size: "+baSource.Length,strCat);
			byte[] baCompressed = null;
			try
			{
				MemoryStream s = new MemoryStream();
				GZipOutputStream gzOutputStream = new GZipOutputStream(s);
				gzOutputStream.Write(baSource,0,baSource.Length);
				// Finish writes the remaining data and the gzip trailer while leaving s open for
				// the read-back that follows.
				gzOutputStream.Finish();
				s.Position=0;
				baCompressed = new byte[s.Length];
				s.Read(baCompressed,0,baCompressed.Length);
				s.Close();
			}
			catch (ZipException e)
			{
				Trace.WriteLine("Error-Compress: "+e.Message,strCat);
				throw new ApplicationException("Compression error",e);
			}
			Trace.WriteLine("Compress. Result: "+baCompressed.Length,strCat);
			return baCompressed;
		}

		public static byte[] Decompress(byte[] baSource)
		{
			Trace.WriteLine("Decompress. Size: "+baSource.Length,strCat);
			byte[] baDecompressed = null;
			try
			{

				MemoryStream s = new MemoryStream(baSource);
				Stream gzInputStream = new GZipInputStream(s);

				MemoryStream outputStream = new MemoryStream();
				int size = 2048;
				byte[] writeData = new byte[2048];
				while(true)
				{
					// Chunks are copied until Read returns 0 at the end of the gzip data.
					size = gzInputStream.Read(writeData, 0, size);
					if(size > 0)
					{
						outputStream.Write(writeData, 0, size);
					}
					else
					{
						break;
					};
				};
				gzInputStream.Close();
				s.Close();
				outputStream.Flush();			
				outputStream.Position = 0;

				// The output stream is rewound, then copied into an array of exactly its length.
				baDecompressed = new byte[outputStream.Length];
				outputStream.Read(baDecompressed,0,baDecompressed.Length);
				outputStream.Close();
			}
			catch (ZipException e)
			{
				Trace.WriteLine("Error-Decompress: "+e.Message,strCat);
				throw new ApplicationException("Decompression error",e);
			}
			Trace.WriteLine("Decompress. Result: "+baDecompressed.Length,strCat);
			return baDecompressed;
		}
	}
}
