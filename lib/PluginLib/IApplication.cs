/*
 * Declares the host services a plugin is handed in Initialize: folder paths, image formats, the
 * current image and selection, the default database serializer, albums and thumbnails, scripts,
 * logging, the thread pool and config managers.
 */
using System;
using System.Collections;
using ZalroLia.Data;

namespace ZalroLia.PluginLib
{
	/// <summary>
	/// The host application as plugins see it: folders, plugins, event messages, scripts and the
	/// shared services.
	/// </summary>
	public interface IApplication
	{
		IImageFormatProvider GetImageFormatProvider(string extension);
		IImageFormatProvider GetImageFormatProvider(IZalroLiaImage image);
		IPlugin[] GetPluginsByType(Type type);
		bool IsSupportedImageExtension(string extension);
		IImageDbSerializer GetDefaultDbSerializer();
		ArrayList GetAlbums();
		int[] GetAlbumThumbIDs(Album album);
		byte[] GetThumbnail(int thumbnailID);
		void ConfigurePlugin(Guid pluginID);
		ScriptableObject[] GetScriptableObjects();

		/// <summary>
		/// Message ids are ints, and each overload taking EventMessage covers the host's own ids.
		/// RegisterMessage returns an id for a new named message. Subscriptions are made per plugin
		/// id. PostEventMessage takes a callback that receives the args once the message has
		/// reached its handlers, and the args carry any responses those handlers added.
		/// </summary>
		int RegisterMessage(string message);
		void SendEventMessage(int message, EventMessageArgs args);
		void SendEventMessage(EventMessage message, EventMessageArgs args);
		void PostEventMessage(int message, EventMessageArgs args, EventMessageCallback callback);
		void PostEventMessage(EventMessage message, EventMessageArgs args, EventMessageCallback callback);
		void SubscribeEventMessage(Guid pluginID, int message);
		void SubscribeEventMessage(Guid pluginID, EventMessage message);
		void UnsubscribeEventMessage(Guid pluginID, int message);
		void UnsubscribeEventMessage(Guid pluginID, EventMessage message);
		void RunScript(ScriptCodeItem codeItem);

		string ApplicationFolder { get; }
		string PluginsRootFolder { get; }
		string TemporaryFolder { get; }
		string AppDataFolder { get; }
		string ConfigFolder { get; }
		string CurrentFolder { get; set; }
		IZalroLiaImage CurrentImage { get; set; }
		int MinorVersion { get; }
		int MajorVersion { get; }
		int Build { get; }
		IAppWindow AppWindow { get; }
		string[] SupportedExtensions { get; }
		IImageViewer MainImageViewer { get; }
		IImageSelection CurrentSelection { get; }
		IZalroLiaLogger Logger { get; }
		IThreadPool ThreadPool { get; }
		/// <summary>
		/// The sample plugin passes "SamplePlugin" here, reads and writes values by section and
		/// name, and calls SaveConfig after SetValue.
		/// </summary>
		IConfigManager GetConfigManager(string configFile);
	}
}
