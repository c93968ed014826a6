using System;
using System.Collections;
using System.Reflection;

namespace ZalroLia.PhotoManager.PluginMgr
	{
	using ZalroLia.PluginLib;
	using ZalroLia.UtilityLib;

	/// <summary>
	/// Reads the plugin list and the extension mappings when constructed. SavePluginsConfig writes
	/// both back in the same section layout.
	/// </summary>
	internal class PluginManager
		{
		#region Member variables
		private const string _pluginsCfgFile = "plugins";
		private const string _imgMapCfgFile = "imgfmtmapping";
		private IApplication _app;
		private System.Collections.Generic.List<PluginDescriptor> _plugins = new System.Collections.Generic.List<PluginDescriptor>();
		private Hashtable _imageFormatPluginsByExtension = new Hashtable();
		private IImageViewer _mainViewer;
		private Hashtable _dbSerializers = new Hashtable();
		private System.Collections.Specialized.StringCollection _supportedExtensions = 
			new System.Collections.Specialized.StringCollection();
		#endregion // Member variables

		#region Constructors
		internal PluginManager(IApplication app)
			{
			_app = app;
			LoadPluginConfigs();
			}
		#endregion // Constructors


		#region Get/Set Properties
		internal IImageViewer MainViewer
			{
			get
				{
				return _mainViewer;
				}
			}


		internal System.Collections.Specialized.StringCollection SupportedExtensions
			{
			get
				{
				return this._supportedExtensions;
				}
			}
		#endregion // Get/Set Properties


		#region Internal methods
		internal PluginDescriptor [] GetDescriptors()
			{
			return _plugins.ToArray();
			}

		public event PluginEventHandler PluginLoaded;

		internal void AddDescriptor(PluginDescriptor descriptor)
			{
			foreach (PluginDescriptor pd in this._plugins)
				{
				// Don't add a duplicate
				if (pd.Identifier == descriptor.Identifier) return;
				}
			_plugins.Add(descriptor);
			}


		internal IImageDbSerializer GetDbSerializer(string databaseId)
			{
			if (_dbSerializers.ContainsKey(databaseId))
				{
				return _dbSerializers[databaseId] as IImageDbSerializer;
				}
			foreach (PluginDescriptor pd in this._plugins)
				{
				if ( pd.Instance is IDbManager )
					{
					DatabaseDescriptor [] descriptors = (pd.Instance as IDbManager).GetSupportedDatabases();
					foreach ( DatabaseDescriptor descriptor in descriptors )
						{
						if ( descriptor.DatabaseID == databaseId )
							{
							IImageDbSerializer ret = (pd.Instance as IDbManager).GetDatabaseSerializer(descriptor);
							// A null serializer is cached as well, so later calls return null
							// without rescanning.
							this._dbSerializers.Add(databaseId, ret);
							return ret;
							}
						}
					}
				}
			return null;
			}


		internal IPlugin LoadPlugin(PluginDescriptor pluginDescriptor)
			{
			// Only load plugins within the same appdomain right now,
			// handling separate domains would be a bit more trouble
			// and is not needed right now.
			if (pluginDescriptor.LoadInSeparateDomain)
				throw new NotImplementedException("Can't load plugins in separate domains yet");
			// Perform the familiar CreateInstance operation
			Assembly assembly = Assembly.LoadFrom(_app.PluginsRootFolder + pluginDescriptor.Filename);
			// TypeName must name an IPlugin type in that assembly, otherwise Instance is null and
			// GetType fails.
			pluginDescriptor.Instance = assembly.CreateInstance(pluginDescriptor.TypeName) as IPlugin;
			// PluginLoaded is raised before Initialize, so handlers receive a plugin that is not
			// yet initialised.
			OnPluginLoaded(pluginDescriptor.Instance);
			pluginDescriptor.Type = pluginDescriptor.Instance.GetType();
			pluginDescriptor.Instance.Initialize(_app);
			pluginDescriptor.Loaded = true;
			// Extension and viewer registration happen only after Initialize.
			CheckSpecialPlugins(pluginDescriptor);
			return pluginDescriptor.Instance;
			}


		internal IArchiveProvider [] GetArchiveProviders()
			{
			System.Collections.Generic.List<IArchiveProvider> lst = new System.Collections.Generic.List<IArchiveProvider> ();
			foreach (PluginDescriptor pd in _plugins)
				{
				// Descriptors that are not loaded yet have no Instance and are skipped.
				if (pd.Instance != null && pd.Instance.PluginType == ZalroLiaPluginType.ArchiveProvider)
					{
					Assembly asm = pd.Instance.GetType().Assembly;
					Type [] types = asm.GetExportedTypes();
					foreach (Type ty in types)
						{
						Type [] interfaces = ty.GetInterfaces();
						foreach (Type intf in interfaces)
							{
							if (intf.FullName == "ZalroLia.PluginLib.IArchiveProvider" && !ty.IsAbstract)
								{
								// A new provider instance is created on every call. Types are
								// matched by interface name rather than by type identity; abstract
								// types cannot be created and are skipped.
								lst.Add (asm.CreateInstance(ty.FullName) as IArchiveProvider);
								}
							}
						}
					}
				}
			return lst.ToArray();
			}


		internal void SavePluginsConfig()
			{
			SavePluginsXml();
			SaveImageMappingsXml();
			}


		internal IPlugin [] GetPluginsByType(System.Type pluginType)
			{
			System.Collections.ArrayList ret = new System.Collections.ArrayList();
			foreach (PluginDescriptor pd in this._plugins)
				{
				if (pd.Instance != null)
					{
					Type typ = pd.Instance.GetType().GetInterface(pluginType.FullName);
					if (typ != null)
						ret.Add(pd.Instance);
					}
				}
			// pluginType must be an interface, because GetInterface looks it up by name. The cast
			// yields null unless that type is an IPlugin type.
			return ret.ToArray(pluginType) as IPlugin [];
			}


		internal IImageFormatProvider GetImageFormatPlugin( string extension )
			{
			// Remove any dots that we're passing in
			extension = extension.Replace(".","").ToLower();
			if (this._imageFormatPluginsByExtension.ContainsKey(extension))
				{
				// Lookup keys are lowercased and have no dots, so stored mapping keys only match
				// in that form.
				PluginDescriptor pd = _imageFormatPluginsByExtension[extension.Trim().ToLower()] as PluginDescriptor;
				return pd.Instance as IImageFormatProvider;
				}
			// Indexing the extensions hasn't progressed this far - so
			// we need to enumerate them.
			string wanted = extension.Trim().ToLower();
			foreach (PluginDescriptor pd in this._plugins)
				{
				IImageFormatProvider imageProvider = pd.Instance as IImageFormatProvider;
				if (imageProvider != null)
					{
					// The fallback returns the first loaded provider listing the extension, in any
					// case, and is not cached. Unloaded plugins have a null Instance and are skipped.
					if (Array.Exists<string>(imageProvider.SupportedExtensions, delegate(string ext) { return ext.ToLower() == wanted; })) 
						{
						return imageProvider;
						}
					}
				}
			return null;
			}


		internal IPlugin GetPlugin( System.Guid pluginID )
			{
			foreach ( PluginDescriptor pd in this._plugins )
				{
				if (pd.Instance != null && pd.Instance.PluginIdentifier == pluginID)
					{
					return pd.Instance;
					}
				}
			return null;
			}
		#endregion // Internal methods


		#region Private helper methods
		#region Plugins XML Config
		/// <summary>
		/// Save the plugins list to disk
		/// </summary>
		private void SavePluginsXml()
			{
			// Get the local configuration information
			IConfigManager cmgr = _app.GetConfigManager(_pluginsCfgFile);
			// Write out the number of plugins
			cmgr.SetInt32Value("Plugins", "Count", _plugins.Count);
			// Loop through and write out each config entry
			int pluginIndex = 0;
			// Sections run Plugin0 to Count-1. Leftover higher sections from a longer list are
			// ignored on load, because only Count entries are read.
			foreach (PluginDescriptor pd in _plugins)
				{
				string section = "Plugin" + pluginIndex.ToString();
				cmgr.SetValue(section, "Name", pd.Name);
				cmgr.SetValue(section, "Guid", pd.Identifier.ToString());
				cmgr.SetValue(section, "Filename", pd.Filename);
				cmgr.SetValue(section, "Typename", pd.TypeName);
				++pluginIndex;
				}
			// Save the configuration
			cmgr.SaveConfig();
			}


		/// <summary>
		/// Save the image mappings list to disk
		/// </summary>
		private void SaveImageMappingsXml()
			{
			// Get the local configuration information
			IConfigManager cmgr = _app.GetConfigManager(_imgMapCfgFile);
			// Write out the number of image format mappings
			cmgr.SetInt32Value("ImageMappings","Count", this._imageFormatPluginsByExtension.Count);
			// Loop through and write out each config entry
			int mappingIndex = 0;
			// Hashtable enumeration order is not fixed, so a mapping's section number can change
			// between saves.
			foreach (string key in this._imageFormatPluginsByExtension.Keys)
				{
				string section = "Mapping" + mappingIndex.ToString();
				cmgr.SetValue(section, "Extension", key);
				cmgr.SetValue(section, "Guid", (this._imageFormatPluginsByExtension[key] as PluginDescriptor).Identifier.ToString());
				++mappingIndex;
				}
			// Save the configuration
			cmgr.SaveConfig();
			}


		/// <summary>
		/// Loads the various configuration files that contains information about
		/// the plugins assembly.
		/// </summary>
		private void LoadPluginConfigs()
			{
			// A FormatException, such as a malformed Guid or count, silently stops loading.
			// Plugins read before it stay, and mappings are skipped if the plugin list failed.
			// Other exceptions are not caught.
			try 
				{
				// Load XML Config
				LoadPluginsXml();
				// Load Image Mappings
				LoadImageMappingsXml();
				}
			catch ( System.FormatException ) { }
			}


		/// <summary>
		/// Loads the plugins.config file that contains information about the plugins.
		/// </summary>
		private void LoadPluginsXml()
			{
			// Get the configuration information
			IConfigManager cmgr = _app.GetConfigManager(_pluginsCfgFile);
			int pluginCount = cmgr.GetInt32Value("Plugins","Count", 0);
			// Empty the plugin list
			_plugins.Clear();
			// Loop through and add each config entry
			for ( int pluginIndex = 0; pluginIndex < pluginCount; pluginIndex++ )
				{
				// Get the configuration information for this plugin
				string section = "Plugin" + pluginIndex.ToString();
				// Read the name from the configuration
				string pluginName = cmgr.GetValue(section,"Name","");
				// An empty or missing Guid makes new Guid throw FormatException, which ends the
				// load.
				string pluginGuid = cmgr.GetValue(section,"Guid","");
				string pluginFile = cmgr.GetValue(section,"Filename","");
				string pluginType = cmgr.GetValue(section,"Typename","");
				// Construct the PluginDescriptor
				PluginDescriptor pd = new PluginDescriptor(pluginFile, new Guid(pluginGuid), pluginName, pluginType);
				// Add it to the lists.
				_plugins.Add(pd);
				}
			}



		/// <summary>
		/// Loads the imgfmtmapping.config file that contains information about the
		/// image format mappings for image open operations
		/// </summary>
		private void LoadImageMappingsXml()
			{
			// Must run after LoadPluginsXml: mappings are resolved against _plugins. A mapping
			// whose Guid matches no plugin is dropped and will be gone on the next save.
			IConfigManager cmgr = this._app.GetConfigManager(_imgMapCfgFile);
			// Load the values from the configuration file
			int mappingCount = cmgr.GetInt32Value("ImageMappings","Count", 0);
			for ( int mappingIndex = 0; mappingIndex < mappingCount; mappingIndex++ )
				{
				// Get the configuration information for this mapping
				string section = "Mapping" + mappingIndex.ToString();
				// Read the extension and plugin identifier from the configuration
				string extension = cmgr.GetValue(section,"Extension","");
				string guid = cmgr.GetValue(section,"Guid","");
				foreach (PluginDescriptor pd in this._plugins)
					{
					if ( pd.Identifier == new Guid( guid ) )
						{
						// Hashtable.Add throws ArgumentException if the same extension is mapped
						// twice, and LoadPluginConfigs does not catch that.
						_imageFormatPluginsByExtension.Add(extension, pd);
						}
					}
				}
			// Save the configuration if it was created in this method
			cmgr.SaveConfig();
			}
		#endregion // Plugins XML Config

		
		/// <summary>
		/// Checks a provided plugin descriptor object for special type information, such
		/// as IImageViewer or IImageFormatProvider.
		/// </summary>
		/// <param name="pluginDescriptor">
		/// The plugin descriptor object to be tested.
		/// </param>
		private void CheckSpecialPlugins(PluginDescriptor pluginDescriptor)
			{
			// Inactive plugins add no extensions and cannot become the main viewer.
			if (!pluginDescriptor.Active) return;
			if (pluginDescriptor.Instance is IImageFormatProvider)
				{
				IImageFormatProvider provider = pluginDescriptor.Instance as IImageFormatProvider;
				foreach (string ext in provider.SupportedExtensions)
					{
					// Extensions are stored lowercased and without duplicates.
					if (!_supportedExtensions.Contains(ext.ToLower()))
						{
						_supportedExtensions.Add(ext.ToLower());
						}
					}
				}
				// Only plugins of a viewing type (regular, graphical, etc)
				if ( ( pluginDescriptor.Instance is IImageViewer )
					&& _mainViewer == null )
					{
					// Keep track of the main image viewer
					_mainViewer = pluginDescriptor.Instance as IImageViewer;
					}
			}
		#endregion // Private helper methods


		#region Event Invocation
		protected void OnPluginLoaded(IPlugin plugin)
			{
			if (null != PluginLoaded)
				{
				PluginLoaded(this,new PluginEventArgs(plugin));
				}
			}
		#endregion // Event Invocation
		}
	}
