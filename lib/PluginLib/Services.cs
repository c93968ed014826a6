using System;
using ZalroLia.Data;

namespace ZalroLia.PluginLib
{
	/// <summary>
	/// Named values kept in sections of one config file.
	/// </summary>
	public interface IConfigManager
	{
		string GetValue(string sectionName, string propertyName, string defaultValue);
		int GetInt32Value(string sectionName, string propertyName, int defaultValue);
		void SetValue(string sectionName, string propertyName, string value);
		void SetInt32Value(string sectionName, string propertyName, int value);
		void SaveConfig();
	}

	public interface IZalroLiaLogger
	{
		void Info(string logData);
		void Info(string logData, Exception ex);
		void Warning(string logData);
		void Warning(string logData, Exception ex);
		void Debug(string logData);
		void Debug(string logData, Exception ex);
		void Error(string logData);
		void Error(string logData, Exception ex);
		void Fatal(string logData);
		void Fatal(string logData, Exception ex);
	}

	public enum ThreadItemPriority
	{
		High,
		Medium,
		Normal
	}

	/// <summary>Gets what the job's ThreadMethod returned.</summary>
	public delegate void ThreadCompleteDelegate(object result);

	/// <summary>Gets what the job threw.</summary>
	public delegate void ThreadExceptionDelegate(Exception ex);

	/// <summary>
	/// A job for the host's thread pool.
	/// </summary>
	public interface IThreadPoolWorkerItem
	{
		object ThreadMethod();
		ThreadItemPriority Priority { get; }
		/// <summary>When true and the item is IDisposable, the pool disposes it after the run.</summary>
		bool LetThreadPoolDispose { get; }
	}

	public interface IThreadPool
	{
		void QueueJob(IThreadPoolWorkerItem item);
		void QueueJob(IThreadPoolWorkerItem item, ThreadCompleteDelegate completionHandler, ThreadExceptionDelegate exceptionHandler);
	}

	/// <summary>
	/// The image files the user has selected.
	/// </summary>
	public interface IImageSelection
	{
		int ImageCount { get; }
		ImageFile[] Images { get; }
		void ClearSelection();
		void AddImage(ImageFile imageFile);
		void AddImages(ImageFile[] imageFiles);
		void RemoveImage(ImageFile imageFile);
	}

	/// <summary>
	/// A plugin that serves one or more image databases.
	/// </summary>
	public interface IDbManager
	{
		DatabaseDescriptor[] GetSupportedDatabases();
		IImageDbSerializer GetDatabaseSerializer(DatabaseDescriptor descriptor);
	}

	/// <summary>
	/// Names a database; PhotoManager.config's Database.DBManager picks one by its id.
	/// </summary>
	public class DatabaseDescriptor
	{
		private string _databaseID;

		public DatabaseDescriptor(string databaseID)
		{
			_databaseID = databaseID;
		}

		public string DatabaseID
		{
			get { return _databaseID; }
		}
	}

	/// <summary>
	/// Reads albums, thumbnails and scripts from one database.
	/// </summary>
	public interface IImageDbSerializer
	{
		int[] GetUncategorizedImages();
		Album[] GetAlbums();
		int[] GetThumbIDs(int[] imageFileIDs);
		/// <summary>Lists the stored scripts; GetScript then gives each one whole.</summary>
		ScriptCodeItem[] GetScriptData();
		ScriptCodeItem GetScript(int scriptID);
		ScriptEventTrigger[] GetScriptTriggers();
	}
}
