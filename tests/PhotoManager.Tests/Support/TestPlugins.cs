/*
 * Provides the plugins the tests load from the copied test assembly. TestPlugin subscribes to
 * every event message except TIME_TICK, records each one it gets and answers it, while its
 * subclasses add the tab, import, archive, format and database interfaces on top. Identifiers come
 * from an MD5 hash of the type's full name, so the Guid that TestApp writes into plugins.config
 * matches the plugin's PluginIdentifier. SplashSeen and ScriptCode are static, so their values
 * carry over between plugin instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ZalroLia.Data;
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.Tests
{
	/// <summary>
	/// A plugin that records the messages it gets, answers APP_SHUTDOWN with ShutdownAnswer, and
	/// counts what its configuration page is asked to do.
	/// </summary>
	public class TestPlugin : IPlugin, IPluginConfigPage, IScriptablePlugin
	{
		public IApplication App;
		public List<int> Received = new List<int>();
		public bool? ShutdownAnswer;
		public bool Throws;
		public bool Unsubscribes;
		public Panel Page;
		public int Applied;
		public int Cancelled;
		/// <summary>The splash form open while a plugin initialised.</summary>
		public static SplashForm SplashSeen;

		/// <summary>
		/// MD5 gives exactly the 16 bytes the Guid constructor needs, and the same full type name
		/// always hashes to the same Guid.
		/// </summary>
		public static Guid IdOf(Type type)
		{
			return new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(type.FullName)));
		}

		/// <summary>
		/// Got and EventMessageHandler both lock Received, so a check and an add on different
		/// threads do not interleave.
		/// </summary>
		public bool Got(EventMessage message)
		{
			lock (Received)
				return Received.Contains((int)message);
		}

		public string PluginName { get { return GetType().Name; } }
		public Guid PluginIdentifier { get { return IdOf(GetType()); } }
		public Icon PluginIcon32x32 { get { return SystemIcons.Application; } }
		public bool LoadInSeparateDomain { get { return false; } }
		public IPluginConfigPage ConfigurationPage { get { return this; } }
		public virtual ZalroLiaPluginType PluginType { get { return ZalroLiaPluginType.General; } }

		public void Initialize(IApplication app)
		{
			App = app;
			// Only a non-null splash form is stored, so a plugin initialised with no splash open
			// leaves the earlier value in place.
			SplashForm splash = TestApp.GetStatic(typeof(SplashScreen), "_splashForm") as SplashForm;
			if (splash != null)
				SplashSeen = splash;
			foreach (EventMessage message in Enum.GetValues(typeof(EventMessage)))
			{
				if (message != EventMessage.TIME_TICK)
					app.SubscribeEventMessage(PluginIdentifier, message);
			}
		}

		public void EventMessageHandler(int message, EventMessageArgs args)
		{
			// The message is recorded before unsubscribing or throwing, so a handler set to throw
			// still shows up as having received it.
			lock (Received)
				Received.Add(message);
			if (Unsubscribes)
				App.UnsubscribeEventMessage(PluginIdentifier, message);
			if (Throws)
				throw new InvalidOperationException("handler failed");
			// Only APP_SHUTDOWN with a set answer adds a bool; every other case adds the plugin
			// name as the response.
			if (message == (int)EventMessage.APP_SHUTDOWN && ShutdownAnswer.HasValue)
				args.AddResponse(ShutdownAnswer.Value);
			else
				args.AddResponse(PluginName);
		}

		/// <summary>
		/// Each read creates a new Panel and stores it in Page, so Page always holds the most
		/// recently requested control.
		/// </summary>
		public Control PageControl { get { return Page = new Panel(); } }
		public void ApplyConfiguration() { Applied++; }
		public void CancelConfiguration() { Cancelled++; }

		public ScriptableObject[] ScriptableObjects
		{
			get { return new ScriptableObject[] { new ScriptableObject(PluginName, this) }; }
		}
	}

	public class ControlTabPlugin : TestPlugin, IControlTab
	{
		private Panel _panel = new Panel();
		public Panel TabPagePanel { get { return _panel; } }
		public string TabTitle { get { return "Control tab"; } }
	}

	public class MainTabPlugin : TestPlugin, IMainTab, IImageImporter
	{
		private Panel _panel = new Panel();
		public IApplication ImportedInto;
		public Panel TabPagePanel { get { return _panel; } }
		public string TabTitle { get { return "Main tab"; } }
		public void StartImport(IApplication app) { ImportedInto = app; }
	}

	public class ArchivePlugin : TestPlugin, IArchiveProvider
	{
		/// <summary>
		/// This is the only class here that changes PluginType from General.
		/// </summary>
		public override ZalroLiaPluginType PluginType { get { return ZalroLiaPluginType.ArchiveProvider; } }
	}

	/// <summary>An abstract base, which Add and the archive providers must pass over.</summary>
	public abstract class AbstractArchivePlugin : ArchivePlugin
	{
	}

	public class FormatPlugin : TestPlugin, IImageFormatProvider, IImageViewer
	{
		public virtual string[] SupportedExtensions { get { return new string[] { "jpg", "png" }; } }
	}

	public class OtherFormatPlugin : FormatPlugin
	{
		/// <summary>
		/// The list mixes upper and lower case and shares png with FormatPlugin.
		/// </summary>
		public override string[] SupportedExtensions { get { return new string[] { "PNG", "tif", "BMP" }; } }
	}

	/// <summary>
	/// Serves the database "TestDb": two albums, and script 7, run when TriggerMessage is sent.
	/// </summary>
	public class DbPlugin : TestPlugin, IDbManager, IImageDbSerializer
	{
		public const int TriggerMessage = (int)EventMessage.SELECTION_CHANGED;
		public static string ScriptCode = "";

		public DatabaseDescriptor[] GetSupportedDatabases()
		{
			// GetDatabaseSerializer returns this plugin only for TestDb; for OtherDb it returns
			// null.
			return new DatabaseDescriptor[] { new DatabaseDescriptor("OtherDb"), new DatabaseDescriptor("TestDb") };
		}

		public IImageDbSerializer GetDatabaseSerializer(DatabaseDescriptor descriptor)
		{
			return descriptor.DatabaseID == "TestDb" ? this : null;
		}

		public int[] GetUncategorizedImages() { return new int[] { 1, 2 }; }

		public Album[] GetAlbums()
		{
			// Album 10 holds images 3 and 4 and album 11 holds none, while images 1 and 2 are
			// uncategorized.
			Album holiday = new Album(10, "Holiday", "");
			holiday.ImageFileIDs.AddRange(new int[] { 3, 4 });
			return new Album[] { holiday, new Album(11, "Empty", "") };
		}

		/// <summary>Thumbnail id = image id + 100.</summary>
		public int[] GetThumbIDs(int[] imageFileIDs)
		{
			return Array.ConvertAll(imageFileIDs, delegate(int id) { return id + 100; });
		}

		public ScriptCodeItem[] GetScriptData()
		{
			// The listing carries only the ID; the code comes from GetScript, which reads the
			// static ScriptCode when it is called, so a test can set it first.
			ScriptCodeItem listed = new ScriptCodeItem();
			listed.ID = 7;
			return new ScriptCodeItem[] { listed };
		}

		public ScriptCodeItem GetScript(int scriptID)
		{
			return Scripts.Item(scriptID, ScriptCode, false);
		}

		public ScriptEventTrigger[] GetScriptTriggers()
		{
			// This binds script 7 to TriggerMessage, which is SELECTION_CHANGED.
			return new ScriptEventTrigger[] { new ScriptEventTrigger(7, TriggerMessage) };
		}
	}
}
