using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalroLia.PhotoManager
{
	/// <summary>
	/// Represents a dialog that does not accepts any input from user.
	/// </summary>
	public class ModelessMessageForm : System.Windows.Forms.Form
	{
		#region Implementation
		public ModelessMessageForm() 
		{

			InitializeComponent();
		}
		/// <summary>
		/// Sets the Title and the Message text for this dialog
		/// </summary>
		public void SetMessage(string title, string message)
		{
			// Only the caption and label text change; the form's size and layout stay as the
			// designer set them, so a long message is clipped to the label's 280 by 40 area.
			this.Text=title;
			_msgLabel.Text=message;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._msgLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _msgLabel
			// 
			this._msgLabel.Location = new System.Drawing.Point(32, 16);
			this._msgLabel.Name = "_msgLabel";
			this._msgLabel.Size = new System.Drawing.Size(280, 40);
			this._msgLabel.TabIndex = 0;
			this._msgLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// ModelessMessageForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(336, 69);
			this.ControlBox = false;
			this.Controls.Add(this._msgLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ModelessMessage";
			this.Text = "ModelessMessage";
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Created in InitializeComponent, so SetMessage must not be called before the constructor
		/// has run.
		/// </summary>
		System.Windows.Forms.Label _msgLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
	}
}
