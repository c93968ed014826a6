namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// HostTabPage
	/// This class allows user to connect PluginLib.ITabBase derived classes
	/// to the tab page controls in aForm (which object is created by this class).
	/// </summary>
	public class HostTabPage : System.Windows.Forms.TabPage
	{
		/// <summary>
		/// Ties the tab to one plugin; the tab hosts that plugin's own panel instead of a copy.
		/// </summary>
		PluginLib.ITabBase _plugin;

		public HostTabPage(PluginLib.ITabBase plugin)
		{
			_plugin = plugin;
			Controls.Add(_plugin.TabPagePanel);
			// The panel is added before being docked so Fill sizes it to this tab page.
			_plugin.TabPagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			Text = _plugin.TabTitle;
		}
	}

	public class HostMainTabPage : HostTabPage
	{
		public HostMainTabPage(PluginLib.IMainTab plugin) : base(plugin)
		{

		}
	}
}
