/*
 * Runs a photo manager desktop application through one static instance that Main creates. Main
 * sets up folders, logging, version numbers and assembly-resolution hooks, loads every plugin
 * descriptor, registers archive providers, runs the main form until it closes, then removes the
 * hooks and saves configs. Plugins talk over an integer-keyed message bus. SendEventMessage runs
 * script triggers and then each subscribed plugin's handler synchronously, while PostEventMessage
 * queues items that the Application.Idle handler sends one at a time. A one-second timer posts
 * TIME_TICK into that queue, and scripts loaded from the default database serializer run either
 * inline on a shared engine or as thread pool jobs with their own engine.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZalroLia.Controls.Theme;
using ZalroLia.Data;
using ZalroLia.PhotoManager.PluginMgr;
using ZalroLia.PhotoManager.Configuration;
using ZalroLia.PhotoManager.ThreadPool;
using ZalroLia.PluginLib;
using ZalroLia.UtilityLib;
using nScriptHost;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Summary description for PhotoManagerApp.
	/// </summary>
	public class PhotoManagerApp : IApplication
	{
		#region Local Variables

		// Application elements
		static private PhotoManagerApp	_theApp = null;
		/// <summary>
		/// Filled from the executing assembly's version in InitAppAssembly.
		/// </summary>
		private int						_minorVersion;
		private int						_majorVersion;
		private int						_build;
		/// <summary>
		/// Config and plugin folders are built by appending "ConfigFiles\\" and "Plugins\\"
		/// directly onto this value.
		/// </summary>
		private string					_appPath;
		private string					_pluginRootFolder;
		private string					_tempFolder;
		private string					_dataFolder;
		private string					_configFolder;

		/// <summary>
		/// Assigning through CurrentFolder sends CURRENT_FOLDER_CHANGED.
		/// </summary>
		private string					_currentFolder;

		private PluginManager			_pluginMgr = null;
		/// <summary>
		/// Stays null until Main assigns the main form, which happens after STARTUP_COMPLETE has
		/// already been sent.
		/// </summary>
		private IAppWindow				_appWindow = null;
		/// <summary>
		/// Fires on a thread pool thread, so it only posts; it never sends directly.
		/// </summary>
		private System.Threading.Timer	_appTimer;
		private PhotoManagerMainForm	_mainForm;

		/// <summary>
		/// Cache of config managers keyed by config file name, filled lazily by GetConfigManager;
		/// AppCleanup saves every entry.
		/// </summary>
		private ListDictionary			_configManagers = new ListDictionary();
		private IZalroLiaLogger			_logger;
		private IZalroLiaImage			_currentImage = null;

		/// <summary>
		/// Supplies the localized name and description of the Uncategorized album.
		/// </summary>
		private ResourceHelper			_resHelper = Utility.GetResourceHelper(Assembly.GetCallingAssembly());

		private ImageSelection			_currentImageSelection = new ImageSelection();
		/// <summary>
		/// Maps each plugin-registered message name to the id RegisterMessage gave it.
		/// </summary>
		private Dictionary<string, int>	_userMessages = new Dictionary<string,int>();
		/// <summary>
		/// Maps a message id to subscribed plugin ids in subscription order; a key exists only
		/// while its list has at least one entry.
		/// </summary>
		private Dictionary<int, List<Guid>>	_messageSubscriptions = new Dictionary<int,List<Guid>>();
		/// <summary>
		/// Filled by PostEventMessage from any thread, including the timer, and drained by
		/// SendQueuedMessage on idle.
		/// </summary>
		public Queue<EventMessageItem>	_queuedMessages = new Queue<EventMessageItem>();
		/// <summary>
		/// RegisterMessage hands out this value and then increments it, so the first new name gets
		/// 4096 and the second gets 4097.
		/// </summary>
		private int						_lastRegMessage = 4096;	// The first id for plugin registered messages.

		/// <summary>
		/// Runs the script-loading job and any script marked to execute on its own thread; Main
		/// shuts it down after the form closes.
		/// </summary>
		private ThreadPoolManager		_threadPool = new ThreadPoolManager(2, 5);
		/// <summary>
		/// Scripts keyed by script ID; ScriptLoadThread clears and refills this same dictionary
		/// instance.
		/// </summary>
		private Dictionary<int, ScriptCodeItem>	_scripts = new Dictionary<int,ScriptCodeItem>();
		/// <summary>
		/// Script triggers grouped by the event message id that fires them.
		/// </summary>
		private Dictionary<int, List<ScriptEventTrigger>> _scriptTriggers = new Dictionary<int,List<ScriptEventTrigger>>();
		/// <summary>
		/// Created on the first inline RunScript and reused afterwards, with a reset after each
		/// run.
		/// </summary>
		private ScriptingHost			_scriptEngine = null;

		#endregion
		#region Application Object

		/// <summary>
		/// InitAppAssembly runs before the plugin manager is created, so folders, logger and
		/// configuration are ready by the time the manager receives this instance.
		/// </summary>
		public PhotoManagerApp()
		{
			InitAppAssembly();
		
			_pluginMgr = new PluginManager(this);
			_pluginMgr.PluginLoaded += new PluginEventHandler(PluginMgr_PluginLoaded);

			// App event wireups
			Application.Idle += new EventHandler(this.Application_Idle);
		}

		internal PluginManager PluginManager { get { return _pluginMgr; } }

		#endregion
		#region IApplication Object Implementation

		public IImageFormatProvider GetImageFormatProvider(string extension)
		{
			return _pluginMgr.GetImageFormatPlugin(extension);
		}

		public IImageFormatProvider GetImageFormatProvider(IZalroLiaImage image)
		{
			return null;
		}

		public IPlugin[] GetPluginsByType(Type type)
		{
			return _pluginMgr.GetPluginsByType(type);
		}

		/// <summary>
		/// Compares case-insensitively through ToLower, so ".JPG" matches a registered ".jpg".
		/// </summary>
		public bool IsSupportedImageExtension(string extension)
		{
			foreach (string ext in _pluginMgr.SupportedExtensions)
			{
				if (ext.ToLower() == extension.ToLower())
					return true;
			}

			return false;
		}

		/// <summary>
		/// Reads Database.DBManager from the PhotoManager config. An empty or whitespace value logs
		/// a warning and returns null, and callers treat null as "no database".
		/// </summary>
		public IImageDbSerializer GetDefaultDbSerializer()
		{
			IConfigManager cm = GetConfigManager("PhotoManager");
			string serializer = cm.GetValue("Database", "DBManager", "");

			if (serializer.Trim().Length == 0)
			{
				Logger.Warning("No 'Database.DBManager' value found in PhotoManager.config");
				return null;
			}

			return _pluginMgr.GetDbSerializer(serializer);
		}

		/// <summary>
		/// The Uncategorized album with id -2 is always first. Without a serializer it is returned
		/// alone with no images; otherwise it receives the uncategorized image ids, and the
		/// serializer's albums follow it if there are any.
		/// </summary>
		public System.Collections.ArrayList GetAlbums()
		{
			System.Collections.ArrayList ret = new System.Collections.ArrayList();
			Album uncategorized = new Album(-2, _resHelper.GetString("UNCATEGORIZED"), _resHelper.GetString("UNCATEGORIZED_DESCRIPTION"));

			ret.Add(uncategorized);

			IImageDbSerializer serializer = GetDefaultDbSerializer();

			if (serializer == null)
				return ret;

			int[] uncategorizedIDs = serializer.GetUncategorizedImages();
			uncategorized.ImageFileIDs.AddRange(uncategorizedIDs);

			Album[] albums = serializer.GetAlbums();

			if (albums != null)
			{
				ret.AddRange(albums);
			}

			return ret;
		}

		/// <summary>
		/// Returns null when no serializer is configured; otherwise asks it for the thumbnails of
		/// the album's image file ids.
		/// </summary>
		public int[] GetAlbumThumbIDs(Album album)
		{
			IImageDbSerializer serializer = GetDefaultDbSerializer();

			if (serializer == null)
				return null;

			return serializer.GetThumbIDs(album.ImageFileIDs.ToArray());
		}

		public byte[] GetThumbnail(int thumbnailID)
		{
			return null;
		}

		/// <summary>
		/// Shows a modal dialog owned by the main form.
		/// </summary>
		public void ConfigurePlugin(Guid pluginID)
		{
			PluginConfigurationForm dlg = new PluginConfigurationForm(_pluginMgr, pluginID);
			dlg.ShowDialog(_mainForm);
		}

		#region IApplication Scripting

		/// <summary>
		/// Gathers scripting objects from each plugin whose type implements an interface named
		/// IScriptablePlugin. It then adds this application last under the variable name
		/// "Application".
		/// </summary>
		public ScriptableObject[] GetScriptableObjects()
		{
			List<ScriptableObject> scriptPlugins = new List<ScriptableObject>();
			PluginDescriptor[] descriptors = this._pluginMgr.GetDescriptors();

			// Fetch scripting interface object from plugins that support scripting
			foreach(PluginDescriptor desc in descriptors)
			{
				if (null != desc.Type.GetInterface("IScriptablePlugin"))
					scriptPlugins.AddRange((desc.Instance as IScriptablePlugin).ScriptableObjects);
			}

			ScriptableObject selfObj = new ScriptableObject("Application", this);
			scriptPlugins.Add(selfObj);

			return scriptPlugins.ToArray();
		}

		#endregion

		#region IApplication Event messages

		/// <summary>
		/// A name registered again gets its existing id back. The lock ensures two concurrent
		/// callers never receive the same new id.
		/// </summary>
		public int RegisterMessage(string message)
		{
			lock(_userMessages)
			{
				if (_userMessages.ContainsKey(message))
					return _userMessages[message];

				_userMessages.Add(message, _lastRegMessage);
				int ret = _lastRegMessage;
				Interlocked.Increment(ref _lastRegMessage);

				return ret;
			}
		}

		/// <summary>
		/// Delivers on the caller's thread: it validates the id, runs script triggers, then calls
		/// each subscriber in order. The subscription lock is held through every handler, so a
		/// concurrent subscribe or unsubscribe waits. A handler's exception is logged and
		/// swallowed, so later subscribers still receive the message.
		/// </summary>
		public void SendEventMessage(int message, EventMessageArgs args)
		{
			_logger.Info("SendEventMessage for message: " + message);

			lock(_messageSubscriptions)
			{
				// Plugin-registered ids start at 4096 and must have at least one subscriber or this
				// throws; the built-in ids pass even with no subscribers.
				if(message >= 4096 && !_messageSubscriptions.ContainsKey(message))
					throw new ArgumentException("Attempt to send unregistered message: MessageID: " + message);

				// Script triggers run before plugin handlers, and they run even when no plugin is
				// subscribed.
				PerformAppMessageHandling(message, args);

				if (!_messageSubscriptions.ContainsKey(message))
					return;

				// A copy, so a handler that unsubscribes on this thread does not change the list
				// being enumerated.
				Guid[] lstPlugins = _messageSubscriptions[message].ToArray();

				foreach(Guid id in lstPlugins)
				{
					IPlugin iPlugin = _pluginMgr.GetPlugin(id);

					try
					{
						iPlugin.EventMessageHandler(message, args);
					}
					catch(Exception ex)
					{
						_logger.Error("Exception in message: " + message + " handled by plugin " + iPlugin.PluginName, ex);
					}
				}
			}
		}

		public void SendEventMessage(EventMessage message, EventMessageArgs args)
		{
			SendEventMessage((int)message, args);
		}

		/// <summary>
		/// Only enqueues the message. After the idle handler sends it, the callback receives the
		/// same args object, so it can read the responses handlers left there.
		/// </summary>
		public void PostEventMessage(int message, EventMessageArgs args, EventMessageCallback callback)
		{
			lock(_queuedMessages)
			{
				_queuedMessages.Enqueue(new EventMessageItem(message, args, callback));
			}
		}

		public void PostEventMessage(EventMessage message, EventMessageArgs args, EventMessageCallback callback)
		{
			PostEventMessage((int)message, args, callback);
		}

		/// <summary>
		/// Subscribing the same plugin twice to one message is a no-op; the first subscription
		/// creates the list and the key.
		/// </summary>
		public void SubscribeEventMessage(Guid pluginID, int message)
		{
			lock(_messageSubscriptions)
			{
				List<Guid> pluginIDs = null;
				if (_messageSubscriptions.ContainsKey(message))
				{
					pluginIDs = _messageSubscriptions[message];
					if (pluginIDs.Contains(pluginID))
						return;	// arleady registered

					pluginIDs.Add(pluginID);
				}
				else
				{
					pluginIDs = new List<Guid>();
					pluginIDs.Add(pluginID);
					_messageSubscriptions.Add(message, pluginIDs);
				}
			}
		}

		public void SubscribeEventMessage(Guid pluginID, EventMessage message)
		{
			SubscribeEventMessage(pluginID, (int)message);
		}

		/// <summary>
		/// An unknown message or a plugin that is not subscribed is ignored.
		/// </summary>
		public void UnsubscribeEventMessage(Guid pluginID, int message)
		{
			lock(_messageSubscriptions)
			{
				if (!_messageSubscriptions.ContainsKey(message))
					return;

				List<Guid> pluginIDs = _messageSubscriptions[message];
				if (!pluginIDs.Contains(pluginID))
					return;

				pluginIDs.Remove(pluginID);

				// The key is dropped once its last subscriber leaves. After that, sending a
				// plugin-registered id (4096 and above) throws until someone subscribes again.
				if (pluginIDs.Count == 0)
					_messageSubscriptions.Remove(message);
			}
		}

		public void UnsubscribeEventMessage(Guid pluginID, EventMessage message)
		{
			UnsubscribeEventMessage(pluginID, (int)message);
		}

		/// <summary>
		/// There are two paths. An own-thread script is queued as a pool job with its own engine,
		/// and this call returns at once. Otherwise the script runs on the caller's thread on the
		/// shared engine, between SCRIPT_EXECUTION_BEGIN and SCRIPT_EXECUTION_COMPLETE. If Run
		/// throws, the exception propagates and no COMPLETE message is sent.
		/// </summary>
		public void RunScript(ScriptCodeItem codeItem)
		{
			if (codeItem.ExecuteOnOwnThread)
			{
				ScriptRunThread script = new ScriptRunThread(codeItem);
				_threadPool.QueueJob(script);
			}
			else
			{
				SendEventMessage(EventMessage.SCRIPT_EXECUTION_BEGIN, new ScriptExecutionEventMessageArgs(codeItem));
				
				// Event handlers are attached only once, when the shared engine is created.
				if (_scriptEngine == null)
				{
					_scriptEngine = new ScriptingHost();
					_scriptEngine.ScriptException += new ScriptExeceptionHandler(ScriptEngine_ScriptException);
					_scriptEngine.CompileError += new CompileErrorHandler(ScriptEngine_CompileError);
					_scriptEngine.ExecutionComplete += new EventHandler(ScriptEngine_ExecutionComplete);
				}

				// Code, references and globals are set again on every run because ResetEngine
				// follows each execution.
				_scriptEngine.SetScript(codeItem.Code, codeItem.Language);
				_scriptEngine.UseTemporaryFiles = true;

				foreach(string gac in codeItem.GACReferences)
				{
					_scriptEngine.AddReference(gac);
				}

				foreach(string local in codeItem.PathReferences)
				{
					_scriptEngine.AddReference( Path.GetDirectoryName(local), Path.GetFileName(local) );
				}

				// Scripts see every plugin's scriptable objects plus the application itself as
				// global variables.
				foreach(ScriptableObject obj in GetScriptableObjects())
				{
					_scriptEngine.AddGlobalObject(obj.VariableName, obj.ScriptObject);
				}
			
				_logger.Info("Running script " + codeItem.ScriptName);
				_scriptEngine.Run();
				// Resets the shared engine so the next inline script starts from a fresh state.
				_scriptEngine.ResetEngine(true);
				SendEventMessage(EventMessage.SCRIPT_EXECUTION_COMPLETE, new ScriptExecutionEventMessageArgs(codeItem));
			}
		}

		#endregion

		#region IApplication Members

		public string ApplicationFolder
		{
			get { return _appPath; }
		}

		public string PluginsRootFolder
		{
			get { return _pluginRootFolder; }
		}

		public string TemporaryFolder
		{
			get { return _tempFolder; }
		}

		public string AppDataFolder
		{
			get { return _dataFolder; }
		}

		public string ConfigFolder
		{
			get { return _configFolder; }
		}

		/// <summary>
		/// Each assignment sends CURRENT_FOLDER_CHANGED synchronously, even when the value has not
		/// changed.
		/// </summary>
		public string CurrentFolder
		{
			get { return _currentFolder; }
			set
			{
				_currentFolder = value;
				OnCurrentFolderChanged();
			}
		}

		/// <summary>
		/// Each assignment sends SELECTION_CHANGED synchronously to subscribers.
		/// </summary>
		public IZalroLiaImage CurrentImage
		{
			get { return this._currentImage; }
			set
			{
				this._currentImage = value;
				OnCurrentSelectionChanged();
			}
		}

		public int MinorVersion
		{
			get { return _minorVersion; }
		}

		public int MajorVersion
		{
			get { return _majorVersion; }
		}

		public int Build
		{
			get { return _build; }
		}

		public IAppWindow AppWindow
		{
			get { return _appWindow; }
		}

		/// <summary>
		/// Returns a new array, so callers cannot alter the plugin manager's collection.
		/// </summary>
		public string[] SupportedExtensions
		{
			get
			{
				string[] sa = new string[_pluginMgr.SupportedExtensions.Count];
				_pluginMgr.SupportedExtensions.CopyTo(sa, 0);
				return sa;
			}
		}

		public IImageViewer MainImageViewer
		{
			get { return _pluginMgr.MainViewer; }
		}

		public IImageSelection CurrentSelection
		{
			get { return _currentImageSelection; }
		}

		public IZalroLiaLogger Logger
		{
			get { return _logger; }
		}

		public IThreadPool ThreadPool
		{
			get { return _threadPool; }
		}

		/// <summary>
		/// Repeated calls with the same name return the same cached instance. Keys are compared
		/// with ordinary string equality, so the match is case-sensitive.
		/// </summary>
		public IConfigManager GetConfigManager(string configFile)
		{
			if (_configManagers.Contains(configFile))
				return _configManagers[configFile]  as IConfigManager;

			ZalroLia.PhotoManager.Configuration.ConfigManager newManager = new ZalroLia.PhotoManager.Configuration.ConfigManager(this, configFile);
			_configManagers.Add(configFile, newManager);

			return newManager;			
		}

		#endregion

		#endregion

		/// <summary>
		/// Order matters here. The folders come first, because the data folder is where the logger
		/// writes. The logger is fetched before the config is read, so an invalid level can already
		/// be logged. The level must be 1 to 4; for example, 7 logs an error and falls back to 1.
		/// Because this runs inside the constructor, TheApp is still null throughout.
		/// </summary>
		private void InitAppAssembly()
		{
			Thread.CurrentThread.Name = "Main";
			_appPath	= Utility.NormalizePath(Environment.CurrentDirectory);
			_configFolder = this._appPath + "ConfigFiles\\";
			_pluginRootFolder = _appPath + "Plugins\\";

			// Taken from the TEMP environment variable rather than a system call.
			_tempFolder	= Utility.NormalizePath(Environment.GetEnvironmentVariable("TEMP"));
			_dataFolder	= Utility.NormalizePath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
			_dataFolder += "ZalroLia\\";

			if (!Directory.Exists(_dataFolder))
			{
				Directory.CreateDirectory(_dataFolder);
			}

			_logger = ZalroLia.PhotoManager.Logger.Instance;
			IConfigManager cm = GetConfigManager("PhotoManager");
			// Defaults to 1 when the setting is missing.
			int loggingLevel = cm.GetInt32Value("Logging", "LogLevel", 1);
			if (loggingLevel < 1 || loggingLevel > 4)
			{
				Logger.Error("The Logging.LogLevel in PhotoManager.config has the invalid value of " + loggingLevel + ". Defaulting to 1");
				loggingLevel = 1;
			}

			(_logger as Logger).InitLogger(loggingLevel, _dataFolder);

			Assembly exeAssembly = Assembly.GetExecutingAssembly();
			// Mono leaves an assembly's ModuleResolve event unset and throws on it.
			if (Type.GetType("Mono.Runtime") == null) exeAssembly.ModuleResolve += new ModuleResolveEventHandler(this.App_ModuleResolve);
			// For a version of 2.1.345, the fields become major 2, minor 1 and build 345.
			AssemblyName an					= exeAssembly.GetName (false);			// no codebase
			_majorVersion					= an.Version.Major;
			_minorVersion					= an.Version.Minor;
			_build							= an.Version.Build;
			
			// Hook the assembly resolve event
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			AppDomain.CurrentDomain.TypeResolve += new ResolveEventHandler(CurrentDomain_TypeResolve);
			AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(this.CurrentDomain_AssemblyLoad);
			// Loads theme data from this executable's assembly.
			ThemeManager.Instance.LoadThemeData(Assembly.GetExecutingAssembly());
			
			// Setup timer interrupt.
			_appTimer = new System.Threading.Timer(new TimerCallback(AppTick), null, 1000, 1000);			
		}

		/// <summary>
		/// Queues script loading on the pool. Until that job finishes, _scripts and _triggers may
		/// be empty, so messages sent in the meantime trigger no scripts.
		/// </summary>
		private void PostStartupInit()
		{
			ScriptLoadThread dbScriptLoader = new ScriptLoadThread(this._scripts, this._scriptTriggers);
			_threadPool.QueueJob(dbScriptLoader);
		}

		/// <summary>
		/// Sends at most one queued item per call, so a backlog drains one item per idle event. The
		/// queue lock is held through the send and the callback. Other threads calling
		/// PostEventMessage wait meanwhile, but a handler on this thread can still post because C#
		/// locks are reentrant.
		/// </summary>
		private void SendQueuedMessage()
		{
			lock(_queuedMessages)
			{
				if (_queuedMessages.Count == 0)
					return;

				EventMessageItem item = _queuedMessages.Dequeue();

				SendEventMessage(item.Message, item.Args);

				if (item.Callback != null)
					item.Callback(item.Args);
			}
		}

		/// <summary>
		/// Runs every script bound to this message id through RunScript, so inline scripts block
		/// the sender. A trigger whose script ID is missing is logged and asserted in debug builds,
		/// then skipped.
		/// </summary>
		private void PerformAppMessageHandling(int message, EventMessageArgs args)
		{
			lock(_scriptTriggers)
			{
				if (_scriptTriggers.ContainsKey(message))
				{
					foreach(ScriptEventTrigger trigger in _scriptTriggers[message])
					{
						if (!_scripts.ContainsKey(trigger.ScriptID))
						{
							this.Logger.Error("Scripts does not contain SciptID " + trigger.ScriptID + " referenced in a trigger.");
							Debug.Assert(false, "ScriptID not found for script trigger.");
						}
						else
							RunScript(_scripts[trigger.ScriptID]);
					}
				}
			}
		}

		private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			_logger.Debug("AssemblyLoad " + args.LoadedAssembly.FullName);
		}

		#region Application Events
		/**************************************************************************
		 * Application minor tick interrupt to perform periodic operations. 
		 * 
		 * The interrupt fires every one second to post the
		 * time tick messages which update idle components.
		 * 
		 **************************************************************************/
		private void AppTick(Object stateinfo)
		{
			// Posted rather than sent, so TIME_TICK handlers run from the Application.Idle handler
			// on the UI thread instead of on the timer thread.
			PostEventMessage(EventMessage.TIME_TICK, new EventMessageArgs(), null);
		}
		/**************************************************************************
		 * Application.Idle 
		 * 
		 * Queued event messages are sent from the Application.Idle
		 * function handler.
		 * 
		 **************************************************************************/
		private void Application_Idle(object sender, EventArgs e)
		{
			SendQueuedMessage();
		}
		#endregion

		#region Plugin and Script events

		/// <summary>
		/// Handlers for the shared inline engine only log. The threaded runner's handlers also send
		/// error messages.
		/// </summary>
		private void ScriptEngine_ScriptException(object sender, ScriptExceptionEventArgs e)
		{
			_logger.Error("Script exception ", e.Exception);
		}

		private void ScriptEngine_CompileError(object sender, CompileErrorEventArgs e)
		{
			_logger.Error("Compile error (" + e.Error.Line.ToString() + ", " + e.Error.StartColumn + ") " + e.Error.Description);
		}

		private void ScriptEngine_ExecutionComplete(object sender, EventArgs e)
		{
			_logger.Info("Script completed.");
		}

		#endregion
		#region Application events

		/// <summary>
		/// APP_STARTUP_COMPLETE_INIT is queued, so it reaches plugins on a later idle event. Script
		/// loading is queued on the pool right after.
		/// </summary>
		internal void OnAppWindowDisplayed(IAppWindow appWindow)
		{
			PostEventMessage(EventMessage.APP_STARTUP_COMPLETE_INIT, new EventMessageArgs(), null);
			PostStartupInit();
		}

		/// <summary>
		/// Sent synchronously from Main before the main form exists.
		/// </summary>
		internal void OnStartupComplete()
		{
			SendEventMessage(EventMessage.STARTUP_COMPLETE, new EventMessageArgs());
		}

		// event handler on our Application object to handle on process start and
		// on close up
		protected internal virtual void OnAppShutdown(object sender, ref CancelEventArgs e)
		{
			// Plugins answer through args responses. Any boolean true cancels closing; for
			// example, responses {false, true} set Cancel. Non-boolean responses are ignored, and
			// Cancel is never set back to false here.
			EventMessageArgs args = new EventMessageArgs();
			SendEventMessage(EventMessage.APP_SHUTDOWN, args);

			// Let plugins cancel closure.
			object[] vals = args.GetAllResponses();
			if (vals != null && vals.Length > 0)
			{
				foreach(object o in vals)
					if (o is bool && Convert.ToBoolean(o))
						e.Cancel = true;
			}
		}

		protected internal virtual void OnCurrentSelectionChanged()
		{
			SendEventMessage(EventMessage.SELECTION_CHANGED, new EventMessageArgs());
		}

		protected internal virtual void OnCurrentFolderChanged()
		{
			SendEventMessage(EventMessage.CURRENT_FOLDER_CHANGED, new EventMessageArgs());
		}
		#endregion

		/// <summary>
		/// Logs the failure and returns null, so the runtime treats the module as unresolved.
		/// </summary>
		private Module App_ModuleResolve(object sender, ResolveEventArgs e)
		{
			_logger.Error("Error resolving module - " + e.Name);
			return null;
		}

		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Unable to resolve assembly
			int comma = args.Name.IndexOf(",");
			string filename = (comma < 0 ? args.Name : args.Name.Substring(0, comma)) + ".dll";

			// See if the file is in the current working directory
			string workingDir = Directory.GetCurrentDirectory() + "\\" + filename;
			if (File.Exists(workingDir))
				return Assembly.LoadFrom(workingDir);

			// See if the file is in the plugin root directory
			if (File.Exists(this._pluginRootFolder + filename))
				return Assembly.LoadFrom(this._pluginRootFolder + filename);

			Debug.WriteLine("Error resolving assembly - " + args.Name);
			return null;
		}

		/// <summary>
		/// Only writes a debug message; no type is ever supplied.
		/// </summary>
		private Assembly CurrentDomain_TypeResolve(object sender, ResolveEventArgs args)
		{
			Debug.WriteLine("Error resolving type - " + args.Name);
			return null;
		}

		#region Plugin events

		/// <summary>
		/// Plugins load on the main thread, so DoEvents lets the splash screen process pending
		/// messages and repaint after each plugin.
		/// </summary>
		private void PluginMgr_PluginLoaded(object sender, PluginEventArgs e)
		{
			SplashScreen.PluginLoaded(e.Plugin);
			Application.DoEvents();
		}

		#endregion

		/// <summary>
		/// Null until Main finishes constructing the instance.
		/// </summary>
		public static PhotoManagerApp TheApp
		{
			get { return _theApp; }
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// TheApp is assigned only after the constructor returns, so code running during
			// construction cannot reach the instance through TheApp.
			_theApp = new PhotoManagerApp();

			// The splash screen receives plugin-loaded updates through PluginMgr_PluginLoaded.
			SplashScreen.Show();

			// Sleep to display splash screen for at least a few ms
			Thread.Sleep(200);
			
			// Load all detected plugins
			foreach(PluginDescriptor desc in TheApp.PluginManager.GetDescriptors())
			{
				// Call LoadPlugin to register the plugin so calls to PluginManager.GetPlugin() are guarunteed to success in another plugin's constructor.
				TheApp.PluginManager.LoadPlugin(desc);
			}
			
			// Initialize the file system
			_theApp.InitFileSystem();

			SplashScreen.Close();

			// Handlers of STARTUP_COMPLETE run while AppWindow is still null.
			_theApp.OnStartupComplete();
		
			_theApp._mainForm =	new PhotoManagerMainForm();
			// Plugins see the window only through this interface member.
			_theApp._appWindow = _theApp._mainForm;			// Set interface member for plugins
			_theApp._mainForm.Application = _theApp;

			// Blocks until the main form closes.
			Application.Run(_theApp._mainForm);

			// The pool stops before AppCleanup disposes the timer and saves configs.
			_theApp._threadPool.Shutdown();
			AppCleanup(_theApp);
		}

		// Cleanup objects
		static private void AppCleanup(PhotoManagerApp app)
		{
			app._appTimer.Dispose();

			// The shared engine exists only if an inline script has run.
			if (app._scriptEngine != null)
			{
				app._scriptEngine.ScriptException -= new ScriptExeceptionHandler(app.ScriptEngine_ScriptException);
				app._scriptEngine.CompileError -= new CompileErrorHandler(app.ScriptEngine_CompileError);
				app._scriptEngine.ExecutionComplete -= new EventHandler(app.ScriptEngine_ExecutionComplete);
			}

			// Removing with a newly created delegate works because delegates compare equal when
			// their target and method match.
			app._pluginMgr.PluginLoaded -= new PluginEventHandler(app.PluginMgr_PluginLoaded);

			Assembly exeAssembly = Assembly.GetExecutingAssembly();
			if (Type.GetType("Mono.Runtime") == null) exeAssembly.ModuleResolve -= new ModuleResolveEventHandler(app.App_ModuleResolve);

			// App event remove
			Application.Idle -= new EventHandler(app.Application_Idle);

			// Unhook the assembly resolve event
			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(app.CurrentDomain_AssemblyResolve);
			AppDomain.CurrentDomain.TypeResolve -= new ResolveEventHandler(app.CurrentDomain_TypeResolve);
			AppDomain.CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler(app.CurrentDomain_AssemblyLoad);

			// ****
			// Plugin are responsible for saving their confuration at the proper shutdown event
			// ****
			foreach (ConfigManager cm in app._configManagers.Values)
			{
				// Writes each config manager that GetConfigManager created during the session.
				cm.SaveConfig();
			}
		}

		/// <summary>
		/// Registers each plugin's archive provider with FileSystem, in the order the plugin
		/// manager returns them.
		/// </summary>
		private void InitFileSystem()
		{
			IArchiveProvider[] providers = _pluginMgr.GetArchiveProviders();

			foreach (IArchiveProvider provider in providers)
			{
				FileSystem.AddProvider(provider);
			}
		}

		/// <summary>
		/// Pool job that reloads script code and triggers into the application's own dictionaries,
		/// which are passed by reference.
		/// </summary>
		private class ScriptLoadThread : IThreadPoolWorkerItem
		{
			private Dictionary<int, ScriptCodeItem>	_scripts;
			private Dictionary<int, List<ScriptEventTrigger>>	_triggers;

			internal ScriptLoadThread(Dictionary<int, ScriptCodeItem> scripts, Dictionary<int, List<ScriptEventTrigger>> triggers)
			{
				_scripts = scripts;
				_triggers = triggers;
			}

			/// <summary>
			/// Triggers are cleared before scripts, so during the reload no trigger refers to a
			/// script that has already been removed. The default serializer is looked up separately
			/// for each phase, and each script is then fetched in full by its ID.
			/// </summary>
			public object ThreadMethod()
			{
				// Clear the triggers first; they are reloaded after the scripts.
				lock(_triggers)
				{
					_triggers.Clear();
				}

				lock(_scripts)
				{
					_scripts.Clear();

					IImageDbSerializer serializer = PhotoManagerApp._theApp.GetDefaultDbSerializer();

					if (serializer != null)
					{
						ScriptCodeItem[] codeItems = serializer.GetScriptData();

						foreach (ScriptCodeItem item in codeItems)
						{
							// Dictionary.Add throws if the serializer returns the same ID twice.
							_scripts.Add(item.ID, serializer.GetScript(item.ID));
						}
					}
				}

				// Add event message triggers
				lock(_triggers)
				{
					IImageDbSerializer serializer = PhotoManagerApp._theApp.GetDefaultDbSerializer();

					if (serializer != null)
					{
						ScriptEventTrigger[] triggers = serializer.GetScriptTriggers();

						foreach(ScriptEventTrigger trigger in triggers)
						{
							// Groups triggers by message id; for example, two triggers on one id
							// share a single list.
							if (_triggers.ContainsKey(trigger.EventMessageID))
							{
								_triggers[trigger.EventMessageID].Add(trigger);
							}
							else
							{
								List<ScriptEventTrigger> lst = new List<ScriptEventTrigger>();
								lst.Add(trigger);
								_triggers.Add(trigger.EventMessageID, lst);
							}
						}
					}
				}

				return null;		// Ignored
			}

			public ThreadItemPriority Priority
			{
				get { return ThreadItemPriority.Normal; }
			}

			public bool LetThreadPoolDispose
			{
				get { return false; }
			}
		}
		/// <summary>
		/// Runs one script on a pool thread with a new engine, which the finally block disposes
		/// even when a step throws.
		/// </summary>
		private class ScriptRunThread : IThreadPoolWorkerItem
		{
			private ScriptingHost _scriptEngine = null;
			private ScriptCodeItem _codeItem = null;

			public ScriptRunThread(ScriptCodeItem codeItem)
			{
				_codeItem = codeItem;
			}

			public object ThreadMethod()
			{
				_scriptEngine = new nScriptHost.ScriptingHost();

				try
				{
				
					// BEGIN and COMPLETE are sent from the pool thread, so subscribers receive
					// them off the UI thread.
					PhotoManagerApp.TheApp.SendEventMessage(EventMessage.SCRIPT_EXECUTION_BEGIN, new ScriptExecutionEventMessageArgs(_codeItem));
					_scriptEngine.ScriptException += new ScriptExeceptionHandler(ScriptEngine_ScriptException);
					_scriptEngine.CompileError += new CompileErrorHandler(ScriptEngine_CompileError);
					_scriptEngine.ExecutionComplete += new EventHandler(ScriptEngine_ExecutionComplete);

					_scriptEngine.SetScript(_codeItem.Code, _codeItem.Language);
					_scriptEngine.UseTemporaryFiles = true;

					foreach(string gac in _codeItem.GACReferences)
					{
						_scriptEngine.AddReference(gac);
					}

					foreach(string local in _codeItem.PathReferences)
					{
						_scriptEngine.AddReference( Path.GetDirectoryName(local), Path.GetFileName(local) );
					}

					foreach(ScriptableObject obj in PhotoManagerApp.TheApp.GetScriptableObjects())
					{
						_scriptEngine.AddGlobalObject(obj.VariableName, obj.ScriptObject);
					}

					PhotoManagerApp.TheApp.Logger.Info("Running threaded script " + _codeItem.ScriptName);
					_scriptEngine.Run();
					// Sent only when Run returns normally.
					PhotoManagerApp.TheApp.SendEventMessage(EventMessage.SCRIPT_EXECUTION_COMPLETE, new ScriptExecutionEventMessageArgs(_codeItem));
				}
				finally
				{
					_scriptEngine.ScriptException -= new ScriptExeceptionHandler(ScriptEngine_ScriptException);
					_scriptEngine.CompileError -= new CompileErrorHandler(ScriptEngine_CompileError);
					_scriptEngine.ExecutionComplete -= new EventHandler(ScriptEngine_ExecutionComplete);
					_scriptEngine.Dispose();
				}
				return null;
			}

			public ThreadItemPriority Priority
			{
				get { return ThreadItemPriority.Normal; }
			}

			public bool LetThreadPoolDispose
			{
				get { return false; }
			}

			/// <summary>
			/// Unlike the shared engine's handler, this one also sends SCRIPT_EXECUTION_ERROR so
			/// that plugins learn of the failure.
			/// </summary>
			private void ScriptEngine_ScriptException(object sender, ScriptExceptionEventArgs e)
			{
				PhotoManagerApp.TheApp.SendEventMessage(EventMessage.SCRIPT_EXECUTION_ERROR, new ScriptExecutionErrorEventMessageArgs(e.Exception));
				PhotoManagerApp.TheApp.Logger.Error("Script exception ", e.Exception);
			}

			private void ScriptEngine_CompileError(object sender, CompileErrorEventArgs e)
			{
				// Sends SCRIPT_COMPILE_ERROR with the compiler's error before logging its line,
				// column and description.
				PhotoManagerApp.TheApp.SendEventMessage(EventMessage.SCRIPT_COMPILE_ERROR, new ScriptCompileErrorEventMessageArgs(e.Error));
				PhotoManagerApp.TheApp.Logger.Error("Compile error (" + e.Error.Line.ToString() + ", " + e.Error.StartColumn + ") " + e.Error.Description);
			}

			private void ScriptEngine_ExecutionComplete(object sender, EventArgs e)
			{
				PhotoManagerApp.TheApp.Logger.Info("Script completed.");
			}
		}

	}
}
