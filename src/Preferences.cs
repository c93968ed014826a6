/*
 * Builds a fixed-size preferences dialog, laid out entirely by InitializeComponent: a list box on
 * the left, a panel beside it, and OK, Cancel and Apply buttons below. OK and Cancel close the
 * dialog through their DialogResult values, and they also answer the Enter and Escape keys.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalroLia.PhotoManager
	{
	using ZalroLia.PluginLib;
	using ZalroLia.UtilityLib;

	/// <summary>
	/// Summary description for Preferences.
	/// </summary>
	public class Preferences : System.Windows.Forms.Form
		{
		private System.Windows.Forms.ListBox _pageList;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _applyButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Preferences()
			{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
			{
			// Managed components are released only on an explicit Dispose, not on the finalizer
			// path.
			if ( disposing )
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._pageList = new System.Windows.Forms.ListBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._applyButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _pageList
			// 
			this._pageList.Location = new System.Drawing.Point(8, 8);
			this._pageList.Name = "_pageList";
			this._pageList.Size = new System.Drawing.Size(144, 329);
			this._pageList.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(160, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(440, 304);
			this.panel1.TabIndex = 1;
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(352, 320);
			this._okButton.Name = "_okButton";
			this._okButton.TabIndex = 2;
			this._okButton.Text = "&OK";
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(440, 320);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.TabIndex = 3;
			this._cancelButton.Text = "&Cancel";
			// 
			// _applyButton
			// 
			this._applyButton.Location = new System.Drawing.Point(528, 320);
			this._applyButton.Name = "_applyButton";
			this._applyButton.TabIndex = 4;
			this._applyButton.Text = "&Apply";
			// 
			// Preferences
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(608, 349);
			this.Controls.Add(this._applyButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this._pageList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Preferences";
			this.ShowInTaskbar = false;
			this.Text = "Preferences";
			this.ResumeLayout(false);

		}
		#endregion
		}
	}
