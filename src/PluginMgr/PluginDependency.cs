using System;

namespace ZalroLia.PhotoManager.PluginMgr
{
	/// <summary>
	/// Defines a dependency on another plugin.
	/// </summary>
	public class PluginDependency
	{
		private System.Guid _pluginIdentifier;
		private string _pluginName;
		private System.Version _minimumVersion;
		private System.Version _preferredVersion;

		/// <summary>
		/// Creates a new Plugin Dependency.
		/// </summary>
		/// <param name="pluginIdentifier">GUID of the plugin this plugin is dependent on.</param>
		/// <param name="pluginName">Name of the plugin this plugin is dependent on.</param>
		/// <param name="minimumVersion">Minimum acceptable version.</param>
		/// <param name="preferredVersion">Preferred version.</param>
		public PluginDependency(System.Guid pluginIdentifier, string pluginName, System.Version minimumVersion, System.Version preferredVersion)
		{
			_pluginIdentifier = pluginIdentifier;
			_pluginName = pluginName;
			_minimumVersion = minimumVersion;
			_preferredVersion = preferredVersion;
		}

		/// <summary>
		/// GUID of the dependent plugin.
		/// Read-only.
		/// </summary>
		public System.Guid PluginIdentifier { get { return _pluginIdentifier; } }

		/// <summary>
		/// Name of the dependent plugin.
		/// Read-only.
		/// </summary>
		public string PluginName { get { return _pluginName; } }


		/// <summary>
		/// Minimum required version of the dependent plugin.
		/// Read-only.
		/// </summary>
		public Version MinimumVersion { get { return (_minimumVersion.Clone() as Version); } }

		/// <summary>
		/// Preferred version of the dependent plugin. This is the version the plugin
		/// was designed to work with.
		/// Read-only.
		/// </summary>
		public Version PreferredVersion { get { return (_preferredVersion.Clone() as Version); } }
	}
}
