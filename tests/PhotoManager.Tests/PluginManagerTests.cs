/*
 * Covers the plugin management dialog and the plugin manager behind it: adding an assembly through
 * a file dialog, listing and configuring plugins, and the failure paths. ChooseFile and
 * AddShowsAMessage queue their answers with TestApp.WhenShown before _buttonAdd is clicked. This
 * is needed because the open dialog and any message box appear while the click is still running. A
 * successful add copies the file into the test folder's Plugins directory and loads its plugin
 * types. It also lists each type with an icon and writes the plugins and PhotoManager configs. The
 * tests reread those configs with fresh ConfigManager instances.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalroLia.PhotoManager.Configuration;
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.Tests
{
	public class PluginManagerTests
	{
		/// <summary>Answers the Add dialog with the given file.</summary>
		private static void ChooseFile(string path)
		{
			// The open dialog is recognised by its Open button. The path is typed into the first
			// combo box with DropDown style, and then Open is clicked.
			TestApp.WhenShown(delegate(Form f) { return TestApp.FindButton(f, "Open") != null; }, delegate(Form dialog)
			{
				ComboBox name = TestApp.Descendants(dialog).OfType<ComboBox>().First(delegate(ComboBox c) { return c.DropDownStyle == ComboBoxStyle.DropDown; });
				name.Text = path;
				TestApp.FindButton(dialog, "Open").PerformClick();
			});
		}

		/// <summary>Adds the file and returns whether a message box was shown.</summary>
		private static bool AddShowsAMessage(PluginManagementForm form, string path)
		{
			bool shown = false;
			ChooseFile(path);
			// A message box is matched by the type name MessageBoxForm and closed at once so the
			// Add click can return. If no box appears, shown stays false.
			TestApp.WhenShown(delegate(Form f) { return f.GetType().Name == "MessageBoxForm"; }, delegate(Form box) { shown = true; box.Close(); });
			((Button)TestApp.Get(form, "_buttonAdd")).PerformClick();
			return shown;
		}

		[Fact]
		public void AddCopiesAPluginAssemblyLoadsListsAndSavesIt()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp())
				{
					PhotoManagerApp app = test.Start();
					// The file is removed first, so its presence afterwards shows that Add copied
					// it.
					File.Delete(test.Folder + "Plugins/PhotoManager.Tests.dll");
					string source = typeof(TestPlugin).Assembly.Location;
					// Each concrete exported IPlugin type in the test assembly should be loaded by
					// this one add. That gives one list row, one icon and one config entry per
					// type.
					int exported = typeof(TestPlugin).Assembly.GetExportedTypes().Count(delegate(Type t) { return !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t); });

					using (PluginManagementForm form = new PluginManagementForm())
					{
						form.Show();
						ChooseFile(source);
						((Button)TestApp.Get(form, "_buttonAdd")).PerformClick();

						Assert.True(File.Exists(test.Folder + "Plugins/PhotoManager.Tests.dll"));
						ListView list = (ListView)TestApp.Get(form, "_listPlugins");
						Assert.Equal(exported, list.Items.Count);
						Assert.Equal(exported, list.SmallImageList.Images.Count);
						Assert.All(app.PluginManager.GetDescriptors(), delegate(PluginMgr.PluginDescriptor d) { Assert.True(d.Loaded); Assert.Same(app, ((TestPlugin)d.Instance).App); });
						Assert.Equal(exported, new ConfigManager(app, "plugins").GetInt32Value("Plugins", "Count", 0));
						// The folder the file came from is remembered as LastPluginDirectory.
						Assert.Equal(Path.GetDirectoryName(source), new ConfigManager(app, "PhotoManager").GetValue("Directories", "LastPluginDirectory", ""));
					}
				}
			});
		}

		[Fact]
		public void AddOfAFileThatIsNoAssemblyOrCannotBeCopiedShowsTheErrorAndAddsNothing()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp())
				{
					PhotoManagerApp app = test.Start();
					string bad = test.Folder + "Bad.dll";
					File.WriteAllText(bad, "not an assembly");

					using (PluginManagementForm form = new PluginManagementForm())
					{
						form.Show();
						// A text file fails to load as an assembly, so a message is shown and no
						// copy is left in Plugins.
						Assert.True(AddShowsAMessage(form, bad));
						Assert.False(File.Exists(test.Folder + "Plugins/Bad.dll"));

						// A plugin folder that denies writing, even to root: sysfs refuses new files.
						Directory.Delete(test.Folder + "Plugins", true);
						Process.Start("ln", "-s /sys " + test.Folder + "Plugins").WaitForExit();
						Assert.True(AddShowsAMessage(form, typeof(TestPlugin).Assembly.Location));

						// Neither failure leaves behind a list row, a descriptor or a nonzero
						// plugin count.
						Assert.Empty(((ListView)TestApp.Get(form, "_listPlugins")).Items);
						Assert.Empty(app.PluginManager.GetDescriptors());
						Assert.Equal(0, new ConfigManager(app, "plugins").GetInt32Value("Plugins", "Count", 0));
					}
				}
			});
		}

		[Fact]
		public void PluginsNotLoadedYetAreListedWithoutConfigureAndPassedOverByLookups()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(ControlTabPlugin), typeof(ArchivePlugin)))
				{
					// As while Main loads the plugins: the first is loaded, the second not yet.
					PhotoManagerApp app = test.Start(1);
					// While ArchivePlugin is not loaded, a lookup by its identifier returns null
					// and the archive provider list leaves it out.
					Assert.Null(app.PluginManager.GetPlugin(TestPlugin.IdOf(typeof(ArchivePlugin))));
					Assert.Empty(app.PluginManager.GetArchiveProviders());

					using (PluginManagementForm form = new PluginManagementForm())
					{
						form.Show();
						ListView list = (ListView)TestApp.Get(form, "_listPlugins");
						// The fourth column shows whether each plugin is loaded. Selecting the
						// unloaded row keeps Configure disabled.
						Assert.Equal(new string[] { "True", "False" }, list.Items.Cast<ListViewItem>().Select(delegate(ListViewItem i) { return i.SubItems[3].Text; }));
						list.Items[1].Selected = true;
						Assert.False(((Button)TestApp.Get(form, "_buttonConfigure")).Enabled);
					}
				}
			});
		}

		[Fact]
		public void ConfigureHostsThePluginsPageOkAppliesAndCancelCancels()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(ControlTabPlugin)))
				{
					test.Start();
					ControlTabPlugin plugin = test.Plugin<ControlTabPlugin>();
					using (PluginManagementForm form = new PluginManagementForm())
					{
						form.Show();
						((ListView)TestApp.Get(form, "_listPlugins")).Items[0].Selected = true;
						Button configure = (Button)TestApp.Get(form, "_buttonConfigure");
						Assert.True(configure.Enabled);

						// Configure is pressed twice, once answered with OK and once with Cancel.
						// Each time the dialog must host the plugin's own page, so the plugin ends
						// with one apply and one cancel.
						foreach (string button in new string[] { "OK", "Cancel" })
						{
							bool hosted = false;
							TestApp.WhenShown(delegate(Form f) { return f is PluginConfigurationForm; }, delegate(Form dialog)
							{
								hosted = TestApp.Descendants(dialog).Contains(plugin.Page);
								TestApp.FindButton(dialog, button).PerformClick();
							});
							configure.PerformClick();
							Assert.True(hosted);
						}
						Assert.Equal(1, plugin.Applied);
						Assert.Equal(1, plugin.Cancelled);
					}
				}
			});
		}

		[Fact]
		public void ConfigurePluginOpensThePageAndScriptableObjectsEndWithTheApplication()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(ControlTabPlugin), typeof(MainTabPlugin)))
				{
					PhotoManagerApp app = test.Start();
					MainTabPlugin plugin = test.Plugin<MainTabPlugin>();
					bool hosted = false;
					TestApp.WhenShown(delegate(Form f) { return f is PluginConfigurationForm; }, delegate(Form dialog)
					{
						// The configuration dialog's title must carry the plugin name.
						hosted = TestApp.Descendants(dialog).Contains(plugin.Page) && dialog.Text.Contains("MainTabPlugin");
						TestApp.FindButton(dialog, "Cancel").PerformClick();
					});
					app.ConfigurePlugin(plugin.PluginIdentifier);
					Assert.True(hosted);
					Assert.Equal(1, plugin.Cancelled);

					ScriptableObject[] objects = app.GetScriptableObjects();
					// The scriptable objects list the loaded plugins in load order under their
					// type names, followed by the application itself as Application.
					Assert.Equal(new string[] { "ControlTabPlugin", "MainTabPlugin", "Application" }, objects.Select(delegate(ScriptableObject o) { return o.VariableName; }));
					Assert.Same(plugin, objects[1].ScriptObject);
					Assert.Same(app, objects[2].ScriptObject);
				}
			});
		}
	}
}
