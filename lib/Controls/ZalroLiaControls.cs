using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalroLia.Controls
{
	/// <summary>The program's own Form.</summary>
	public class ZalroLiaForm : Form
	{
	}

	/// <summary>The program's own Button.</summary>
	public class ZalroLiaButton : Button
	{
	}

	/// <summary>
	/// An owner-drawn status bar panel that paints a progress bar.
	/// </summary>
	public class ProgressStatusBarPanel : StatusBarPanel
	{
		private int _value = 0;
		private int _minimum = 0;
		private int _maximum = 100;

		public int Value
		{
			get { return _value; }
			set
			{
				_value = value;
				if (Parent != null)
					Parent.Invalidate();
			}
		}

		public int Minimum
		{
			get { return _minimum; }
			set { _minimum = value; }
		}

		public int Maximum
		{
			get { return _maximum; }
			set { _maximum = value; }
		}

		/// <summary>
		/// Called once the panel sits in its StatusBar: hooks the bar's drawing of this panel.
		/// </summary>
		public void Initialize()
		{
			Parent.DrawItem += new StatusBarDrawItemEventHandler(StatusBar_DrawItem);
		}

		private void StatusBar_DrawItem(object sender, StatusBarDrawItemEventArgs e)
		{
			if (e.Panel != this)
				return;

			int range = _maximum - _minimum;
			int done = range <= 0 ? 0 : Math.Max(0, Math.Min(range, _value - _minimum));
			int width = range <= 0 ? 0 : (int)((long)(e.Bounds.Width - 2) * done / range);
			e.Graphics.FillRectangle(SystemBrushes.Control, e.Bounds);
			e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds.X + 1, e.Bounds.Y + 1, width, e.Bounds.Height - 2);
		}
	}
}
