/*
 * Adapts a Windows Forms menu item to the plugin IMenuItem interface. Plugins edit the separate
 * Items collection, and its cleared, added and removed events are copied onto the native MenuItems
 * at the same indices, so both lists must keep the same order. A click runs the base handling
 * first and then raises Clicked.
 */
using System;

using ZalroLia.PluginLib;
using ZalroLia.PluginLib.Collections;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Implements plugin interface IMenuItem to wrap native System.Windows.Forms.MenuItem.
	/// </summary>
	public class MenuItemWrapper : System.Windows.Forms.MenuItem, IMenuItem
	{
		/// <summary>
		/// The plugin-facing list of children; the native list is changed only through this list's
		/// event handlers.
		/// </summary>
		ZalroLiaMenuItemCollection _menuItems = new ZalroLiaMenuItemCollection();

		MenuIDTagEnum _menuIDTag = MenuIDTagEnum.None;

		IMenuItem _parentMenuItem = null;


		public MenuItemWrapper()
		{
			// The handlers must be attached before any plugin changes Items, or the native menu
			// would not show those changes.
			_menuItems.CollectionCleared += new EventHandler(MenuItems_CollectionCleared);
			_menuItems.ItemAdded += new MenuCollectionEventHandler(MenuItems_ItemAdded);
			_menuItems.ItemRemoved += new MenuCollectionEventHandler(MenuItems_ItemRemoved);
		}


		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			// invoke the IMenuItem Clicked event...
			if (null != Clicked)
			{
				Clicked(this, e);
			}
		}


		#region IMenuItem Members

        /// <summary>
        /// Each of these "new" properties hides the base member and forwards to it, so the
        /// IMenuItem interface is served by the native menu state.
        /// </summary>
        public new bool RadioCheck
        {
            get
            {
                return base.RadioCheck;
            }
            set
            {
                base.RadioCheck = value;
            }
        }

		public ZalroLiaMenuItemCollection Items
		{
			get
			{
				return _menuItems;
			}
		}

		public new  bool Break
		{
			get
			{
				return base.Break;
			}
			set
			{
				base.Break = value;
			}
		}

		public new bool BarBreak
		{
			get
			{
				return base.BarBreak;
			}
			set
			{
				base.BarBreak = value;
			}
		}

		public new bool Checked
		{
			get
			{
				return base.Checked;
			}
			set
			{
				base.Checked = value;
			}
		}

		public new bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}

		public new int Index
		{
			get
			{
				return base.Index;
			}
			set
			{
				base.Index = value;
			}
		}

		public new string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}

		public IMenuItem ParentMenuItem
		{
			get
			{
				return _parentMenuItem;
			}
			set
			{
				_parentMenuItem = value;
			}
		}

		public MenuIDTagEnum MenuIDTag
		{
			get
			{
				return _menuIDTag;
			}
			set
			{
				_menuIDTag = value;
			}
		}

		/// <summary>
		/// The new item is not added to any collection and has no parent set; the caller adds it to
		/// an Items list to show it.
		/// </summary>
		public IMenuItem CreateMenuItem(string menuText)
		{
			MenuItemWrapper menuItem = new MenuItemWrapper();
			menuItem.Text = menuText;
			return menuItem;
		}

		public event EventHandler Clicked;
		#endregion

		
		#region MenuItem collection changes...

		private void MenuItems_CollectionCleared(object sender, EventArgs e)
		{
			this.MenuItems.Clear();
		}

		private void MenuItems_ItemAdded(object sender, MenuCollectionEventArgs e)
		{
			// The item is cast with "as", so an entry that is not a native MenuItem arrives as
			// null.
			this.MenuItems.Add(e.Index, e.Item as System.Windows.Forms.MenuItem);
		}

		private void MenuItems_ItemRemoved(object sender, MenuCollectionEventArgs e)
		{
			// Removes by index, which is correct only while the native list and Items have the
			// same order.
			this.MenuItems.RemoveAt(e.Index);
		}

		#endregion
	}
}
