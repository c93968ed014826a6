/*
 * Drives the main window of a started PhotoManagerApp through its menus and status bar, and checks
 * what the plugins see. Each test runs inside TestApp.Sta and creates a TestApp with the plugin
 * types it needs. It starts the application and shows the main form before it touches any menu.
 * Dialogs opened by a menu click are answered by handlers registered with TestApp.WhenShown before
 * the click, because the click returns only after the dialog has closed. The flags those handlers
 * set are asserted once PerformClick returns.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.Tests
{
	public class MainWindowTests
	{
		[Fact]
		public void FileImportStartsTheImporterAndAShutdownAnswerOfTrueKeepsTheWindowOpen()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(MainTabPlugin)))
				{
					PhotoManagerApp app = test.Start();
					PhotoManagerMainForm form = test.ShowMainForm();
					MainTabPlugin importer = test.Plugin<MainTabPlugin>();

					// The import entry the plugin adds is the first child of the File/Import menu.
					// Its text equals the plugin's type name, which ties the item to
					// MainTabPlugin.
					IMenuItem importItem = app.AppWindow.MainMenu.FindMenuItemByTag(MenuIDTagEnum.MnuFILE_IMPORT).Items[0];
					Assert.Equal("MainTabPlugin", importItem.Text);
					((MenuItem)importItem).PerformClick();
					// Clicking the item must have called the plugin's import with the running
					// application.
					Assert.Same(app, importer.ImportedInto);

					// ShutdownAnswer is the plugin's reply to APP_SHUTDOWN. A true reply cancels
					// the close, so the form stays undisposed. A false reply lets the second Close
					// dispose the form.
					importer.ShutdownAnswer = true;
					form.Close();
					Assert.True(importer.Got(EventMessage.APP_SHUTDOWN));
					Assert.False(form.IsDisposed);

					importer.ShutdownAnswer = false;
					form.Close();
					Assert.True(form.IsDisposed);
				}
			});
		}

		[Fact]
		public void PluginMenuItemsReachTheNativeMenuAndTheStatusBarShowsWhatPluginsSet()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp())
				{
					PhotoManagerApp app = test.Start();
					PhotoManagerMainForm form = test.ShowMainForm();
					IMenu menu = app.AppWindow.MainMenu;

					IMenuItem tools = menu.FindMenuItemByTag(MenuIDTagEnum.MnuTOOLS);
					// Tags resolve to the native menu items: the plugin manager entry sits under
					// Tools, and MenuIDTagEnum.None matches no item at all.
					Assert.Same(tools, menu.FindMenuItemByTag(MenuIDTagEnum.MnuTOOLS_PLUGINMGR).ParentMenuItem);
					Assert.Equal("&About...", menu.FindMenuItemByTag(MenuIDTagEnum.MnuHELP_ABOUT).Text);
					Assert.Null(menu.FindMenuItemByTag(MenuIDTagEnum.None));

					// An item created through the wrapper becomes the MenuItem at the same index
					// of the native Tools menu, and its Clicked event fires on PerformClick.
					IMenuItem item = tools.CreateMenuItem("Plugin item");
					bool clicked = false;
					item.Clicked += delegate { clicked = true; };
					tools.Items.Insert(0, item);
					Assert.Same(item, ((MenuItem)tools).MenuItems[0]);
					((MenuItem)item).PerformClick();
					Assert.True(clicked);

					// A top-level item added through the wrapper lands at the end of the form's
					// menu bar and leaves it again on Remove. Clear empties the native submenu.
					IMenuItem top = menu.CreateMenuItem("Plugin menu");
					menu.Items.Add(top);
					Assert.Same(top, form.Menu.MenuItems[form.Menu.MenuItems.Count - 1]);
					menu.Items.Remove(top);
					Assert.DoesNotContain((MenuItem)top, form.Menu.MenuItems.Cast<MenuItem>());
					tools.Items.Clear();
					Assert.Empty(((MenuItem)tools).MenuItems);

					// Status text goes to the first panel of the private _statusBar, and Maximum
					// and Value go to the ProgressStatusBarPanel in the second panel.
					app.AppWindow.AppStateMessage = "Importing";
					app.AppWindow.ProgressBar.Maximum = 10;
					app.AppWindow.ProgressBar.Value = 4;
					StatusBar statusBar = (StatusBar)TestApp.Get(form, "_statusBar");
					Assert.Equal("Importing", statusBar.Panels[0].Text);
					Assert.Equal(4, ((ZalroLia.Controls.ProgressStatusBarPanel)statusBar.Panels[1]).Value);
					Assert.Equal(10, ((ZalroLia.Controls.ProgressStatusBarPanel)statusBar.Panels[1]).Maximum);
				}
			});
		}

		[Fact]
		public void HelpAboutScrollsTheCreditsAndEscClosesIt()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp())
				{
					PhotoManagerApp app = test.Start();
					test.ShowMainForm();
					bool scrolled = false;
					// The outer handler records where the credits start. The inner handler fires
					// once the same form reports a _scrollPos more than 2 below that start. For
					// example, a start of 100 fires at 97 or less, which shows the credits move.
					// The inner handler then sends Escape through OnKeyUp to close the form.
					TestApp.WhenShown(delegate(Form f) { return f is AboutForm; }, delegate(Form about)
					{
						int start = (int)TestApp.Get(about, "_scrollPos");
						TestApp.WhenShown(delegate(Form f) { return f == about && (int)TestApp.Get(about, "_scrollPos") < start - 2; }, delegate
						{
							scrolled = true;
							TestApp.Invoke(about, "OnKeyUp", new KeyEventArgs(Keys.Escape));
						});
					});
					((MenuItem)app.AppWindow.MainMenu.FindMenuItemByTag(MenuIDTagEnum.MnuHELP_ABOUT)).PerformClick();
					Assert.True(scrolled);
				}
			});
		}

		[Fact]
		public void EditPreferencesAndToolsPluginManagerOpenTheirDialogs()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(ControlTabPlugin)))
				{
					PhotoManagerApp app = test.Start();
					test.ShowMainForm();
					bool preferences = false, pluginManager = false;
					// Preferences must open as a modal dialog, and clicking OK closes it so the
					// menu click can return.
					TestApp.WhenShown(delegate(Form f) { return f is Preferences; }, delegate(Form dialog)
					{
						preferences = dialog.Modal;
						TestApp.FindButton(dialog, "OK").PerformClick();
					});
					((MenuItem)app.AppWindow.MainMenu.FindMenuItemByTag(MenuIDTagEnum.MnuEDIT_PREFERENCES)).PerformClick();
					Assert.True(preferences);

					TestApp.WhenShown(delegate(Form f) { return f is PluginManagementForm; }, delegate(Form dialog)
					{
						// The plugin manager lists the single loaded plugin by its type name in
						// the first row.
						pluginManager = ((ListView)TestApp.Get(dialog, "_listPlugins")).Items[0].Text == "ControlTabPlugin";
						TestApp.FindButton(dialog, "Close").PerformClick();
					});
					((MenuItem)app.AppWindow.MainMenu.FindMenuItemByTag(MenuIDTagEnum.MnuTOOLS_PLUGINMGR)).PerformClick();
					Assert.True(pluginManager);
				}
			});
		}
	}
}
