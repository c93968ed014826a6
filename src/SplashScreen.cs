using System;
using System.Windows.Forms;
using System.Threading;

using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Shows the splash form on its own thread and lists loaded plugins on it.
	/// </summary>
	public class SplashScreen
	{
        static SplashForm _splashForm = null;
		static Thread     _splashThread = null;
		static bool   _splashClosed = false;

		public SplashScreen()
		{
		}

		public static void Show()
		{
			// Shows only once; Close clears the thread so Show can run again.
			if (null != _splashThread)
				return;  // already shown/shown before...

			_splashClosed = false;
			_splashThread = new Thread(new ThreadStart(ShowThread));
			_splashThread.IsBackground = true;
			// Windows Forms needs a single-threaded apartment on the thread that runs the message
			// loop.
			_splashThread.ApartmentState = ApartmentState.STA; 
			_splashThread.Start();
		}

		public static void PluginLoaded(IPlugin plugin)
		{
			string name;

			if (_splashClosed)
			{
				return;
			}

			// Blocks the caller until the splash thread has created the form and shown it.
			while (null == _splashForm)
				Thread.Sleep(50);
			while (!_splashForm.Showing)
				Thread.Sleep(50);

			name = plugin.PluginName == null ? "" : plugin.PluginName;
			// Plugins without a 32x32 icon are not listed.
			if (plugin.PluginIcon32x32 != null)
			{
				_splashForm.AddIcon(plugin.PluginIcon32x32, name);
			}
		}

		public static void Close()
		{
			if (_splashThread == null)
			{ // splash not yet shown...
				return;
			}
      
			// As PluginLoaded does, waits until the splash thread has created and shown the form,
			// so that a form created after this call cannot stay open.
			while (_splashForm == null || !_splashForm.Showing)
			{ // window not yet shown...
				Thread.Sleep(50);
			}

			try
			{
				if (_splashForm.InvokeRequired)
				{
					// Close must run on the splash thread, so the call is marshalled there.
					_splashForm.Invoke(new MethodInvoker( _splashForm.Close) );
				}
				else
				{
					_splashForm.Close();
				}
			}
			catch (Exception ex) 
			{
				PhotoManagerApp.TheApp.Logger.Error("Exception on SplashScreen.Close: " + ex.Message);
			}
			
			// Once closed, later PluginLoaded calls return at once.
			_splashThread = null;
			_splashForm   = null;

			_splashClosed = true;
		}

		private static void ShowThread()
		{
			_splashForm = new SplashForm();
			System.Windows.Forms.Application.Run(_splashForm);
		}
	}
}
