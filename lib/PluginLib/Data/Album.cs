using System.Collections.Generic;

namespace ZalroLia.Data
{
	/// <summary>
	/// A named group of image files, held by their ids.
	/// </summary>
	public class Album
	{
		private int _id;
		private string _name;
		private string _description;
		private List<int> _imageFileIDs = new List<int>();

		public Album(int id, string name, string description)
		{
			_id = id;
			_name = name;
			_description = description;
		}

		public int ID
		{
			get { return _id; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string Description
		{
			get { return _description; }
		}

		public List<int> ImageFileIDs
		{
			get { return _imageFileIDs; }
		}
	}

	/// <summary>
	/// One image file on disk.
	/// </summary>
	public class ImageFile
	{
		private string _fileName;

		public ImageFile(string fileName)
		{
			_fileName = fileName;
		}

		public string FileName
		{
			get { return _fileName; }
		}
	}
}
