/*
 * Caches thumbnails on disk as records appended to one data file, with a separate index file
 * mapping a hash of each image filename to the byte offset of its record. The constructor loads
 * the index if the cache folder already exists and opens the data file for exclusive read-write
 * access. Reads and writes seek in that file under a lock that all instances share, and Dispose
 * writes the index back and closes the file. Because the Obsolete attribute has error set, any use
 * of the type fails to compile.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;

namespace ZalroLia.PhotoManager
{
	[Obsolete ("This class is no longer in use.", true)]
	public class ThumbnailCache : IDisposable
	{
		#region Fields
		private static object _cacheLockOb=new object();

		private const string INDEXFILENAME="Thumbs.idx";
		private const string DBFILENAME="Thumbs.dbx";

		private string _thumbFolder;
		private FileStream _dbFile;
		private Hashtable _thumbIdx=new Hashtable();
		private bool _cacheModified=false;
		#endregion

		#region Constructors
		internal ThumbnailCache(string appDataFolder)
		{
			// appDataFolder is concatenated as it is, so it must end with a path separator.
			_thumbFolder=appDataFolder+"ThumbDB\\";

			if (!Directory.Exists(_thumbFolder))
			{
				Directory.CreateDirectory(_thumbFolder);
			}
			else
			{lock (_cacheLockOb)
			{
				// The lock is reentrant, so LoadCacheIndex taking it again on the same thread does
				// not block.
				LoadCacheIndex();
			}}

			_dbFile=File.Open(_thumbFolder+DBFILENAME, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
		}
		#endregion

		#region Attributes
		
		internal bool CacheModified
		{
			get {return _cacheModified;}
		}
		#endregion

		#region Methods
		internal Bitmap GetCachedImage(string imageFilename, ref long fileSize, ref Size imageSize)
		{lock(_cacheLockOb) {
			ulong nameHash=HashName(imageFilename);
			
			if (!_thumbIdx.ContainsKey(nameHash))
			{
				return null;
			}

			long filePos=(long)_thumbIdx[nameHash];
			_dbFile.Seek(filePos,SeekOrigin.Begin);

			BinaryReader r=new BinaryReader(_dbFile);
			
			// Record layout, as SetCachedImage writes it: Int64 file size, Int32 width, Int32
			// height, Int32 byte count, then that many JPEG bytes.
			fileSize=r.ReadInt64();
			int width=r.ReadInt32();
			int height=r.ReadInt32();
			imageSize=new Size(width, height);
			int imageLength=r.ReadInt32();
			
			byte[] imageData=r.ReadBytes(imageLength);

			MemoryStream bitStream=new MemoryStream(imageData);
			// The bitmap is copied so the returned image no longer depends on the stream it was
			// decoded from; the decoded image itself is released.
			using (Image decoded=Bitmap.FromStream(bitStream))
			{
				return new Bitmap(decoded);
			}
			
		}}

		internal void SetCachedImage(string imageFilename, long fileSize, Size imageSize, Image image)
		{lock(_cacheLockOb) {
			ulong nameHash=HashName(imageFilename);
			// A hash that is already present, whether from the same name or a colliding one,
			// leaves the existing record in place.
			if (_thumbIdx.ContainsKey(nameHash))
			{
				return; // image is already cached.
			}
			
			// seek to end of file
			long filePos=_dbFile.Seek(0L,SeekOrigin.End);

			// save file index info
			_thumbIdx.Add(nameHash, filePos);

			// write data
			MemoryStream bitStream=new MemoryStream();
			image.Save(bitStream, ImageFormat.Jpeg);

			// GetBuffer can return more bytes than were written, so only Length bytes are stored
			// below.
			byte[] imageData=bitStream.GetBuffer();

			BinaryWriter w=new BinaryWriter(_dbFile);
			w.Write(fileSize);
			w.Write(imageSize.Width);
			w.Write(imageSize.Height);
			
			w.Write((int)bitStream.Length);
			w.Write(imageData, 0, (int)bitStream.Length);
			_dbFile.Flush();

			_cacheModified=true;
		}}


		private void LoadCacheIndex()
		{lock (_cacheLockOb)	{
			string indexFilename=_thumbFolder+INDEXFILENAME;
			if (!File.Exists(indexFilename))
			{
				return;
			}

			FileStream indexFile=File.Open(indexFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
			BinaryReader reader=new BinaryReader(indexFile);
			
			// Index layout: an Int32 entry count, then that many pairs of a UInt64 name hash and
			// an Int64 offset.
			int entryCount=reader.ReadInt32();
			_thumbIdx=new Hashtable(entryCount);

			for (int i=0; i<entryCount; i++)
			{
				ulong nameHash=reader.ReadUInt64();
				long filePos=reader.ReadInt64();
				_thumbIdx.Add(nameHash, filePos);
			}

			indexFile.Close();
			_cacheModified=false;

		}}

		internal void SaveCacheIndex()
		{	lock (_cacheLockOb)	{

			// OpenOrCreate does not truncate, so a shorter index leaves old bytes at the end, but
			// readers stop after the stored count and never reach them.
			FileStream indexFile=File.Open(_thumbFolder+INDEXFILENAME, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
			BinaryWriter writer=new BinaryWriter(indexFile);
			writer.Write(_thumbIdx.Count);
			
			foreach (ulong nameHash in _thumbIdx.Keys)
			{
				writer.Write(nameHash);
				writer.Write((long)_thumbIdx[nameHash]);
			}

			indexFile.Close();
			_cacheModified=false;
		}}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			SaveCacheIndex();
			_dbFile.Close();
		}

		#endregion

		private ulong HashName(string name)
		{
			// This function implements the Djb2 hash function.
			// catches overflow quietly
			ulong hash=5381;

			for (int i=0; i<name.Length; i++)
			{
				int c=name[i];
				// Multiplies by 33 and adds the character code, wrapping on overflow; for "a" (97)
				// this gives 5381*33+97 = 177670.
				hash=((hash<<5)+hash)+(ulong)c;
			}

			return hash;
		}
	}
}
