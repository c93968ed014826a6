/*
 * Covers start-up and shutdown: the real Main on its own STA thread, the splash screen, and the
 * plugin and format mapping configs. The Main test clears the static _theApp, starts Main and
 * waits until TheApp and its main form exist. From then on it touches the form only through
 * Invoke, because the form belongs to Main's thread. It ends the run through File/Exit and expects
 * Main to return and the mapping config to be written. The other tests start the application
 * through TestApp or drive SplashScreen and SplashForm directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalroLia.PhotoManager.Configuration;
using ZalroLia.PluginLib;
using ZalroLia.UtilityLib;

namespace ZalroLia.PhotoManager.Tests
{
	public class StartupTests
	{
		[Fact]
		public void MainLoadsTheListedPluginsAndHostsTheirTabs()
		{
			using (TestApp test = new TestApp(typeof(ControlTabPlugin), typeof(MainTabPlugin), typeof(ArchivePlugin)))
			{
				// Clearing the singleton makes the wait below see the instance that Main creates,
				// not one left over from another test.
				TestApp.SetStatic(typeof(PhotoManagerApp), "_theApp", null);
				// During start-up SplashSeen receives the splash form, whose private _icons list
				// should hold one entry per listed plugin, three here.
				TestPlugin.SplashSeen = null;
				Thread main = new Thread(delegate() { typeof(PhotoManagerApp).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); });
				main.SetApartmentState(ApartmentState.STA);
				main.Start();
				TestApp.Wait(delegate { return PhotoManagerApp.TheApp != null && TestApp.Get(PhotoManagerApp.TheApp, "_mainForm") is Form; });
				PhotoManagerApp app = PhotoManagerApp.TheApp;
				PhotoManagerMainForm form = (PhotoManagerMainForm)TestApp.Get(app, "_mainForm");
				TestApp.Wait(delegate { return form.IsHandleCreated; });

				string controlTab = null, mainTab = null;
				form.Invoke(new MethodInvoker(delegate
				{
					controlTab = ((TabControl)TestApp.Get(form, "_controlTabControl")).TabPages[0].Text;
					mainTab = ((TabControl)TestApp.Get(form, "_mainTabControl")).TabPages[0].Text;
				}));
				Assert.Equal("Control tab", controlTab);
				Assert.Equal("Main tab", mainTab);
				Assert.Same(app.AppWindow, form);

				foreach (PluginMgr.PluginDescriptor desc in app.PluginManager.GetDescriptors())
				{
					TestPlugin plugin = (TestPlugin)desc.Instance;
					Assert.Same(app, plugin.App);
					Assert.True(plugin.Got(EventMessage.STARTUP_COMPLETE));
				}
				Assert.Contains(FileSystem.Providers, delegate(IArchiveProvider p) { return p is ArchivePlugin; });
				Assert.Equal(3, ((System.Collections.ArrayList)TestApp.Get(TestPlugin.SplashSeen, "_icons")).Count);

				// The exit click must also run on the form's thread. Afterwards Main has to return
				// within 30 seconds and leave the format mapping config on disk.
				form.Invoke(new MethodInvoker(((MenuItem)app.AppWindow.MainMenu.FindMenuItemByTag(MenuIDTagEnum.MnuFILE_EXIT)).PerformClick));
				Assert.True(main.Join(30000), "Main did not end after the window closed");
				Assert.True(File.Exists(test.Folder + "ConfigFiles/imgfmtmapping.config"));
			}
		}

		[Fact]
		public void TheSplashClosesWhenCloseComesBeforeItsFormAndGrowsWithEveryRowOfIcons()
		{
			// Close may arrive right after Show, before the splash thread has created its form,
			// and the thread must still end.
			SplashScreen.Show();
			Thread splashThread = (Thread)TestApp.GetStatic(typeof(SplashScreen), "_splashThread");
			SplashScreen.Close();
			Assert.True(splashThread.Join(10000), "The splash form stayed open");

			TestApp.Sta(delegate
			{
				using (SplashForm splash = new SplashForm())
				{
					splash.Show();
					int baseHeight = splash.Height;
					// Icons a row as the paint lays them out; one more than two rows opens a third.
					int perRow = (splash.Width - 2 * 40) / (24 + 32) + 1;
					for (int i = 0; i <= 2 * perRow; i++)
						splash.AddIcon(SystemIcons.Application, "Plugin " + i);
					Assert.True(splash.Height >= baseHeight + 24 + 2 * (32 + 24) + 32, "The third row is below the form");
				}
			});
		}

		[Fact]
		public void PluginAndMappingConfigsAreReadAtStartAndWrittenBack()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(FormatPlugin), typeof(OtherFormatPlugin)))
				{
					test.Write("imgfmtmapping", "<ImageMappings><Count>1</Count></ImageMappings><Mapping0><Extension>jpg</Extension><Guid>"
						+ TestPlugin.IdOf(typeof(OtherFormatPlugin)) + "</Guid></Mapping0>");
					PhotoManagerApp app = test.Start();
					// The mapping file overrides provider order: jpg goes to OtherFormatPlugin
					// even though FormatPlugin also lists it.
					Assert.IsType<OtherFormatPlugin>(app.GetImageFormatProvider("jpg"));

					// Both files are deleted first, so their contents below show what
					// SavePluginsConfig wrote. That is one PluginN section per plugin in load
					// order, plus the single jpg mapping.
					File.Delete(test.Folder + "ConfigFiles/plugins.config");
					File.Delete(test.Folder + "ConfigFiles/imgfmtmapping.config");
					app.PluginManager.SavePluginsConfig();

					ConfigManager plugins = new ConfigManager(app, "plugins");
					Assert.Equal(2, plugins.GetInt32Value("Plugins", "Count", 0));
					Assert.Equal(typeof(OtherFormatPlugin).FullName, plugins.GetValue("Plugin1", "Typename", ""));
					Assert.Equal(TestPlugin.IdOf(typeof(FormatPlugin)).ToString(), plugins.GetValue("Plugin0", "Guid", ""));
					Assert.Equal("PhotoManager.Tests.dll", plugins.GetValue("Plugin0", "Filename", ""));
					ConfigManager mappings = new ConfigManager(app, "imgfmtmapping");
					Assert.Equal(1, mappings.GetInt32Value("ImageMappings", "Count", 0));
					Assert.Equal("jpg", mappings.GetValue("Mapping0", "Extension", ""));
				}
			});
		}

		[Fact]
		public void AMalformedGuidStopsTheLoadWithoutACrash()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(FormatPlugin)))
				{
					// The second entry's Guid cannot be parsed, yet start-up completes with
					// FormatPlugin loaded and only its jpg and png supported.
					test.Write("plugins", "<Plugins><Count>2</Count></Plugins><Plugin0><Guid>" + TestPlugin.IdOf(typeof(FormatPlugin))
						+ "</Guid><Filename>PhotoManager.Tests.dll</Filename><Typename>" + typeof(FormatPlugin).FullName
						+ "</Typename></Plugin0><Plugin1><Guid>not-a-guid</Guid></Plugin1>");
					PhotoManagerApp app = test.Start();
					Assert.Single(app.PluginManager.GetDescriptors());
					Assert.Equal(new string[] { "jpg", "png" }, app.SupportedExtensions);
				}
			});
		}
	}
}
