using System;
using System.Drawing;
using System.Windows.Forms;
using ZalroLia.PluginLib;

namespace ZalroLia.Samples
{
	/// <summary>
	/// An example plugin: a main tab that lists the event messages it receives, an importer that
	/// sets the application's current folder, and a configuration page with one text value kept
	/// in its own config file.
	/// </summary>
	public class SamplePlugin : IMainTab, IImageImporter, IPluginConfigPage
	{
		private static readonly Guid _identifier = new Guid("6f1d2c8e-3b7a-4e59-9c41-5d8a0b2e7f13");
		private IApplication _app;
		private Icon _icon;
		private Panel _tabPanel = new Panel();
		private ListBox _messageList = new ListBox();
		private Panel _configPage;
		private TextBox _textBox;

		public SamplePlugin()
		{
			_icon = new Icon(GetType().Assembly.GetManifestResourceStream("SamplePlugin.ico"));
			_messageList.Dock = DockStyle.Fill;
			_tabPanel.Controls.Add(_messageList);
		}

		#region IPlugin

		public string PluginName
		{
			get { return "Sample Plugin"; }
		}

		public Guid PluginIdentifier
		{
			get { return _identifier; }
		}

		public Icon PluginIcon32x32
		{
			get { return _icon; }
		}

		public bool LoadInSeparateDomain
		{
			get { return false; }
		}

		public IPluginConfigPage ConfigurationPage
		{
			get { return this; }
		}

		public ZalroLiaPluginType PluginType
		{
			get { return ZalroLiaPluginType.General; }
		}

		public void Initialize(IApplication app)
		{
			_app = app;
			app.SubscribeEventMessage(_identifier, EventMessage.CURRENT_FOLDER_CHANGED);
			app.SubscribeEventMessage(_identifier, EventMessage.SELECTION_CHANGED);
			app.SubscribeEventMessage(_identifier, EventMessage.APP_STARTUP_COMPLETE_INIT);
		}

		public void EventMessageHandler(int message, EventMessageArgs args)
		{
			string line = ((EventMessage)message).ToString();
			if (message == (int)EventMessage.CURRENT_FOLDER_CHANGED)
				line += ": " + _app.CurrentFolder;

			if (_messageList.InvokeRequired)
				_messageList.BeginInvoke(new MethodInvoker(delegate { _messageList.Items.Add(line); }));
			else
				_messageList.Items.Add(line);
		}

		#endregion

		#region ITabBase

		public Panel TabPagePanel
		{
			get { return _tabPanel; }
		}

		public string TabTitle
		{
			get { return "Sample"; }
		}

		#endregion

		#region IImageImporter

		/// <summary>
		/// Lets the user pick a folder and makes it the application's current folder.
		/// </summary>
		public void StartImport(IApplication app)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = "Folder to import from";
				if (dialog.ShowDialog(app.AppWindow == null ? null : app.AppWindow.Window) == DialogResult.OK)
					app.CurrentFolder = dialog.SelectedPath;
			}
		}

		#endregion

		#region IPluginConfigPage

		/// <summary>
		/// The configuration dialog disposes the page with itself, so a new one is made as needed.
		/// </summary>
		public Control PageControl
		{
			get
			{
				if (_configPage == null || _configPage.IsDisposed)
				{
					_configPage = new Panel();
					Label label = new Label();
					label.Text = "Text:";
					label.Location = new Point(8, 12);
					label.AutoSize = true;
					_textBox = new TextBox();
					_textBox.Location = new Point(64, 8);
					_textBox.Width = 240;
					_textBox.Text = SavedText;
					_configPage.Controls.Add(label);
					_configPage.Controls.Add(_textBox);
				}
				return _configPage;
			}
		}

		public void ApplyConfiguration()
		{
			IConfigManager config = _app.GetConfigManager("SamplePlugin");
			config.SetValue("Sample", "Text", _textBox.Text);
			config.SaveConfig();
		}

		public void CancelConfiguration()
		{
			_textBox.Text = SavedText;
		}

		private string SavedText
		{
			get { return _app.GetConfigManager("SamplePlugin").GetValue("Sample", "Text", ""); }
		}

		#endregion
	}
}
