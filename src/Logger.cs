/*
 * Routes application log messages into log4net behind the plugin logger interface, through one
 * lazily created shared instance. Nothing is written until InitLogger has run with a level from 1
 * to 4. InitLogger fills an embedded appender template with that level and a folder, configures
 * log4net from the result, and stores the level that each logging method checks before forwarding.
 * Level 1 is the most verbose, and higher levels let fewer kinds of message through.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace ZalroLia.PhotoManager
{	
	/// <summary>
	/// Used to log application debugging information passed to it into log4net.
	/// </summary>
	public class Logger:ZalroLia.PluginLib.IZalroLiaLogger
	{
		private readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Stays 0 until InitLogger accepts a level, and every logging method treats 0 as off.
		/// </summary>
		private int _logLevel = 0; //Info=1,Debug=2,Error=3,Fatal=4 

		public static ZalroLia.PluginLib.IZalroLiaLogger _instance;

		private Logger()
		{ }

		public static ZalroLia.PluginLib.IZalroLiaLogger Instance 
		{
			get 
			{
				if(_instance == null) 
					_instance = new Logger();
				return _instance;
			}
		}

		#region ZalroLia.PluginLib.IZalroLiaLogger Members

		public void Info(string logData)
		{
			// Info and Warning messages pass only at level 1.
			if (_log != null && _logLevel == 1)
				_log.Info(logData);
		}

		public void Info(string logData, Exception ex)
		{
			if (_log != null && _logLevel == 1)
				_log.Info(logData, ex);
		}

		public void Warning(string logData)
		{
			if (_log != null && _logLevel == 1)
				_log.Warn(logData);
		}

		public void Warning(string logData, Exception ex)
		{
			if (_log != null && _logLevel == 1)
				_log.Warn(logData, ex);
		}

		public void Debug(string logData)
		{
			// Debug passes at levels 1 and 2, Error at 1 to 3 and Fatal at 1 to 4; at level 2, for
			// example, Info and Warning calls are dropped.
			if (_log != null && _logLevel > 0 && _logLevel <= 2)
				_log.Debug(logData);
		}

		public void Debug(string logData, Exception ex)
		{
			if (_log != null && _logLevel > 0 && _logLevel <= 2)
				_log.Debug(logData, ex);
		}

		public void Error(string logData)
		{
			if (_log != null && _logLevel > 0 && _logLevel <= 3)
				_log.Error(logData);
		}

		public void Error(string logData, Exception ex)
		{
			if (_log != null && _logLevel > 0 && _logLevel <= 3)
				_log.Error(logData, ex);
		}

		public void Fatal(string logData)
		{
			if (_log != null && _logLevel > 0 && _logLevel <= 4)
				_log.Fatal(logData);
		}

		public void Fatal(string logData, Exception ex)
		{
			if (_log != null && _logLevel > 0 && _logLevel <= 4)
				_log.Fatal(logData, ex);
		}

		public void InitLogger(int debugLevel, string loggingFolder)
		{
			string appenderXml;
			Assembly assembly = Assembly.GetExecutingAssembly(); 
			Stream strm = assembly.GetManifestResourceStream(assembly.GetName().Name + ".FileAppender.xml");

			try
			{
				StreamReader sr = new StreamReader(strm);
				appenderXml = sr.ReadToEnd();
				sr.Close();
			}
			finally
			{
				if (strm!=null) 
					strm.Dispose();
			}

			//Take care of Debug level.
			string debugLevelStr = "FATAL";
			// Any level outside 1 to 4 returns here, so this call leaves log4net unconfigured and
			// _logLevel unchanged.
			switch (debugLevel) 
			{
				case 1:
					debugLevelStr = "INFO";
					break;
				case 2:
					debugLevelStr = "DEBUG";
					break;
				case 3:
					debugLevelStr = "ERROR";
					break;
				case 4:
					debugLevelStr = "FATAL";
					break;
				default:
					return; //Don't log anything when its 0.
			}

			_logLevel = debugLevel;
			// The template holds $$LEVEL$$ and $$PATH$$ placeholders, and the folder is inserted
			// exactly as given.
			appenderXml = appenderXml.Replace("$$LEVEL$$", debugLevelStr);
			appenderXml = appenderXml.Replace("$$PATH$$", loggingFolder);
			// UTF-8, as the template's XML declaration says, keeps non-ASCII characters in the
			// folder path.
			byte[] ba = System.Text.Encoding.UTF8.GetBytes(appenderXml);

			MemoryStream ms = new MemoryStream(ba);
			try 
			{
				log4net.Config.XmlConfigurator.Configure(ms);
			}
			finally
			{
				if (ms!=null) 
					ms.Dispose();
			}
		}
		#endregion
	}

}
