/*
 * Builds the main window and hosts plugins in it. Construction lays out the status bar panels and
 * the menu tree before the designer controls exist. Setting Application then asks the plugin
 * manager for control-tab, main-tab and image-importer plugins, and adds a tab page or a File >
 * Import item for each one. Through IAppWindow the form gives plugins the main menu, the progress
 * panel, the status text and the form itself as a window. Closing goes through the application's
 * shutdown handler, which can cancel it, and the first paint brings the window forward and tells
 * the application it is shown.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Main application window.
	/// Also, the container for hosting IZalroLia plugins.
	/// </summary>
	public class PhotoManagerMainForm : System.Windows.Forms.Form, ZalroLia.PluginLib.IAppWindow
	{
		#region Fields

		StatusBar _statusBar;
		private StatusBarPanel _appStateStatusBarPanel=new StatusBarPanel();
		private StatusBarPanel _propertiesStatusBarPanel=new StatusBarPanel();
		/// <summary>
		/// Serves both as the middle status bar panel and as the progress bar handed to plugins.
		/// </summary>
		private ProgressBarWrapper _progressStatusBarPanel=new ProgressBarWrapper();

		private TabControl _controlTabControl;
		private System.Windows.Forms.Splitter _splitter;
		private System.Windows.Forms.Panel _mainViewPanel;
		private System.Windows.Forms.TabControl _mainTabControl;
		
		private System.ComponentModel.Container components = null;

		private MenuItemWrapper _fileImportMenuItem;
		private MenuItemWrapper _fileMenuItem;
		private MenuItemWrapper _editMenuItem;
		private MenuItemWrapper _editPreferencesMenuItem;
		private MenuItemWrapper _toolsMenuItem;
		private MenuItemWrapper _exitMenuItem;
		private MenuItemWrapper _pluginManagerMenuItem;
		private MenuItemWrapper _windowsMenuItem;
		private MenuItemWrapper _helpMenuItem;
		private MenuItemWrapper _helpAboutMenuItem;

		private MenuWrapper _mainMenu;

		private PhotoManagerApp _application;
		/// <summary>
		/// These arrays are filled when Application is set, index for index with the tab pages
		/// created for them.
		/// </summary>
		private ZalroLia.PluginLib.IControlTab[] _controlTabPlugins;
		private ZalroLia.PluginLib.IMainTab[] _mainTabPlugins;
		#endregion

		#region Methods

		/// <summary>
		/// InitializeStatusBar and MenuInitialize only touch objects from field initializers or
		/// objects they create, so they can run before InitializeComponent; the panels must be
		/// added after it, because _statusBar is created there.
		/// </summary>
		public PhotoManagerMainForm()
		{
			InitializeStatusBar();
			MenuInitialize();
			InitializeComponent();
	
			// Panels appear left to right in this order: state text, progress, properties.
			_statusBar.Panels.Add(_appStateStatusBarPanel);	
			_statusBar.Panels.Add(_progressStatusBarPanel);	
			_statusBar.Panels.Add(_propertiesStatusBarPanel);
			
			_progressStatusBarPanel.Initialize();
			
			_statusBar.Visible=true;
			_statusBar.ShowPanels = true;
			
			_statusBar.Invalidate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// InitializeComponent
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._statusBar = new System.Windows.Forms.StatusBar();
			this._controlTabControl = new System.Windows.Forms.TabControl();
			this._splitter = new System.Windows.Forms.Splitter();
			this._mainViewPanel = new System.Windows.Forms.Panel();
			this._mainTabControl = new System.Windows.Forms.TabControl();
			this._mainViewPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _statusBar
			// 
			this._statusBar.Location = new System.Drawing.Point(0, 639);
			this._statusBar.Name = "_statusBar";
			this._statusBar.Size = new System.Drawing.Size(880, 22);
			this._statusBar.TabIndex = 0;
			// 
			// _controlTabControl
			// 
			this._controlTabControl.Dock = System.Windows.Forms.DockStyle.Left;
			this._controlTabControl.ItemSize = new System.Drawing.Size(0, 18);
			this._controlTabControl.Location = new System.Drawing.Point(0, 0);
			this._controlTabControl.Name = "_controlTabControl";
			this._controlTabControl.SelectedIndex = 0;
			this._controlTabControl.Size = new System.Drawing.Size(256, 639);
			this._controlTabControl.TabIndex = 1;
			// 
			// _splitter
			// 
			this._splitter.Location = new System.Drawing.Point(256, 0);
			this._splitter.Name = "_splitter";
			this._splitter.Size = new System.Drawing.Size(3, 639);
			this._splitter.TabIndex = 2;
			this._splitter.TabStop = false;
			// 
			// _mainViewPanel
			// 
			this._mainViewPanel.Controls.Add(this._mainTabControl);
			this._mainViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._mainViewPanel.Location = new System.Drawing.Point(259, 0);
			this._mainViewPanel.Name = "_mainViewPanel";
			this._mainViewPanel.Size = new System.Drawing.Size(621, 639);
			this._mainViewPanel.TabIndex = 2;
			// 
			// _mainTabControl
			// 
			this._mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this._mainTabControl.Location = new System.Drawing.Point(0, 0);
			this._mainTabControl.Name = "_mainTabControl";
			this._mainTabControl.SelectedIndex = 0;
			this._mainTabControl.Size = new System.Drawing.Size(621, 639);
			this._mainTabControl.TabIndex = 0;
			// 
			// PhotoManagerMainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(880, 661);
			this.Controls.Add(this._mainViewPanel);
			this.Controls.Add(this._splitter);
			this.Controls.Add(this._controlTabControl);
			this.Controls.Add(this._statusBar);
			this.Name = "PhotoManagerMainForm";
			this.Text = "ZalroLia Photo Manager";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PhotoManagerMainForm_Closing);
			this._mainViewPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Methods / Interfaces

		/// <summary>
		/// When Application is set, this is called to 
		/// initialize and create the UI components of this window.
		/// </summary>
		/// 
		internal PhotoManagerApp Application
		{
			get {return _application;}
			set
			{ 
				// Every set runs OnApplicationSet, even with the same value, and each run adds the
				// tab pages and importer items again, so the property is meant to be set once.
				_application=value; 
				OnApplicationSet();
			}
		}
		
		#endregion
		
		#region Implementation

		private void InitializeStatusBar()
		{
			_appStateStatusBarPanel.MinWidth = 200;
			_appStateStatusBarPanel.Text="Ready";
			_appStateStatusBarPanel.Width = 400; 
 	
			_progressStatusBarPanel.MinWidth = 100; 
			_progressStatusBarPanel.Style = StatusBarPanelStyle.OwnerDraw; 
			_progressStatusBarPanel.Width = 300; 
 	
			_propertiesStatusBarPanel.MinWidth = 200; 
			_propertiesStatusBarPanel.Text="NotReady";
			_propertiesStatusBarPanel.Width = 200; 
		}

		private void PhotoManagerMainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the event keeps the form open when the application's shutdown handler
			// objects.
			if (!ShutdownApp())
			{
				e.Cancel=true;
			}
		}

		private bool ShutdownApp()
		{
			// Starts uncancelled, and OnAppShutdown receives it by ref and may set Cancel, so true
			// is returned only when nothing objected; the call goes through the static
			// PhotoManagerApp.TheApp rather than the _application field.
			System.ComponentModel.CancelEventArgs cancelArgs=new CancelEventArgs(false);
			PhotoManagerApp.TheApp.OnAppShutdown(this, ref cancelArgs);

			return !(cancelArgs.Cancel);
		}

		/// <summary>
		/// Builds the File, Edit, Tools, Windows and Help items and their fixed children; each item
		/// gets a MenuIDTag from the plugin library's enum, and each child also records its parent
		/// in ParentMenuItem.
		/// </summary>
		private void MenuInitialize()
		{
			_mainMenu = new MenuWrapper();

			_fileMenuItem = new MenuItemWrapper();
			_editMenuItem = new MenuItemWrapper();
			_editPreferencesMenuItem = new MenuItemWrapper();
			_toolsMenuItem = new MenuItemWrapper();
			_pluginManagerMenuItem = new MenuItemWrapper();
			_windowsMenuItem = new MenuItemWrapper();
			_helpMenuItem = new MenuItemWrapper();
			_exitMenuItem = new MenuItemWrapper();
			_fileImportMenuItem = new MenuItemWrapper();
			_helpAboutMenuItem = new MenuItemWrapper();
			
			this.SuspendLayout();
			
			// The order of this array is the order of the items on the menu bar.
			_mainMenu.Items.AddRange(new ZalroLia.PluginLib.IMenuItem[]{this._fileMenuItem, this._editMenuItem, this._toolsMenuItem, this._windowsMenuItem, this._helpMenuItem});
			// Import comes before Exit under File; importer items are added beneath Import later,
			// in LoadImporterMenuItems.
			this._fileMenuItem.Items.AddRange(new ZalroLia.PluginLib.IMenuItem[]{this._fileImportMenuItem,this._exitMenuItem});

			// 
			// _fileMenuItem
			// 
			this._fileMenuItem.Text = "&File";
			this._fileMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuFILE;
			// 
			// _editMenuItem
			// 
			this._editMenuItem.Items.AddRange(new ZalroLia.PluginLib.IMenuItem[]{this._editPreferencesMenuItem});
			this._editMenuItem.Text = "&Edit";
			this._editMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuEDIT;
			// 
			// _toolsMenuItem
			// 
			this._toolsMenuItem.Items.AddRange(new ZalroLia.PluginLib.IMenuItem[]{this._pluginManagerMenuItem});
			this._toolsMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuTOOLS;
			this._toolsMenuItem.Text = "&Tools";
			// 
			// _windowsMenuItem
			// 
			this._windowsMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuWINDOWS;
			this._windowsMenuItem.Text = "&Windows";
			// 
			// _helpMenuItem
			// 
			this._helpMenuItem.Items.AddRange(new ZalroLia.PluginLib.IMenuItem[]{this._helpAboutMenuItem});
			this._helpMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuHELP;
			this._helpMenuItem.Text = "&Help";

			// 
			// _pluginManagerMenuItem
			// 
			this._pluginManagerMenuItem.Text = "&Plugin Manager...";
			this._pluginManagerMenuItem.Clicked += new EventHandler(OnPluginManagerMenuItem_Clicked);
			this._pluginManagerMenuItem.ParentMenuItem=this._toolsMenuItem;
			this._pluginManagerMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuTOOLS_PLUGINMGR;

			// 
			// _editPreferencesMenuItem
			// 
			this._editPreferencesMenuItem.Text = "&Preferences...";
			this._editPreferencesMenuItem.Clicked += new EventHandler(OnEditPreferencesMenuItem_Clicked);
			this._editPreferencesMenuItem.ParentMenuItem=this._editMenuItem;
			this._editPreferencesMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuEDIT_PREFERENCES;

			// 
			// _fileImportMenuItem
			//
			this._fileImportMenuItem.Text = "&Import";
			this._fileImportMenuItem.ParentMenuItem=this._fileMenuItem;
			this._fileImportMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuFILE_IMPORT;

			// 
			// _exitMenuItem
			// 
			this._exitMenuItem.Text = "E&xit";
			// Exit only calls Close, so the Closing handler still runs and the application may
			// cancel the exit.
			this._exitMenuItem.Clicked += new EventHandler(OnExitMenuItem_Clicked);
			this._exitMenuItem.ParentMenuItem=this._fileMenuItem;
			this._exitMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuFILE_EXIT;

			// 
			// _helpAboutMenuItem
			// 
			this._helpAboutMenuItem.Text = "&About...";
			this._helpAboutMenuItem.Click += new EventHandler(OnHelpAboutMenuItem_Click);
			this._helpAboutMenuItem.ParentMenuItem=this._helpMenuItem;
			this._helpAboutMenuItem.MenuIDTag = ZalroLia.PluginLib.MenuIDTagEnum.MnuHELP_ABOUT;

			// Assigning the wrapper to Menu installs it as the form's menu bar.
			Menu = this._mainMenu;
										   	
			this.ResumeLayout(false);
		}

		/// <summary>
		/// All three loaders read _application.PluginManager, which the Application setter has just
		/// assigned.
		/// </summary>
		private void OnApplicationSet()
		{
			LoadControlTabs();
			LoadMainTabs();
			LoadImporterMenuItems();
		}

		/// <summary>
		/// One File > Import item per importer plugin, named after the plugin so that
		/// OnFileImporterMenuItem_Clicked can find it again.
		/// </summary>
		private void LoadImporterMenuItems()
		{
			// If two importers share a PluginName, two items are made, and clicking either one
			// starts both imports, because the click handler matches by name.
			foreach (ZalroLia.PluginLib.IPlugin importer in _application.PluginManager.GetPluginsByType(typeof(ZalroLia.PluginLib.IImageImporter)))
			{
				MenuItemWrapper item = new MenuItemWrapper();
				item.Name = importer.PluginName;
				item.Text = importer.PluginName;
				item.ParentMenuItem = this._fileImportMenuItem;
				item.Clicked += new EventHandler(OnFileImporterMenuItem_Clicked);
				this._fileImportMenuItem.Items.Add(item);
			}
		}

		private void LoadControlTabs()
		{
			ZalroLia.PluginLib.IPlugin[] tabs=_application.PluginManager.GetPluginsByType(typeof(ZalroLia.PluginLib.IControlTab));
			_controlTabPlugins=new ZalroLia.PluginLib.IControlTab[tabs.Length];

			for (int i=0; i<tabs.Length; i++)
			{
				ZalroLia.PluginLib.IControlTab itab=tabs[i] as ZalroLia.PluginLib.IControlTab;
				_controlTabPlugins[i]=itab;

				// create a tab page to host this plugin
				HostControlTabPage page=new HostControlTabPage(itab);
				// Tab pages appear in the order in which the plugin manager returns the plugins.
				_controlTabControl.TabPages.Add(page);
			}
		}

		private void LoadMainTabs()
		{
			ZalroLia.PluginLib.IPlugin[] tabs=_application.PluginManager.GetPluginsByType(typeof(ZalroLia.PluginLib.IMainTab));
			_mainTabPlugins=new ZalroLia.PluginLib.IMainTab[tabs.Length];

			for (int i=0; i<tabs.Length; i++)
			{
				ZalroLia.PluginLib.IMainTab itab=tabs[i] as ZalroLia.PluginLib.IMainTab;
				_mainTabPlugins[i]=itab;

				// create a tab page to host this plugin
				HostMainTabPage page=new HostMainTabPage(itab);
				// Main tabs follow the same pattern, in the central area to the right of the
				// splitter.
				_mainTabControl.TabPages.Add(page);
			}
		}
		#endregion

		#region IAppWindow members
		public ZalroLia.PluginLib.IMenu MainMenu
		{
			get { return _mainMenu; }
		}

		public ZalroLia.PluginLib.IProgressBar ProgressBar
		{
			get {return _progressStatusBarPanel;}
		}

		/// <summary>
		/// Gets/Sets the message to display in the status bar
		/// </summary>
		public string AppStateMessage
		{
			// Reads and writes the left-hand status panel, which starts as "Ready".
			get{return _appStateStatusBarPanel.Text;}
			set{_appStateStatusBarPanel.Text = value;}
		}

		public System.Windows.Forms.IWin32Window Window
		{
			// Returns the form itself, so plugins can use it as the owner of their dialogs.
			get {return this;}
		}
		#endregion

		#region Event Handlers

		private void OnExitMenuItem_Clicked(object sender, EventArgs e)
		{
			Close();
		}

		private void OnHelpAboutMenuItem_Click(object sender, EventArgs e)
		{
			// Shown modally without an owner, unlike the plugin manager and preferences dialogs,
			// which pass this.
			using (AboutForm af=new AboutForm())
			{
				af.ShowDialog();
			}
		}

		private void OnPluginManagerMenuItem_Clicked(object sender, System.EventArgs e)
		{
			using (PluginManagementForm formPluginManager=new PluginManagementForm())
			{
				formPluginManager.ShowDialog(this);
			}
		}

		private void OnEditPreferencesMenuItem_Clicked(object sender, System.EventArgs e)
		{
			using (Preferences preferences = new Preferences())
			{
				preferences.ShowDialog(this);
			}
		}

		private void OnFileImporterMenuItem_Clicked(object sender, System.EventArgs e)
		{
			// sender is the importer menu item whose Name was set to the plugin's name when the
			// item was created.
			MenuItemWrapper selectedMenuItem = sender as MenuItemWrapper;

			// find plugin with same name as sender
			ZalroLia.PluginLib.IPlugin[] importers=_application.PluginManager.GetPluginsByType(typeof(ZalroLia.PluginLib.IImageImporter));
			// There is no break after a match, so every importer with that name starts an import
			// with the application object.
			foreach (ZalroLia.PluginLib.IImageImporter importer in importers)
			{
				if (importer.PluginName == selectedMenuItem.Name)
					importer.StartImport(_application);
			}
		}

		#region WinAPI

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// _firstPaint is static, so this block runs once per process, on the first paint of
			// the first main form, not once per instance.
			if (_firstPaint)
			{
				_firstPaint=false;					
				
				// bring this window to front
				ZalroLia.UtilityLib.Win32.WinAPI.SetForegroundWindow(this.Handle);
				// _application is used here, so it must be set before the form first paints.
				_application.OnAppWindowDisplayed(this);
			}
		}

		private static bool _firstPaint=true;

		#endregion

		#endregion

		#endregion
	}
}
