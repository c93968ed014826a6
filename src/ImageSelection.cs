/*
 * Keeps an ordered list of selected image files that may contain duplicates, and hands out copies
 * of that list.
 */
using System;
using System.Collections.Generic;

using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Holds the currently selected image files.
	/// </summary>
	public class ImageSelection : IImageSelection
	{
		private List<Data.ImageFile> _selection = new List<Data.ImageFile>();

		public ImageSelection()
		{
		}

		#region IImageSelection

		public int ImageCount
		{
			get
			{
				return _selection.Count;
			}														
		}

		public Data.ImageFile[] Images
		{
			get
			{
				// Copying into a new array means a caller that changes the returned array does not
				// change the selection.
				Data.ImageFile[] files = new Data.ImageFile[ImageCount];
				_selection.CopyTo(files);
				return files;
			}															
		}

		public void ClearSelection()
		{
			_selection.Clear();
		}

		public void AddImage(Data.ImageFile imageFile)
		{
			_selection.Add(imageFile);
		}

		public void AddImages(Data.ImageFile[] imageFiles)
		{
			_selection.AddRange(imageFiles);
		}

		public void RemoveImage(Data.ImageFile imageFile)
		{
			// Uses the list's default equality, and Remove takes out only the first match, so a
			// file added twice stays selected once.
			if (_selection.Contains(imageFile))
			{
				_selection.Remove(imageFile);
			}
		}

		#endregion
	}
}
