/*
 * Declares what the main window exposes to plugins: its menu tree, a progress bar, a status text
 * and the native window, which the sample importer uses as the owner of its dialog. Menus and menu
 * items both hold their children in a ZalroLiaMenuItemCollection and create new items from text,
 * and FindMenuItemByTag finds the host's own items by their MenuIDTagEnum tag.
 */
using System;
using System.Windows.Forms;
using ZalroLia.PluginLib.Collections;

namespace ZalroLia.PluginLib
{
	/// <summary>
	/// The main window as plugins see it.
	/// </summary>
	public interface IAppWindow
	{
		IMenu MainMenu { get; }
		IProgressBar ProgressBar { get; }
		string AppStateMessage { get; set; }
		IWin32Window Window { get; }
	}

	/// <summary>
	/// Tags that let plugins find the host's own menu items.
	/// </summary>
	public enum MenuIDTagEnum
	{
		None,
		MnuFILE,
		MnuFILE_IMPORT,
		MnuFILE_EXIT,
		MnuEDIT,
		MnuEDIT_PREFERENCES,
		MnuTOOLS,
		MnuTOOLS_PLUGINMGR,
		MnuWINDOWS,
		MnuHELP,
		MnuHELP_ABOUT
	}

	public interface IMenu
	{
		ZalroLiaMenuItemCollection Items { get; }
		IMenuItem CreateMenuItem(string menuText);
		IMenuItem FindMenuItemByTag(MenuIDTagEnum tag);
	}

	public interface IMenuItem
	{
		bool RadioCheck { get; set; }
		ZalroLiaMenuItemCollection Items { get; }
		bool Break { get; set; }
		bool BarBreak { get; set; }
		bool Checked { get; set; }
		bool Enabled { get; set; }
		int Index { get; set; }
		string Text { get; set; }
		IMenuItem ParentMenuItem { get; set; }
		MenuIDTagEnum MenuIDTag { get; set; }
		IMenuItem CreateMenuItem(string menuText);
		event EventHandler Clicked;
	}

	public interface IProgressBar
	{
		int Value { get; set; }
		int Maximum { get; set; }
		int Minimum { get; set; }
	}
}
