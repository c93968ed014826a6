/*
 * Tests the application services that do not need the main window: configuration files, the
 * priority thread pool, the log file, the album database and image format lookup. The
 * configuration, log, database and format tests start a PhotoManagerApp inside TestApp.Sta. They
 * write config files with TestApp.Write beforehand, because the application reads those files
 * while starting. The thread pool tests build a ThreadPoolManager directly, queue Job items and
 * poll shared lists or flags with TestApp.Wait. Their finally blocks shut the pool down or release
 * the blocked worker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZalroLia.Data;
using ZalroLia.PhotoManager.Configuration;
using ZalroLia.PhotoManager.ThreadPool;
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.Tests
{
	public class ServiceTests
	{
		[Fact]
		public void ConfigValuesAreSavedAndReadBackByANewManager()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp())
				{
					PhotoManagerApp app = test.Start();
					IConfigManager config = app.GetConfigManager("settings");
					// GetConfigManager hands out one manager per name, so both calls return the
					// same instance.
					Assert.Same(config, app.GetConfigManager("settings"));
					config.SetValue("My Section", "Name", "value");
					config.SetInt32Value("My Section", "Count", 42);
					config.SaveConfig();

					// A separate ConfigManager reads the file that SaveConfig wrote rather than
					// the cached instance.
					ConfigManager reread = new ConfigManager(app, "settings");
					Assert.Equal("value", reread.GetValue("My Section", "Name", ""));
					Assert.Equal(42, reread.GetInt32Value("MySection", "Count", 0));
				}
			});
		}

		[Fact]
		public void EmptyMissingAndNonNumericConfigValuesGiveTheDefault()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp())
				{
					// A value made only of spaces, a missing key and text that is not a number
					// each fall back to the default passed in.
					test.Write("settings", "<Section><Empty>  </Empty><Number>abc</Number></Section>");
					PhotoManagerApp app = test.Start();
					IConfigManager config = app.GetConfigManager("settings");
					Assert.Equal("default", config.GetValue("Section", "Empty", "default"));
					Assert.Equal("default", config.GetValue("Other", "Missing", "default"));
					Assert.Equal(5, config.GetInt32Value("Section", "Number", 5));
				}
			});
		}

		/// <summary>
		/// Minimal work item: ThreadMethod runs the delegate, and its return value is what the pool
		/// hands to a result callback.
		/// </summary>
		private class Job : IThreadPoolWorkerItem
		{
			private Func<object> _work;
			private ThreadItemPriority _priority;

			public Job(ThreadItemPriority priority, Func<object> work)
			{
				_priority = priority;
				_work = work;
			}

			public object ThreadMethod() { return _work(); }
			public ThreadItemPriority Priority { get { return _priority; } }
			public bool LetThreadPoolDispose { get { return false; } }
		}

		[Fact]
		public void ThreadPoolRunsHighBeforeMediumBeforeTheRestAndReportsResultsAndExceptions()
		{
			ThreadPoolManager pool = new ThreadPoolManager(1, 1);
			try
			{
				List<string> order = new List<string>();
				// Pausing and waiting before queueing keeps all three jobs waiting together, so
				// the run order after Resume comes from priority alone. They are queued Normal,
				// Medium, High and expected to run High, Medium, Normal.
				pool.Pause();
				Thread.Sleep(300);
				foreach (ThreadItemPriority priority in new ThreadItemPriority[] { ThreadItemPriority.Normal, ThreadItemPriority.Medium, ThreadItemPriority.High })
				{
					// The delegate captures p and records it when the job actually runs.
					ThreadItemPriority p = priority;
					pool.QueueJob(new Job(p, delegate { lock (order) order.Add(p.ToString()); return null; }));
				}
				pool.Resume();
				TestApp.Wait(delegate { lock (order) return order.Count == 3; });
				Assert.Equal(new string[] { "High", "Medium", "Normal" }, order);

				object result = null;
				Exception error = null;
				// The second argument receives the job's return value and the third receives the
				// exception it throws. Null is passed for the callback that is not expected.
				pool.QueueJob(new Job(ThreadItemPriority.High, delegate { return 42; }), delegate(object r) { result = r; }, null);
				pool.QueueJob(new Job(ThreadItemPriority.High, delegate { throw new InvalidOperationException("job failed"); }), null, delegate(Exception ex) { error = ex; });
				TestApp.Wait(delegate { return result != null && error != null; });
				Assert.Equal(42, result);
				Assert.Equal("job failed", error.Message);
			}
			finally
			{
				pool.Shutdown();
			}
		}

		[Fact]
		public void ShutdownWaitsForEachWorkerInTurnAndAbortsOneThatIsStuck()
		{
			ThreadPoolManager pool = new ThreadPoolManager(2, 2);
			List<string> workers = new List<string>();
			ManualResetEvent release = new ManualResetEvent(false);
			bool aborted = false;
			try
			{
				// One job a worker. The job on the worker started first ends; the other is stuck.
				for (int i = 0; i < 2; i++)
				{
					pool.QueueJob(new Job(ThreadItemPriority.Normal, delegate
					{
						lock (workers)
							workers.Add(Thread.CurrentThread.Name);
						// Each job waits until both workers have recorded their names, so both are
						// busy before either one decides what to do.
						TestApp.Wait(delegate { lock (workers) return workers.Count == 2; });
						// Workers are ordered by the integer that follows the first space in their
						// thread name. The lowest returns at once, and the other blocks on
						// release.
						if (Thread.CurrentThread.Name == workers.OrderBy(delegate(string name) { return int.Parse(name.Split(' ')[1]); }).First())
							return null;
						try { release.WaitOne(); }
						catch (ThreadAbortException) { aborted = true; }
						return null;
					}));
				}
				TestApp.Wait(delegate { lock (workers) return workers.Count == 2; });

				// Shutdown runs on its own thread, so a hang fails the 15-second Join instead of
				// blocking the test.
				Thread shutdown = new Thread(pool.Shutdown);
				shutdown.Start();
				Assert.True(shutdown.Join(15000), "Shutdown did not end");
				TestApp.Wait(delegate { return aborted; });
			}
			finally
			{
				// Setting the event lets a worker that was not aborted finish.
				release.Set();
			}
		}

		/// <summary>
		/// Level 3 writes the error line but not the info line, while level 9 writes both. The
		/// second case also puts the data folder under a non-ASCII name.
		/// </summary>
		[Theory]
		[InlineData(3, false, "data")]
		[InlineData(9, true, "d\u00e4t\u00e4")]
		public void TheLogFileInTheDataFolderFollowsTheConfiguredLevel(int level, bool infoWritten, string dataFolder)
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp())
				{
					// The log is expected at ZalroLia/PhotoManager.log under XDG_DATA_HOME, so the
					// variable must point into the test folder before Start.
					Environment.SetEnvironmentVariable("XDG_DATA_HOME", test.Folder + dataFolder);
					test.Write("PhotoManager", "<Logging><LogLevel>" + level + "</LogLevel></Logging>");
					PhotoManagerApp app = test.Start();
					app.Logger.Info("an info line");
					app.Logger.Error("an error line");

					string log;
					// ReadWrite sharing allows the file to be read while the logger still holds it
					// open.
					using (FileStream stream = new FileStream(test.Folder + dataFolder + "/ZalroLia/PhotoManager.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (StreamReader reader = new StreamReader(stream))
						log = reader.ReadToEnd();
					Assert.Contains("an error line", log);
					Assert.Equal(infoWritten, log.Contains("an info line"));
				}
			});
		}

		[Fact]
		public void AlbumsComeFromTheConfiguredDatabaseWithTheirThumbnailIds()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(DbPlugin)))
				{
					test.Write("PhotoManager", "<Database><DBManager>TestDb</DBManager></Database>");
					PhotoManagerApp app = test.Start();
					List<Album> albums = new List<Album>((Album[])app.GetAlbums().ToArray(typeof(Album)));

					// Uncategorized comes first, with ID -2 and image IDs 1 and 2 from the test
					// database. Holiday's thumbnail IDs are 103 and 104.
					Assert.Equal(new string[] { "Uncategorized", "Holiday", "Empty" }, albums.ConvertAll(delegate(Album a) { return a.Name; }));
					Assert.Equal(-2, albums[0].ID);
					Assert.Equal(new int[] { 1, 2 }, albums[0].ImageFileIDs);
					Assert.Equal(new int[] { 103, 104 }, app.GetAlbumThumbIDs(albums[1]));
				}
			});
		}

		[Fact]
		public void WithNoDatabaseConfiguredThereIsOnlyTheUncategorizedAlbum()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(DbPlugin)))
				{
					PhotoManagerApp app = test.Start();
					// Without a DBManager entry, only Uncategorized is returned; it has no image
					// IDs and a null thumbnail ID array.
					Album only = (Album)Assert.Single(app.GetAlbums());
					Assert.Equal("Uncategorized", only.Name);
					Assert.Empty(only.ImageFileIDs);
					Assert.Null(app.GetAlbumThumbIDs(only));
				}
			});
		}

		[Fact]
		public void ImageFormatsAreLookedUpByMappingThenByTheFirstProviderListingThem()
		{
			TestApp.Sta(delegate
			{
				using (TestApp test = new TestApp(typeof(FormatPlugin), typeof(OtherFormatPlugin)))
				{
					// The mapping file assigns tif to FormatPlugin, while the other extensions
					// come from the providers' own lists.
					test.Write("imgfmtmapping", "<ImageMappings><Count>1</Count></ImageMappings><Mapping0><Extension>tif</Extension><Guid>"
						+ TestPlugin.IdOf(typeof(FormatPlugin)) + "</Guid></Mapping0>");
					PhotoManagerApp app = test.Start();
					FormatPlugin first = test.Plugin<FormatPlugin>();

					// Extensions appear in this order: FormatPlugin's jpg and png, the mapped tif,
					// then bmp from OtherFormatPlugin. Lookups ignore case and a leading dot, so
					// ".TIF" finds the mapped provider and "png" finds the first provider that
					// lists it.
					Assert.Equal(new string[] { "jpg", "png", "tif", "bmp" }, app.SupportedExtensions);
					Assert.True(app.IsSupportedImageExtension("JPG"));
					Assert.False(app.IsSupportedImageExtension("gif"));
					Assert.Same(first, app.GetImageFormatProvider(".TIF"));
					Assert.Same(first, app.GetImageFormatProvider("png"));
					Assert.IsType<OtherFormatPlugin>(app.GetImageFormatProvider("bmp"));
					Assert.Null(app.GetImageFormatProvider("gif"));
					// The first format provider also serves as the main image viewer.
					Assert.Same(first, app.MainImageViewer);
				}
			});
		}
	}
}
