using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalroLia.PluginLib;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalroLia.PhotoManager.Tests
{
	/// <summary>
	/// An application folder (ConfigFiles, Plugins holding this test assembly, a data folder) and
	/// the PhotoManagerApp started in it the way Main starts it.
	/// </summary>
	internal sealed class TestApp : IDisposable
	{
		public readonly string Folder;
		public PhotoManagerApp App;

		/// <summary>Lists the given plugin types in plugins.config.</summary>
		public TestApp(params Type[] plugins)
		{
			Folder = Path.Combine(Path.GetTempPath(), "pmtest-" + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(Folder + "ConfigFiles");
			Directory.CreateDirectory(Folder + "Plugins");
			File.Copy(typeof(TestApp).Assembly.Location, Folder + "Plugins/PhotoManager.Tests.dll");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder + "data");
			Environment.CurrentDirectory = Folder;

			string xml = "<Plugins><Count>" + plugins.Length + "</Count></Plugins>";
			for (int i = 0; i < plugins.Length; i++)
			{
				xml += "<Plugin" + i + "><Name>" + plugins[i].Name + "</Name><Guid>" + TestPlugin.IdOf(plugins[i])
					+ "</Guid><Filename>PhotoManager.Tests.dll</Filename><Typename>" + plugins[i].FullName + "</Typename></Plugin" + i + ">";
			}
			Write("plugins", xml);
		}

		/// <summary>Writes ConfigFiles/name.config with the given sections.</summary>
		public void Write(string name, string sections)
		{
			File.WriteAllText(Folder + "ConfigFiles/" + name + ".config", "<Config>" + sections + "</Config>");
		}

		/// <summary>
		/// As Main: the app, the splash while every listed plugin loads (or only the first
		/// <paramref name="loaded"/>, as while Main is still loading), the file system.
		/// </summary>
		public PhotoManagerApp Start(int loaded = int.MaxValue)
		{
			App = new PhotoManagerApp();
			SetStatic(typeof(PhotoManagerApp), "_theApp", App);
			SplashScreen.Show();
			Wait(delegate { SplashForm splash = GetStatic(typeof(SplashScreen), "_splashForm") as SplashForm; return splash != null && splash.Showing; });
			foreach (PluginMgr.PluginDescriptor desc in App.PluginManager.GetDescriptors().Take(loaded))
				App.PluginManager.LoadPlugin(desc);
			Invoke(App, "InitFileSystem");
			SplashScreen.Close();
			return App;
		}

		public T Plugin<T>() where T : TestPlugin
		{
			return (T)App.PluginManager.GetPlugin(TestPlugin.IdOf(typeof(T)));
		}

		/// <summary>As Main: the main window, set as the app's window, then shown.</summary>
		public PhotoManagerMainForm ShowMainForm()
		{
			PhotoManagerMainForm form = new PhotoManagerMainForm();
			Set(App, "_mainForm", form);
			Set(App, "_appWindow", form);
			form.Application = App;
			form.Show();
			return form;
		}

		/// <summary>As Main after its message loop: the pool stops, then AppCleanup.</summary>
		public void Dispose()
		{
			if (App == null)
				return;
			(App.ThreadPool as ThreadPool.ThreadPoolManager).Shutdown();
			typeof(PhotoManagerApp).GetMethod("AppCleanup", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { App });
		}

		#region Helpers

		/// <summary>Runs the test body on a new STA thread, as Windows Forms wants.</summary>
		public static void Sta(Action body)
		{
			Exception error = null;
			Thread thread = new Thread(delegate()
			{
				try { body(); }
				catch (Exception ex) { error = ex; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				throw new Exception("Test failed on its STA thread", error);
		}

		/// <summary>Runs a message loop, on a small form of its own, until done() is true or 20 seconds pass.</summary>
		public static void RunLoop(Func<bool> done)
		{
			Application.DoEvents();
			int start = Environment.TickCount;
			using (Form form = new Form())
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
			{
				form.Size = new System.Drawing.Size(10, 10);
				timer.Interval = 50;
				timer.Tick += delegate { if (done() || Environment.TickCount - start > 20000) form.Close(); };
				timer.Start();
				Application.Run(form);
			}
		}

		/// <summary>Once a matching form opens on this thread, act on it.</summary>
		public static void WhenShown(Func<Form, bool> match, Action<Form> act)
		{
			// A timer starts only on a thread that has a message queue.
			Application.DoEvents();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.Visible && match(form))
					{
						timer.Stop();
						act(form);
						return;
					}
				}
			};
			timer.Start();
		}

		public static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in Descendants(c))
					yield return d;
			}
		}

		public static Button FindButton(Control parent, string text)
		{
			return Descendants(parent).OfType<Button>().FirstOrDefault(delegate(Button b) { return b.Text.Replace("&", "") == text; });
		}

		public static void Wait(Func<bool> done)
		{
			for (int i = 0; i < 400 && !done(); i++)
				Thread.Sleep(50);
			Assert.True(done(), "Timed out waiting");
		}

		public static object Get(object target, string field)
		{
			return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		public static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		public static object GetStatic(Type type, string field)
		{
			return type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		public static void SetStatic(Type type, string field, object value)
		{
			type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		}

		public static object Invoke(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		#endregion
	}
}
