using System;

namespace ZalroLia.PhotoManager.PluginMgr
{
	/// <summary>
	/// Event argument that carries an instance of a plugin.
	/// </summary>
	public class PluginEventArgs : EventArgs
	{
		private PluginLib.IPlugin _plugin;

		/// <summary>
		/// Initializes a new instance of the PluginEventArgs object.
		/// </summary>
		/// <param name="plugin">The plugin that has raised an event.</param>
		public PluginEventArgs(PluginLib.IPlugin plugin)
		{
			// Stored as given, and Plugin returns it unchanged, so a null plugin passes through.
			_plugin = plugin;
		}

		/// <summary>
		/// Gets the plugin that has raised the event.
		/// </summary>
		public PluginLib.IPlugin Plugin
		{
			get
			{
				return _plugin;
			}
		}
	}
}
