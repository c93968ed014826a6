// Stand-in for the Windows user32/gdi32 calls of ZalroLia.UtilityLib.Win32, which Mono lacks.
// It does their work through Windows Forms: windows are found by handle, and text is measured in
// the font selected into a device context, read back from libgdiplus' own font object (which is
// what Font.ToHfont hands out under Mono, and which is never freed here).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ZalroLia.UtilityLib.Win32
{
	[StructLayout(LayoutKind.Sequential)]
	public struct SIZE
	{
		public int cx;
		public int cy;
	}

	public static class WinAPI
	{
		[Flags]
		public enum SetWindowPosFlags : uint
		{
			SWP_NOSIZE = 0x0001,
			SWP_NOZORDER = 0x0004
		}

		// The object selected into each device context.
		private static Dictionary<IntPtr, IntPtr> _selected = new Dictionary<IntPtr, IntPtr>();

		public static bool SetForegroundWindow(IntPtr hWnd)
		{
			Form form = Control.FromHandle(hWnd) as Form;
			if (form == null)
				return false;
			form.Activate();
			return true;
		}

		public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags)
		{
			Form form = Control.FromHandle(hWnd) as Form;
			if (form == null)
				return false;
			form.Location = new Point(x, y);
			if ((flags & (uint)SetWindowPosFlags.SWP_NOSIZE) == 0)
				form.Size = new Size(cx, cy);
			if ((flags & (uint)SetWindowPosFlags.SWP_NOZORDER) == 0)
				form.BringToFront();
			return true;
		}

		/// <summary>
		/// Selects obj into hdc and returns the object it replaces (IntPtr.Zero at first).
		/// </summary>
		public static IntPtr SelectObject(IntPtr hdc, IntPtr obj)
		{
			lock (_selected)
			{
				IntPtr old;
				_selected.TryGetValue(hdc, out old);
				if (obj == IntPtr.Zero)
					_selected.Remove(hdc);
				else
					_selected[hdc] = obj;
				return old;
			}
		}

		public static bool GetTextExtentPoint32(IntPtr hdc, string text, int count, ref SIZE size)
		{
			IntPtr hfont;
			lock (_selected)
			{
				_selected.TryGetValue(hdc, out hfont);
			}
			Font font = hfont == IntPtr.Zero ? null : FontFromHandle(hfont);
			Size extent = TextRenderer.MeasureText(text.Substring(0, count), font ?? Control.DefaultFont);
			if (font != null)
				font.Dispose();
			size.cx = extent.Width;
			size.cy = extent.Height;
			return true;
		}

		/// <summary>
		/// Forgets the object; libgdiplus' font belongs to its managed Font and is not freed.
		/// </summary>
		public static bool DeleteObject(IntPtr obj)
		{
			lock (_selected)
			{
				foreach (KeyValuePair<IntPtr, IntPtr> pair in new List<KeyValuePair<IntPtr, IntPtr>>(_selected))
				{
					if (pair.Value == obj)
						_selected.Remove(pair.Key);
				}
			}
			return true;
		}

		private static Font FontFromHandle(IntPtr hfont)
		{
			IntPtr family;
			float emSize;
			int style;
			StringBuilder name = new StringBuilder(32);
			GdipGetFamily(hfont, out family);
			GdipGetFamilyName(family, name, 0);
			GdipDeleteFontFamily(family);
			GdipGetFontSize(hfont, out emSize);
			GdipGetFontStyle(hfont, out style);
			return new Font(name.ToString(), emSize, (FontStyle)style);
		}

		[DllImport("gdiplus")]
		private static extern int GdipGetFamily(IntPtr font, out IntPtr family);

		[DllImport("gdiplus", CharSet = CharSet.Unicode)]
		private static extern int GdipGetFamilyName(IntPtr family, StringBuilder name, int language);

		[DllImport("gdiplus")]
		private static extern int GdipDeleteFontFamily(IntPtr family);

		[DllImport("gdiplus")]
		private static extern int GdipGetFontSize(IntPtr font, out float size);

		[DllImport("gdiplus")]
		private static extern int GdipGetFontStyle(IntPtr font, out int style);
	}
}
