/*
 * Fetches HTTP responses into local files with HttpWebRequest. downloadWMSURL and postURL copy the
 * whole response byte by byte; the first can go through an authenticated proxy, and the second
 * sends a POST with no body. downloadURL instead expects a 4-byte length at the start of the
 * response and copies only that framed payload. Each method logs failures and returns false
 * instead of throwing.
 */
using System;
using System.Net;
using System.IO;

namespace valneza
{
	/// <summary>
	/// Summary description for URLDownloader.
	/// </summary>
	public class URLDownloader
	{
		public URLDownloader()
		{
		}

		public bool downloadWMSURL(string url, string filename, string proxyaddress, string proxyuser, string proxypwd)
		{
			try
			{
				WebProxy webProxy = null;
				HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
				// An empty proxyaddress leaves the request's default proxy unchanged.
				if (proxyaddress.Length > 0)
				{
					webProxy = new WebProxy();
					webProxy.Address = new System.Uri(proxyaddress);
					webProxy.Credentials = new NetworkCredential(proxyuser, proxypwd);
					webRequest.Proxy = webProxy;
				}
				HttpWebResponse httpResponse = webRequest.GetResponse() as HttpWebResponse;
				Stream resStream = httpResponse.GetResponseStream();

				FileStream outStream = new FileStream( filename, FileMode.Create,
					FileAccess.Write, FileShare.ReadWrite );
				BinaryReader brIn = new BinaryReader(resStream);
				BinaryWriter bw = new BinaryWriter(outStream);
				try
				{
					// Copies one byte at a time until ReadByte throws at end of stream; that
					// exception is the loop's only exit and is swallowed, any other one fails the download.
					while (true)
					{
						bw.Write(brIn.ReadByte());
					}
				}
				catch(EndOfStreamException)
				{
				}

				bw.Close();
				outStream.Close();
				brIn.Close();
				return true;
			}
			catch(Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("URLDownloader.downloadWMSURL", ex, url);
				return false;
			}
		}

		public bool downloadURL(string url, string filename)
		{
			int block = 0;
			bool done = true;
			try
			{
				HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
				HttpWebResponse httpResponse = webRequest.GetResponse() as HttpWebResponse;
				Stream resStream = httpResponse.GetResponseStream();

				FileStream outStream = new FileStream( filename, FileMode.Create,
					FileAccess.Write, FileShare.ReadWrite );
				BinaryReader brIn = new BinaryReader(resStream);
				BinaryWriter bw = new BinaryWriter(outStream);
				try
				{
					// The length is read little-endian and counts its own 4 bytes, so the payload
					// is length minus 4.
					int length = brIn.ReadInt32();
					// The length prefix is written back to the file unless the filename contains
					// ".jpeg", so .jpeg files get only the payload.
					if(filename.IndexOf(".jpeg") < 0)
						bw.Write(length);
					// Payload after the length is copied in 1024-byte blocks plus a remainder,
					// e.g. length = 2052 gives 2 blocks and 0 left over.
					int blocks = (length-4)/1024;
					byte[] bt;
					for(block =0;block<blocks;block++){
						// If the stream ends early, ReadBytes returns a shorter array, the Write
						// of 1024 bytes throws, and the inner catch makes the method return false.
						bt = brIn.ReadBytes(1024);
						bw.Write(bt,0,1024);
					}
					// For example, length 1030 gives 1 block and 2 remaining bytes.
					Int32 remain = (length-4) - blocks*1024;
					bt=brIn.ReadBytes(remain);
					bw.Write(bt,0,remain);
				}
				catch(Exception e)
				{
					GarsaLix.GARLERALogger.LogError("URLDownloader.downloadURL", e, url);
					done = false;
				}

				// After an inner failure the partial file is still flushed and closed, so it stays
				// on disk while false is returned.
				bw.Flush();
				outStream.Flush();
				outStream.Close();
				httpResponse.Close();
				return done;
			}
			catch(Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("URLDownloader.downloadURL", ex, url);
				return false;
			}
		}

		public bool postURL(string url, string filename)
		{
			try
			{
				HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
				webRequest.Method="POST";
				HttpWebResponse httpResponse = webRequest.GetResponse() as HttpWebResponse;
				Stream resStream = httpResponse.GetResponseStream();

				FileStream outStream = new FileStream( filename, FileMode.Create,
					FileAccess.Write, FileShare.ReadWrite );
				BinaryReader brIn = new BinaryReader(resStream);
				BinaryWriter bw = new BinaryWriter(outStream);
				try
				{
					while (true)
					{
						bw.Write(brIn.ReadByte());
					}
				}
				catch(EndOfStreamException)
				{
				}

				bw.Flush();
				outStream.Flush();
				outStream.Close();
				httpResponse.Close();
				return true;
			}
			catch(Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("URLDownloader.postURL", ex, url);
				return false;
			}
		}
	
	}
}
