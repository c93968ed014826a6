using System;
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager.PluginMgr
{
	/// <summary>
	/// Stores information on a plugin dll that has been loaded via reflection.
	/// </summary>
	public class PluginDescriptor 
	{
		#region Private/Internal members
		private string _filename;
		private string _name;
		private Guid _identifier;
		private Type _type;
		/// <summary>
		/// These fields are public and also exposed through properties, so both give the same
		/// values.
		/// </summary>
		public IPlugin _instance;
		public AppDomain _hostingDomain;
		public string _typeName;
		/// <summary>
		/// Until changed, a descriptor is not loaded and is active.
		/// </summary>
		private bool _loaded = false;
		private bool _active = true;
		/// <summary>
		/// Loading in the plugin's own domain is off unless set.
		/// </summary>
		public bool _loadInSeparateDomain = false;
		#endregion

		/// <summary>
		/// The parameterless constructor leaves the name, file and identifier unset for the caller
		/// to fill in.
		/// </summary>
		public PluginDescriptor()
		{
		}

		/// <summary>
		/// Creates a new instance of PluginDescriptor that stores information about a loaded plugin.
		/// </summary>
		/// <param name="filename">The filename of the assembly that was loaded.</param>
		/// <param name="identifier">The unique identifier of the plugin that was loaded.</param>
		/// <param name="name">The name of the plugin that was loaded.</param>
		/// <param name="typeName">The name of the plugin type.</param>
		public PluginDescriptor(string filename, Guid identifier, string name, string typeName)
		{
			_filename = filename;
			_identifier = identifier;
			_name = name;
			_typeName = typeName;
		}


		#region Public properties

		public string Filename
		{
			get
			{
				return _filename;
			}
			set
			{
				_filename = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string TypeName
		{
			get
			{
				return _typeName;
			}
			set
			{
				_typeName = value;
			}
		}

		public Guid Identifier
		{
			get
			{
				return _identifier;
			}
			set
			{
				_identifier = value;
			}
		}

		public Type Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public bool Loaded
		{
			get
			{
				return _loaded;
			}
			set
			{
				_loaded = value;
			}
		}

		public bool Active
		{
			get
			{
				return _active;
			}
			set
			{
				_active = value;
			}
		}

        public bool LoadInSeparateDomain
        {
            get
            {
                return _loadInSeparateDomain;
            }
            set
            {
                _loadInSeparateDomain = value;
            }
        }

		public IPlugin Instance
		{
			get
			{
				return _instance;
			}
			set
			{
				_instance = value;
			}
		}
		
		public AppDomain HostingDomain
		{
			get
			{
				return _hostingDomain;
			}
			set
			{
				_hostingDomain = value;
			}
		}
		#endregion

	}
}
