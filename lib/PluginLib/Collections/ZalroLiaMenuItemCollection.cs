using System;
using System.Collections.ObjectModel;

namespace ZalroLia.PluginLib.Collections
{
	public delegate void MenuCollectionEventHandler(object sender, MenuCollectionEventArgs e);

	/// <summary>
	/// The item that was added at, or removed from, Index.
	/// </summary>
	public class MenuCollectionEventArgs : EventArgs
	{
		private int _index;
		private IMenuItem _item;

		public MenuCollectionEventArgs(int index, IMenuItem item)
		{
			_index = index;
			_item = item;
		}

		public int Index
		{
			get { return _index; }
		}

		public IMenuItem Item
		{
			get { return _item; }
		}
	}

	/// <summary>
	/// The menu items of a menu. Every change is raised as an event so the host can mirror it
	/// into the native menu.
	/// </summary>
	public class ZalroLiaMenuItemCollection : Collection<IMenuItem>
	{
		public event MenuCollectionEventHandler ItemAdded;
		public event MenuCollectionEventHandler ItemRemoved;
		public event EventHandler CollectionCleared;

		public void AddRange(IMenuItem[] items)
		{
			foreach (IMenuItem item in items)
			{
				Add(item);
			}
		}

		protected override void InsertItem(int index, IMenuItem item)
		{
			base.InsertItem(index, item);
			if (ItemAdded != null)
				ItemAdded(this, new MenuCollectionEventArgs(index, item));
		}

		protected override void RemoveItem(int index)
		{
			IMenuItem item = this[index];
			base.RemoveItem(index);
			if (ItemRemoved != null)
				ItemRemoved(this, new MenuCollectionEventArgs(index, item));
		}

		protected override void SetItem(int index, IMenuItem item)
		{
			RemoveItem(index);
			InsertItem(index, item);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			if (CollectionCleared != null)
				CollectionCleared(this, EventArgs.Empty);
		}
	}
}
