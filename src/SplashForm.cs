using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using ZalroLia.PhotoManager;
using ZalroLia.Controls;
using ZalroLia.PluginLib;
using ZalroLia.UtilityLib;
using Win32 = ZalroLia.UtilityLib.Win32;

namespace ZalroLia.PhotoManager
	{
	/// <summary>
	/// Simple form to display software icons for a splash screen.
	/// </summary>
	public class SplashForm : Form
		{
		#region Member variables
		private ArrayList _icons = new ArrayList();
		private System.Collections.Specialized.StringCollection _labels = 
			new System.Collections.Specialized.StringCollection();
		private const int _iconMargins = 40;
		private const int _iconSpacing = 24;
		private const int _iconWidth = 32;
		private const int _iconHeight = 32;
		private int _defaultHeight;
		private Font _labelFont;
		private bool _showing = false;
		private System.Windows.Forms.PictureBox _pictureBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private ZalroLia.UtilityLib.ResourceHelper _resHelper;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion // Member variables


		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public SplashForm()
			{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_resHelper = Utility.GetResourceHelper(Assembly.GetExecutingAssembly());

			// Get the default height of the form, and hold onto it.
			_defaultHeight = this.Height;

			// Store the label font
			string fontSize = _resHelper.GetString("SPLASHICONLABELFONTSIZE");
			// Throws FormatException if the resource string is not an integer.
			int size = Convert.ToInt32(fontSize);
			_labelFont = new Font(_resHelper.GetString("SPLASHICONLABELFONT"),size);	
			}
		#endregion // Constructors


		#region Control helper methods
		protected override void Dispose(bool disposing)
			{
			if (disposing)
				{
				// This font is created in the constructor and owned by the form, as are the
				// icon copies made by AddIcon.
				_labelFont.Dispose();
				foreach (Icon icon in _icons)
					{
					icon.Dispose();
					}
				if (components != null) 
					{
					components.Dispose();
					}
				}
			base.Dispose(disposing);
			}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _pictureBox
			// 
			this._pictureBox.Dock = System.Windows.Forms.DockStyle.Top;
			this._pictureBox.Location = new System.Drawing.Point(0, 0);
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.Size = new System.Drawing.Size(336, 232);
			this._pictureBox.TabIndex = 0;
			this._pictureBox.TabStop = false;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(104, 240);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "ZalroLia Photo Manager";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(32, 256);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(272, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Copyright 2005 - 2008 - Jane Doe, Example Studio";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(44, 272);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(248, 16);
			this.label3.TabIndex = 3;
			this.label3.Text = "Architect and Lead Developer: Jane Doe";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SplashForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(336, 296);
			this.ControlBox = false;
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._pictureBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SplashForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SplashForm";
			this.TopMost = true;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SplashForm_Paint);
			this.Load += new System.EventHandler(this.SplashFormLoad);
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion Win32 Designer Code		
		
		
		#region Event handlers
		private void SplashFormLoad(object sender, System.EventArgs e)
			{
			Image src = this._resHelper.GetImage("SPLASHIMG");
			Image dest = new Bitmap(src, this._pictureBox.Size );
			this._pictureBox.Image = dest;
			}
		#endregion // Event handlers


		#region Public methods
		/// <summary>
		/// Delegate definition for AddIcon method.
		/// </summary>
		public delegate void IconAdder(Icon icon, string label);
			
		/// <summary>
		/// Add an icon and label
		/// </summary>
		/// <param name="icon">
		/// A .NET Icon structure, used for icon information.
		/// </param>
		/// <param name="label">
		/// The label to show underneath the icon
		/// </param>
		public void AddIcon(Icon icon, string label)
			{
			// Calls from other threads are queued onto the UI thread with BeginInvoke and do not
			// wait for the icon to be added.
			if (this.InvokeRequired)
				{
				IconAdder f = new IconAdder(AddIcon);
				this.BeginInvoke(f,new object [] { icon, label });
				}
			else
				{
				// Add the icon and the label.
				_icons.Add( new Icon(icon,icon.Size) );
				// _icons and _labels are parallel lists: entry i of one belongs with entry i of
				// the other.
				_labels.Add(label);
				// Resize the form beneath the icons.
				UpdateFormSize();
				}
			}


		/// <summary>
		/// Access a value indicating if this form is showing or not.
		/// </summary>
		public bool Showing
			{
			get	
				{ 
				return this._showing; 
				}
			}
		

		/// <summary>
		/// Update routines for the display of this form.
		/// </summary>
		public void UpdateFormSize()
			{
			// Step one: determine how many icons we can place horizontally.
			int iconsPerRow = GetIconsPerRow();
			// Determine the number of rows, and the resulting
			// form height.
			int numRows = _icons.Count / iconsPerRow + 1;
			// Always reserves at least one row, even with no icons. Starting from the 296 px base,
			// one row gives 296 + 56 + 48 = 400 px.
			int newFormHeight =  _defaultHeight + ( numRows ) * 
				( _iconHeight + _iconSpacing ) + (_iconSpacing<<1);
			// If the new form height does not equal the old, resize it!
			// Otherwise just invalidate it.
			if ( newFormHeight != Height )
				{
				Size = new System.Drawing.Size(Width, newFormHeight);
				}
			// Always invalidate the form, this ensures that the icons in the
			// last row are properly drawn if a label wraps.
			Invalidate();
			}

		#endregion // Public methods
		

		#region Paint
		private void SplashForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
			{
			if (!_showing) 
				{
				_showing = true;
				}
			// Determine the initial parameters.
			int iconsPerRow = GetIconsPerRow();

			// Loop through the item list
			int curCount = 0;
			while ( curCount < _icons.Count )
				{
				// Determine the x/y coordinates of this item
				int column = curCount % iconsPerRow;
				int row = curCount / iconsPerRow;
				// Column 2 starts at 2 * 56 + 24 = 136 px. Rows start below the base height plus
				// one spacing.
				int xCoord = column * (_iconWidth + _iconSpacing) + _iconSpacing;
				int yCoord = row * (_iconHeight + _iconSpacing ) + 
					_defaultHeight + _iconSpacing;
				Icon curIcon = _icons[curCount] as Icon;
				// Get the x,y coordinates of the label
				int labelX = xCoord + _iconSpacing/2;
				int labelY = yCoord + _iconHeight + (_iconSpacing>>2);
				string label = this._labels[curCount];
				// Compute the width of the label
				int labelWidth = GetLabelWidth(e.Graphics, label);
				// If the label is too wide, break it.
				bool wrapped = false;
				// Labels wider than the icon plus a quarter of the spacing (32 + 6 = 38 px) are
				// split over two lines.
				if ( labelWidth > _iconWidth + (_iconSpacing>>2) )
					{
					string [] lines = new string[2];
					int front = label.Length / 4;
					int end = label.Length * 3 / 4;
					// Looks for a space between a quarter and three quarters of the way in. If
					// there is none, the label is cut at half its length, even mid-word.
					int mid = label.IndexOf(" ",front,end - front);
					if ( mid == -1 )
						{
						mid = label.Length / 2;
						}
					lines[0] = label.Substring(0,mid).Trim();
					lines[1] = label.Substring(mid).Trim();
					int labelStart = labelX - GetLabelWidth(e.Graphics,lines[0]) / 2;
					labelY -= 4;
					e.Graphics.DrawString(
						lines[0], 
						this._labelFont,
						Brushes.Black,
						labelStart,
						labelY,
						StringFormat.GenericDefault);
					labelStart = labelX - GetLabelWidth(e.Graphics,lines[1]) / 2;
					labelY += 10;
					e.Graphics.DrawString(
						lines[1], 
						this._labelFont,
						Brushes.Black,
						labelStart,
						labelY,
						StringFormat.GenericDefault);
					wrapped = true;
					}
				// Not wrapped ? Plot out the X coordinate
				if ( !wrapped )
					{
					labelX -= labelWidth / 2;
					e.Graphics.DrawString(label,_labelFont,Brushes.Black,labelX,labelY,
						StringFormat.GenericDefault);
					}
				// Draw the icon
				e.Graphics.DrawIcon(curIcon,xCoord,yCoord);
				// Increment and loop again
				++curCount;
				}
			}		
		#endregion // Paint


		#region Private helper functions
		/// <summary>
		/// How many icons fit in a row once the margins are taken off. UpdateFormSize and the
		/// paint both use it, so the form is sized for the rows it paints. For the 336 px form,
		/// (336 - 80) / 56 + 1 = 5 icons per row.
		/// </summary>
		private int GetIconsPerRow()
			{
			int width = Width - _iconMargins * 2;
			return width / (_iconSpacing + _iconWidth) + 1;
			}

		private int GetLabelWidth(Graphics g, string label)
			{
			Win32.SIZE textSize = new Win32.SIZE();
			IntPtr hdc = g.GetHdc();
			// The HFONT from ToHfont is selected into the DC only while measuring. The handle
			// swapped back out is that same font, so deleting it frees the GDI object created
			// here.
			IntPtr oldFont = Win32.WinAPI.SelectObject(hdc, _labelFont.ToHfont());
			Win32.WinAPI.GetTextExtentPoint32 (hdc, label, label.Length,ref textSize);
			IntPtr newFont = Win32.WinAPI.SelectObject(hdc, oldFont );
			Win32.WinAPI.DeleteObject(newFont);
			// The DC must be released before the Graphics is drawn on again.
			g.ReleaseHdc ( hdc );
			return textSize.cx;
			}
		#endregion // Private helper functions
		}
	}
