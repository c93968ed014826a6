using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalroLia.PluginLib
{
	/// <summary>
	/// What the host does with a plugin beyond the interfaces it implements.
	/// </summary>
	public enum ZalroLiaPluginType
	{
		General,
		ArchiveProvider
	}

	/// <summary>
	/// Every plugin implements this; the host creates it by type name and calls Initialize once.
	/// </summary>
	public interface IPlugin
	{
		string PluginName { get; }
		Guid PluginIdentifier { get; }
		Icon PluginIcon32x32 { get; }
		bool LoadInSeparateDomain { get; }
		/// <summary>Null when the plugin has nothing to configure.</summary>
		IPluginConfigPage ConfigurationPage { get; }
		ZalroLiaPluginType PluginType { get; }
		void Initialize(IApplication app);
		void EventMessageHandler(int message, EventMessageArgs args);
	}

	/// <summary>
	/// A page the host shows in its plugin configuration dialog.
	/// </summary>
	public interface IPluginConfigPage
	{
		Control PageControl { get; }
		void ApplyConfiguration();
		void CancelConfiguration();
	}

	/// <summary>
	/// A panel the host puts on a tab page of its own.
	/// </summary>
	public interface ITabBase
	{
		Panel TabPagePanel { get; }
		string TabTitle { get; }
	}

	/// <summary>A plugin shown as a tab in the left-hand control area.</summary>
	public interface IControlTab : ITabBase, IPlugin
	{
	}

	/// <summary>A plugin shown as a tab in the main view.</summary>
	public interface IMainTab : ITabBase, IPlugin
	{
	}

	/// <summary>A plugin listed under File > Import.</summary>
	public interface IImageImporter : IPlugin
	{
		void StartImport(IApplication app);
	}

	/// <summary>Reads and writes the image files with the given extensions.</summary>
	public interface IImageFormatProvider
	{
		/// <summary>Extensions without the dot, such as "jpg".</summary>
		string[] SupportedExtensions { get; }
	}

	public interface IImageViewer
	{
	}

	public interface IZalroLiaImage
	{
	}

	public interface IArchiveProvider
	{
	}

	/// <summary>A plugin that hands objects to scripts.</summary>
	public interface IScriptablePlugin
	{
		ScriptableObject[] ScriptableObjects { get; }
	}
}
