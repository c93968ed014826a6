/*
 * Dialog that places a plugin's configuration page control inside a panel and connects the OK,
 * Cancel and Apply buttons to the page's apply and cancel methods. The page is looked up through
 * the plugin manager by plugin ID when the dialog is built.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

using ZalroLia.Controls;
using ZalroLia.PluginLib;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Dialog that hosts the configuration page of a plugin.
	/// </summary>
	public class PluginConfigurationForm : ZalroLiaForm
	{
		private ZalroLia.PhotoManager.PluginMgr.PluginManager _pluginMgr;
		private ZalroLia.PluginLib.IPluginConfigPage _configPage;

		private ZalroLiaButton _okButton;
		private ZalroLiaButton _cancelButton;
		private ZalroLiaButton _applyButton;
		private System.Windows.Forms.GroupBox _frame;

		private System.Windows.Forms.Panel _configPanel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		internal PluginConfigurationForm(ZalroLia.PhotoManager.PluginMgr.PluginManager pluginMgr, Guid pluginID)
		{
			_pluginMgr = pluginMgr;

			// Must run first, because it creates the panel that the page control is added to.
			InitializeComponent();

			IPlugin plugin = _pluginMgr.GetPlugin(pluginID);
			_configPage = plugin.ConfigurationPage;

			Control pageControl = _configPage.PageControl;
			_configPanel.Controls.Add(pageControl);
			// Fill docking makes the page take up the panel and resize with it.
			pageControl.Dock = DockStyle.Fill;

			this.Text = string.Format(CultureInfo.InvariantCulture, "Configuration of plugin '{0}'", plugin.PluginName);
		}

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			_configPage.ApplyConfiguration();
			// Setting DialogResult closes a dialog that is shown modally, and it happens only
			// after ApplyConfiguration has returned without an exception.
			this.DialogResult = DialogResult.OK;
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			// The page is told to cancel before the dialog closes.
			_configPage.CancelConfiguration();
			this.DialogResult = DialogResult.Cancel;
		}

		private void ApplyButton_Click(object sender, System.EventArgs e)
		{
			// Applies the changes and keeps the dialog open, so pressing OK afterwards applies
			// again.
			_configPage.ApplyConfiguration();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginConfigurationForm));
			this._okButton = new ZalroLia.Controls.ZalroLiaButton();
			this._cancelButton = new ZalroLia.Controls.ZalroLiaButton();
			this._applyButton = new ZalroLia.Controls.ZalroLiaButton();
			this._frame = new System.Windows.Forms.GroupBox();
			this._configPanel = new System.Windows.Forms.Panel();
			this._frame.SuspendLayout();
			this.SuspendLayout();
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// _applyButton
			// 
			resources.ApplyResources(this._applyButton, "_applyButton");
			this._applyButton.Name = "_applyButton";
			this._applyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// _frame
			// 
			resources.ApplyResources(this._frame, "_frame");
			this._frame.Controls.Add(this._configPanel);
			this._frame.Name = "_frame";
			this._frame.TabStop = false;
			// 
			// _configPanel
			// 
			resources.ApplyResources(this._configPanel, "_configPanel");
			this._configPanel.Name = "_configPanel";
			// 
			// PluginConfigurationForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._frame);
			this.Controls.Add(this._applyButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PluginConfigurationForm";
			this.ShowInTaskbar = false;
			this._frame.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
