using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalroLia.UtilityLib.Graphics
{
	/// <summary>
	/// Layout flags, with the values of Windows' DrawText flags.
	/// </summary>
	[Flags]
	public enum DrawTextFlags
	{
		DT_SINGLELINE = 0x20
	}

	/// <summary>
	/// Measures and draws text with Windows Forms' TextRenderer.
	/// </summary>
	public static class TextUtils
	{
		public static Size GetTextExtent(string text, System.Drawing.Graphics g, Font font)
		{
			return TextRenderer.MeasureText(g, text, font);
		}

		/// <summary>
		/// Fills rect with backColor and draws the text in it, clipped to clipRect.
		/// </summary>
		public static void DrawText(string text, System.Drawing.Graphics g, Rectangle rect, Rectangle clipRect, Font font, Color color, DrawTextFlags flags, Color backColor)
		{
			g.SetClip(clipRect);
			using (SolidBrush brush = new SolidBrush(backColor))
			{
				g.FillRectangle(brush, rect);
			}
			TextRenderer.DrawText(g, text, font, rect, color, backColor, (TextFormatFlags)flags);
			g.ResetClip();
		}
	}
}
