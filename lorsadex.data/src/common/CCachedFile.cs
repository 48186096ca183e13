/*
 * Keeps a file's bytes in memory. The path constructor reads the file straight away. CacheFile
 * reads it again only when the buffer is null or empty, or when forced, and on any read error it
 * logs and returns false.
 */
using System;
using System.IO;

using drabetia.share.utils;

namespace lorsadex.data.common
{
	[Serializable]
	public class CCachedFile
	{

		private string	pathFileName;
		private string	comment;

		private byte[] data;

		public CCachedFile()
		{
		}

		public CCachedFile(string pathFileName, string comment = null)
		{
			PathFileName	= pathFileName;
			Comment			= comment;
			CacheFile();
		}

		public string PathFileName
		{
			get { return pathFileName; }
			set { pathFileName = value; }
		}

		public string Comment
		{
			get { return comment; }
			set { comment = value; }
		}

		public byte[] Data
		{
			get => data;
			set => data = value;
		}

		/// <summary>
		/// Setting force clears the buffer first, so the read below runs even when data is already
		/// present. If that forced read fails, Data is left null.
		/// </summary>
		public bool CacheFile(bool force = false)
		{
			if (force)
				data = null;

			if (data == null || data.Length == 0)
			{
				try
				{
					// FileShare.None asks for exclusive access, so the open fails while another
					// handle has the file open, and the method returns false.
					using (var fileStream	= new FileStream(PathFileName, FileMode.Open, FileAccess.Read, FileShare.None))
					using (var memStream	= new MemoryStream())
					{
						fileStream.CopyTo(memStream);
						Data				= memStream.ToArray();
					}
				}
				catch (Exception e)
				{
					drabetia.share.utils.CLogger.Log.Error(e);
					return false;
				}
			}

			return true;
		}
	}
}
