/*
 * Lets the user view the plugins the application's plugin manager knows about and add new ones
 * from an assembly file. Each list row is a PluginInfoItem that wraps one descriptor and shows its
 * name, identifier, active and loaded flags plus an icon. Adding runs GetPluginInfo, which loads
 * the chosen assembly and builds a descriptor for each public IPlugin type. It then runs
 * CopyToPluginFolder, and only after a successful copy loads and registers each descriptor and
 * adds its row. Selecting a row enables Remove, and enables Configure when the plugin is loaded
 * and has a configuration page; Configure opens PluginConfigurationForm for that identifier.
 */
using ZalroLia.Controls;
using ZalroLia.PhotoManager.PluginMgr;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ZalroLia.UtilityLib;
using System.Globalization;

namespace ZalroLia.PhotoManager
{
    public class PluginManagementForm : ZalroLiaForm
    {
		// This class encapsulates a ListViewItem that contains a
		// plugin descriptor
        private class PluginInfoItem : ListViewItem
        {
            // member vars
            private PluginDescriptor _descriptor;

			/// <summary>
			/// Lets handlers get from a selected row back to the descriptor behind it.
			/// </summary>
			public PluginDescriptor Descriptor
			 { get { return _descriptor; } }


            // methods
            public PluginInfoItem( PluginDescriptor descriptor )
            {
                _descriptor = descriptor;
                // The subitem order must match the column order set in InitializeComponent:
                // Plugin, Unique ID, Active, Loaded.
                Text = descriptor.Name;
                SubItems.Add(descriptor.Identifier.ToString());
                SubItems.Add(descriptor.Active.ToString());
                SubItems.Add(descriptor.Loaded.ToString());
            }
        }


		// Data Members

		private static Thread _unloadThread;
		/// <summary>
		/// A domain placed here is taken and cleared by UnloadThread under _domainLockOb, so only
		/// one thread handles it.
		/// </summary>
		private AppDomain    _tempDomainHolder;
		private object       _domainLockOb = new object();

        private System.Windows.Forms.GroupBox _frame;
        private ZalroLiaButton _buttonAdd;
        private ZalroLiaButton _buttonRemove;
        private ZalroLiaButton _buttonFind;
        private ZalroLiaButton _buttonConfigure;
        private System.Windows.Forms.ListView _listPlugins;
        private System.Windows.Forms.ColumnHeader _headerName;
        private System.Windows.Forms.ColumnHeader _headerIdentifier;
        private ZalroLiaButton _buttonClose;
        private System.Windows.Forms.ColumnHeader _headerActive;
        private System.Windows.Forms.ColumnHeader _headerLoaded;


        private System.ComponentModel.Container components = null;

		// Constructors
        public PluginManagementForm()
        {
            InitializeComponent();
      
            // Both buttons stay disabled until ListPlugins_SelectedIndexChanged sees a selection.
            _buttonRemove.Enabled = false;
            _buttonConfigure.Enabled = false;
            // The image list must exist before FillListView, because AddPluginToListView appends
            // an icon for every row.
            _listPlugins.SmallImageList = new ImageList();
            FillListView();
        }

        #region Member Properties

        private static PhotoManagerApp App
        {
            get { return PhotoManagerApp.TheApp; }
        }

        private static PluginLib.IConfigManager CfgMgr
        {
            // The config manager is fetched again on every access rather than cached.
            get { return App.GetConfigManager("PhotoManager"); }
        }

        private static UtilityLib.ResourceHelper ResourceHelper
        {
            get { return UtilityLib.Utility.GetResourceHelper(Assembly.GetCallingAssembly()); }
        }
        #endregion




		// Event Handlers
        private void AddPluginButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.Multiselect = false;
            dialog.ShowReadOnly = false;
            dialog.Title = "Add Plugin";
            // Defaults to an empty string when no directory has been saved yet.
            dialog.InitialDirectory = CfgMgr.GetValue("Directories", "LastPluginDirectory", "");

            if (DialogResult.OK != dialog.ShowDialog(this))
            {
                return;
            }

            // Update the configuration
            CfgMgr.SetValue("Directories", "LastPluginDirectory", System.IO.Path.GetDirectoryName(dialog.FileName));
            CfgMgr.SaveConfig();

            PluginDescriptor[] descriptors = GetPluginInfo(dialog.FileName);
            // Null means the assembly failed to load and the error was already logged and shown.
            // This is the only path after the dialog that skips SavePluginsConfig.
            if (null == descriptors)
            {
                return;
            }

            // An empty array copies nothing but still falls through to saving the plugins config.
            if (descriptors.Length > 0)
            {
                // Nothing is registered unless the copy succeeded, so the manager only learns of
                // plugins whose file is in the plugin folder.
                if (CopyToPluginFolder(dialog.FileName))
                {
                    foreach (PluginDescriptor descriptor in descriptors)
                    {
                        App.PluginManager.LoadPlugin(descriptor);
                        App.PluginManager.AddDescriptor(descriptor);
                        // The row is added last; its icon and Loaded column read the descriptor's
                        // state at that moment.
                        AddPluginToListView(descriptor);
                    }
                }
            }

            App.PluginManager.SavePluginsConfig();
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Unimplemented...");
        }

        private void FindNewButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Unimplemented...");
        }

        private void ConfigurePluginButton_Click(object sender, EventArgs e)
        {
            // Configure is only enabled while a row is selected, so index 0 exists here.
            PluginInfoItem item = _listPlugins.SelectedItems[0] as PluginInfoItem;

            using ( PluginConfigurationForm dialog = new PluginConfigurationForm(App.PluginManager,item.Descriptor.Identifier))
            {
                dialog.ShowDialog(this);
            }
        }

        private PluginDescriptor[] GetPluginInfo(string filename)
        {
            Assembly pluginAssembly = null;
            try
            {
                // LoadFrom loads the file into the current domain; on failure the error is logged
                // and shown, and null is returned.
                pluginAssembly = Assembly.LoadFrom(filename);
            }
            catch (Exception e)
            {
                App.Logger.Error("Assembly.LoadFrom() threw an exception in PluginManagementForm.GetPluginInfo()", e);
                MessageBox.Show(e.Message);
                return null;
            }


            // Only public types are returned, so non-public plugin classes are not found.
            Type[] availableTypes = pluginAssembly.GetExportedTypes();
            List<PluginDescriptor> descriptors = new List<PluginDescriptor>();

            // Enumerate types in the potential plugin assembly; abstract classes and interfaces
            // cannot be created and are skipped.
            foreach (Type type in availableTypes)
            {
                if (!type.IsAbstract && ImplementsIPlugin(type))
                {
                    // plugin implements IPlugin, add it to the PluginTypes collection
                    // and create a descriptor for the plugin
                    PluginLib.IPlugin instance = pluginAssembly.CreateInstance(type.FullName) as PluginLib.IPlugin;
                    // Each matching type is created once through its public parameterless
                    // constructor, only to read its identifier, name and separate-domain flag.
                    Guid identifier = instance.PluginIdentifier;
                    String name = instance.PluginName;
                    // Only the file name is stored, matching the copy placed in the plugin folder
                    // under the same name.
                    PluginDescriptor descriptor = new PluginDescriptor(Path.GetFileName(filename), identifier, name, type.FullName);
                    descriptor.LoadInSeparateDomain = instance.LoadInSeparateDomain;

                    descriptors.Add(descriptor);
                }
            }

			// If app domain unloading is still in progress...
			if (null != _unloadThread)
			{
				// The modeless message stays on screen while Join blocks this thread until
				// unloading ends.
				ModelessMessageForm mmf = new ModelessMessageForm();
				mmf.SetMessage(ResourceHelper.GetString("WAITING"),ResourceHelper.GetString("UNLOADDOMAIN"));
				mmf.Owner = this;
				mmf.Show();

				_unloadThread.Join();

				mmf.Close();
			}
			// prevent "System.CannotUnloadAppDomainException" in call
			// to AppDomain.Unload by giving unloading thread some time to finish
			System.Threading.Thread.Sleep(200);

            return descriptors.ToArray();
        }

		/// <summary>
		/// This method attempts to unload the AppDomain that's been hooked
		/// up to _tempDomainHolder.
		/// </summary>
		private void UnloadThread()
		{
			AppDomain ad = null;

			// Hook the AppDomain we want to work on into a local variable
			lock (_domainLockOb)
			{
				// Taking and clearing the holder under the lock hands the domain to exactly one
				// unloading thread.
				ad = _tempDomainHolder;
				_tempDomainHolder = null;
			}

			AppDomain.Unload(ad);
		}

        private bool CopyToPluginFolder(string filename)
        {
            // The root folder is joined by plain concatenation, so it must end with a separator: a
            // root of plugins\ and a file Foo.dll give plugins\Foo.dll.
            string destinationFile = App.PluginsRootFolder + Path.GetFileName(filename);
			
			try
			{
				// A file already chosen from the plugin folder is not copied onto itself. The
				// comparison is an exact, case-sensitive string match.
				if (filename != destinationFile)
				{
					// An existing file of the same name is overwritten.
					File.Copy(filename, destinationFile, true);
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				// Any IOException or denied access, not only an existing file, is reported with the
				// file-exists message.
				MessageBox.Show(this, String.Format(CultureInfo.CurrentUICulture, ResourceHelper.GetString("PLUGINFILEEXISTS"), destinationFile));
				return false;
			}

			return true;
        }

        private static bool ImplementsIPlugin(Type type)
        {
            // GetInterfaces returns inherited interfaces as well, so IPlugin reached through a
            // base class or a derived interface also matches.
            Type[] types = type.GetInterfaces();
            foreach (Type foundType in types)
            {
                if (foundType == typeof(PluginLib.IPlugin))
                {
                    return true;
                }
            }
            return false;
        }

		private void ButtonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

        private void FillListView()
        {
            PluginDescriptor[] descriptors = App.PluginManager.GetDescriptors();
            foreach (PluginDescriptor descriptor in descriptors)
            {
                // One row per descriptor, in the order the manager returns them.
                AddPluginToListView(descriptor);
            }
        }

        private void AddPluginToListView(PluginDescriptor descriptor)
        {
            ListViewItem item = _listPlugins.Items.Add(new PluginInfoItem(descriptor));
            // Falls back to the stock Windows logo icon when the plugin is not loaded or supplies
            // no 32x32 icon.
            Icon img = (descriptor.Instance != null && descriptor.Instance.PluginIcon32x32 != null) ? descriptor.Instance.PluginIcon32x32 : SystemIcons.WinLogo;
            _listPlugins.SmallImageList.Images.Add(img);
            // Each row gets its own image, appended last, so its index is the list's new count
            // minus one: the third row added uses index 2.
            item.ImageIndex = _listPlugins.SmallImageList.Images.Count - 1;
        }

        private void ListPlugins_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no selection both buttons are disabled again.
            if ((_listPlugins.SelectedItems.Count > 0))
            {
                PluginInfoItem item = _listPlugins.SelectedItems[0] as PluginInfoItem;
                _buttonRemove.Enabled = true;
                // Configure is offered only for loaded plugins that expose a configuration page.
                _buttonConfigure.Enabled = (null != item.Descriptor.Instance && null != item.Descriptor.Instance.ConfigurationPage);
            }
            else
            {
                _buttonRemove.Enabled = false;
                _buttonConfigure.Enabled = false;
            }
        }

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here.
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this._buttonAdd = new ZalroLia.Controls.ZalroLiaButton();
            this._buttonRemove = new ZalroLia.Controls.ZalroLiaButton();
            this._buttonFind = new ZalroLia.Controls.ZalroLiaButton();
            this._buttonConfigure = new ZalroLia.Controls.ZalroLiaButton();
            this._frame = new System.Windows.Forms.GroupBox();
            this._listPlugins = new System.Windows.Forms.ListView();
            this._headerName = new System.Windows.Forms.ColumnHeader();
            this._headerIdentifier = new System.Windows.Forms.ColumnHeader();
            this._headerActive = new System.Windows.Forms.ColumnHeader();
            this._headerLoaded = new System.Windows.Forms.ColumnHeader();
            this._buttonClose = new ZalroLia.Controls.ZalroLiaButton();
            this._frame.SuspendLayout();
            this.SuspendLayout();
            // 
            // _buttonAdd
            // 
            this._buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._buttonAdd.Location = new System.Drawing.Point(8, 280);
            this._buttonAdd.Name = "_buttonAdd";
            this._buttonAdd.Size = new System.Drawing.Size(88, 23);
            this._buttonAdd.TabIndex = 1;
            this._buttonAdd.Text = "&Add";
            this._buttonAdd.Click += new System.EventHandler(this.AddPluginButton_Click);
            // 
            // _buttonRemove
            // 
            this._buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._buttonRemove.Location = new System.Drawing.Point(104, 280);
            this._buttonRemove.Name = "_buttonRemove";
            this._buttonRemove.Size = new System.Drawing.Size(88, 23);
            this._buttonRemove.TabIndex = 2;
            this._buttonRemove.Text = "&Remove";
            this._buttonRemove.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // _buttonFind
            // 
            this._buttonFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._buttonFind.Location = new System.Drawing.Point(296, 280);
            this._buttonFind.Name = "_buttonFind";
            this._buttonFind.Size = new System.Drawing.Size(88, 23);
            this._buttonFind.TabIndex = 3;
            this._buttonFind.Text = "&Find Plugins";
            this._buttonFind.Click += new System.EventHandler(this.FindNewButton_Click);
            // 
            // _buttonConfigure
            // 
            this._buttonConfigure.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._buttonConfigure.Location = new System.Drawing.Point(200, 280);
            this._buttonConfigure.Name = "_buttonConfigure";
            this._buttonConfigure.Size = new System.Drawing.Size(88, 23);
            this._buttonConfigure.TabIndex = 4;
            this._buttonConfigure.Text = "&Configure";
            this._buttonConfigure.Click += new System.EventHandler(this.ConfigurePluginButton_Click);
            // 
            // _frame
            // 
            this._frame.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._frame.Controls.Add(this._listPlugins);
            this._frame.Location = new System.Drawing.Point(8, 8);
            this._frame.Name = "_frame";
            this._frame.Size = new System.Drawing.Size(552, 264);
            this._frame.TabIndex = 5;
            this._frame.TabStop = false;
            // 
            // _listPlugins
            // 
            this._listPlugins.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._listPlugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._headerName,
            this._headerIdentifier,
            this._headerActive,
            this._headerLoaded});
            this._listPlugins.FullRowSelect = true;
            this._listPlugins.GridLines = true;
            this._listPlugins.Location = new System.Drawing.Point(8, 16);
            this._listPlugins.Name = "_listPlugins";
            this._listPlugins.ShowGroups = false;
            this._listPlugins.Size = new System.Drawing.Size(536, 240);
            this._listPlugins.TabIndex = 0;
            this._listPlugins.UseCompatibleStateImageBehavior = false;
            this._listPlugins.View = System.Windows.Forms.View.Details;
            this._listPlugins.SelectedIndexChanged += new System.EventHandler(this.ListPlugins_SelectedIndexChanged);
            // 
            // _headerName
            // 
            this._headerName.Text = "Plugin";
            this._headerName.Width = 170;
            // 
            // _headerIdentifier
            // 
            this._headerIdentifier.Text = "Unique ID";
            this._headerIdentifier.Width = 220;
            // 
            // _headerActive
            // 
            this._headerActive.Text = "Active";
            // 
            // _headerLoaded
            // 
            this._headerLoaded.Text = "Loaded";
            // 
            // _buttonClose
            // 
            this._buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._buttonClose.Location = new System.Drawing.Point(472, 280);
            this._buttonClose.Name = "_buttonClose";
            this._buttonClose.Size = new System.Drawing.Size(88, 23);
            this._buttonClose.TabIndex = 6;
            this._buttonClose.Text = "C&lose";
            this._buttonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // PluginManagementForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(569, 313);
            this.Controls.Add(this._buttonClose);
            this.Controls.Add(this._frame);
            this.Controls.Add(this._buttonConfigure);
            this.Controls.Add(this._buttonFind);
            this.Controls.Add(this._buttonRemove);
            this.Controls.Add(this._buttonAdd);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PluginManagementForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Plugin Management";
            this._frame.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
