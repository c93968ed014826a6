/*
 * Adapts a Windows Forms main menu to the plugin IMenu interface. It mirrors Items changes onto
 * the native MenuItems in the same way as MenuItemWrapper, and finds items by tag through a
 * recursive search of the Items tree.
 */
using System;

using ZalroLia.PluginLib;
using ZalroLia.PluginLib.Collections;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Implements plugin interface IMenu to wrap native System.Windows.Forms.MainMenu.
	/// </summary>
	public class MenuWrapper : System.Windows.Forms.MainMenu, IMenu
	{
		ZalroLiaMenuItemCollection _menuItems = new ZalroLiaMenuItemCollection();

		public MenuWrapper()
		{
			_menuItems.CollectionCleared += new EventHandler(MenuItems_CollectionCleared);
			_menuItems.ItemAdded += new MenuCollectionEventHandler(MenuItems_ItemAdded);
			_menuItems.ItemRemoved += new MenuCollectionEventHandler(MenuItems_ItemRemoved);
		}

		#region IMenu Members

		public ZalroLiaMenuItemCollection Items
		{
			get
			{
				return _menuItems;
			}
		}

		public IMenuItem CreateMenuItem(string menuText)
		{
			MenuItemWrapper menuItem = new MenuItemWrapper();
			menuItem.Text = menuText;
			return menuItem;
		}

		/// <summary>
		/// Searches depth first in pre-order, checking each item before its children, and returns
		/// the first match or null. Searching for the default None tag returns the first item that
		/// has no tag set.
		/// </summary>
		public IMenuItem FindMenuItemByTag(MenuIDTagEnum tag)
		{
			foreach (IMenuItem item in _menuItems)
			{
				if (item.MenuIDTag == tag)
				{
					return item;
				}

				IMenuItem foundMenuItem = FindMenuItemByTag(item, tag);
				if (null != foundMenuItem)
				{
					return foundMenuItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Searches only the plugin-facing Items of each submenu, so entries added straight to the
		/// native menus are never found.
		/// </summary>
		private IMenuItem FindMenuItemByTag(IMenuItem menuItem, MenuIDTagEnum tag)
		{
			foreach (IMenuItem item in menuItem.Items)
			{
				if (item.MenuIDTag == tag)
				{
					return item;
				}

				IMenuItem foundMenuItem = FindMenuItemByTag(item, tag);
				if (null != foundMenuItem)
				{
					return foundMenuItem;
				}
			}

			return null;
		}

		#endregion

		
		#region MenuItem collection changes...

		private void MenuItems_CollectionCleared(object sender, EventArgs e)
		{
			this.MenuItems.Clear();
		}

		private void MenuItems_ItemAdded(object sender, MenuCollectionEventArgs e)
		{
			this.MenuItems.Add(e.Index, e.Item as System.Windows.Forms.MenuItem);
		}

		private void MenuItems_ItemRemoved(object sender, MenuCollectionEventArgs e)
		{
			this.MenuItems.RemoveAt(e.Index);
		}

		#endregion
	}
}
