/*
 * Shows a borderless about window whose credits text scrolls upward inside a banner rectangle
 * drawn over a background image. The constructor reads the banner position and size from the
 * current theme, fills the list of banner lines and starts a timer. Each tick is marshalled onto
 * the UI thread, moves the scroll position up one pixel and repaints. The first paint measures
 * every line and renders each non-empty one into its own bitmap; later paints draw the visible
 * bitmaps clipped to the banner. A left-button drag moves the window, Escape closes it, and
 * clicking a link line opens its address during the next paint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Timers;
using ZalroLia.Controls.Theme;
using ZalroLia.UtilityLib;
using ZalroLia.UtilityLib.Graphics;
using ZalroLia.UtilityLib.Win32;

namespace ZalroLia.PhotoManager {
	public class AboutForm : Form {
		#region member data
		private Image _backgroundImage;
		private Themes _theme;

		/// <summary>
		/// Banner lines may start with a two-character prefix: "B]" selects the bold theme font and
		/// color, and "L]" selects the underline ones and makes the line a clickable link. Only the
		/// text after the prefix is drawn.
		/// </summary>
		private List<String> _bannerLines = new List<String>();
		/// <summary>
		/// Both arrays run parallel to _bannerLines and are built on the first paint; a null bitmap
		/// marks an empty spacer line that still takes up height.
		/// </summary>
		private Size[] _lineSizes;
		private Image[] _lineBitmaps;
		/// <summary>
		/// _scrollPos is the top y of the first line in client coordinates. _scrollStart is where
		/// it restarts, and _scrollHeight is the summed height of all lines and margins.
		/// </summary>
		private int _scrollPos;
		private int _scrollStart;
		private int _scrollHeight;
		private System.Timers.Timer _timer;

		private Font _regFont;
		private Font _boldFont;
		private Font _underlineFont;
		private Color _regColor;
		private Color _boldColor;
		private Color _underlineColor;

		/// <summary>
		/// Carries the last mouse-up position to the next paint, where it is hit-tested against the
		/// line rectangles; Point.Empty means no click is pending.
		/// </summary>
		private Point _clickPt = Point.Empty;

		private String _keyTitleFont;
		private String _keyRegularFont;
		private String _keyBoldFont;
		private String _keyUnderlineFont;

		private String _keyTitleColor;
		private String _keyRegularColor;
		private String _keyBoldColor;
		private String _keyUnderlineColor;

		private String _keyBannerTopLeft;
		private String _keyBannerSize;

		private String _keyLineMargins;

		bool _mouseDown = false;
		/// <summary>
		/// The client-area point where the left button went down, used as the anchor while
		/// dragging.
		/// </summary>
		Point _mouseDownPoint = Point.Empty;

		private System.ComponentModel.IContainer components = null;
		#endregion


		/// <summary>
		/// The contstructor 
		/// </summary>
		public AboutForm() {
			// get the skin instance for resources used by this object
			_theme = ThemeManager.Themes;

			// get configurable resource keys
			String baseKey = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ":";
			_keyTitleFont     = baseKey + "AboutForm/Title";
			_keyRegularFont   = baseKey + "AboutForm/Normal";
			_keyBoldFont      = baseKey + "AboutForm/Bold";
			_keyUnderlineFont = baseKey + "AboutForm/Underline";

			// These reuse the font key strings, but they are looked up in the theme's separate
			// Colors table, so the two sets do not collide.
			_keyTitleColor     = baseKey + "AboutForm/Title";
			_keyRegularColor   = baseKey + "AboutForm/Normal";
			_keyBoldColor      = baseKey + "AboutForm/Bold";
			_keyUnderlineColor = baseKey + "AboutForm/Underline";

			_keyBannerTopLeft = baseKey + "AboutForm/BannerTopLeft";
			_keyBannerSize    = baseKey + "AboutForm/BannerSize";

			_keyLineMargins   = baseKey + "AboutForm/LineMargins";

			// get the banner rectangle
			Point topLeft = _theme.Points[_keyBannerTopLeft];
			// Starting 20 pixels below the banner's bottom edge keeps the first line hidden until
			// it scrolls in; a banner at y 40 with height 300 starts scrolling at 360.
			Size size = _theme.Sizes[_keyBannerSize];

			// get the position for start of scroll
			_scrollStart = _scrollPos = topLeft.Y + size.Height + 20; 

			// Painting into a buffer without a separate background erase keeps the 80 ms repaints
			// from flickering.
			SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
			InitializeComponent();

			// get the background image
			ResourceHelper rh = Utility.GetResourceHelper(System.Reflection.Assembly.GetExecutingAssembly());
			_backgroundImage = rh.GetImage("ABOUT_BACKGROUND");
 
			// The lines must exist before the first paint, which sizes its arrays from their
			// count.
			CreateBanner();

			
			_timer = new System.Timers.Timer();
			// With no synchronizing object the timer fires on a thread-pool thread; at one pixel
			// per 80 ms tick the text moves about 12.5 pixels per second.
			_timer.Interval = 80;

			_timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);

       _timer.Start();
		}

    /// <summary>
    /// Since we may be running on a separate thread, we need to stop the
    /// timer and unhook the elapsed event. We do that here.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnClosing(CancelEventArgs e)
    {
      _timer.Stop();
      _timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);

      // Pump message queue to ensure the Timer_Elapsed method
      // won't get called if already timed out
      Application.DoEvents();

      base.OnClosing(e);
    }

    protected override void OnMouseDown(MouseEventArgs e) {
			if(e.Button == MouseButtons.Left) {
				_mouseDownPoint = new Point(e.X, e.Y);
				_mouseDown = true;
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			if(e.Button == MouseButtons.Left) {
				_mouseDown = false;
			}
			base.OnMouseUp(e);

			// Recorded after a release of any button; the link test itself happens in OnPaint.
			_clickPt = new Point(e.X, e.Y);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if(_mouseDown) {
				// The offset from the press point is the cursor's movement, because the window
				// follows the cursor and keeps that client point under it: a press at (10, 10) and
				// a move to (15, 8) shifts the window 5 right and 2 up.
				int x = e.X - _mouseDownPoint.X;
				int y = e.Y - _mouseDownPoint.Y;
				
				// SWP_NOSIZE makes the 0, 0 width and height ignored, and SWP_NOZORDER keeps the
				// stacking order.
				WinAPI.SetWindowPos(this.Handle,IntPtr.Zero,Left+x, Top+y,0,0,(uint)(WinAPI.SetWindowPosFlags.SWP_NOZORDER | 
				  WinAPI.SetWindowPosFlags.SWP_NOSIZE));
			}
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			base.OnKeyUp (e);

			// The form has no border or close box, so Escape is the keyboard way to close it.
			if(e.KeyCode == Keys.Escape) {
				Close();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			String url = "";

			// build _lineSizes and _lineBitmaps on first paint...
			if (null == _lineSizes)
				InitLineSizesAndBitmaps(e.Graphics);

			// draw the main part of the background...
			e.Graphics.DrawImageUnscaled(_backgroundImage, 0, 0);

			// The geometry and margin are re-read on every paint and must match the values the
			// constructor and InitLineSizesAndBitmaps used for the start position and scroll
			// height.
			Point topLeft = _theme.Points[_keyBannerTopLeft];
			Size size = _theme.Sizes[_keyBannerSize];
			int margins = _theme.Integers[_keyLineMargins];

			Rectangle bannerRect = new Rectangle(topLeft, size);

			int y = _scrollPos;

			int mid = bannerRect.Left + (bannerRect.Width / 2);

			// draw the scrolling banner...
			for (int i = 0; i < _lineSizes.Length; ++i) {
				Size lineSize = _lineSizes[i];
				Rectangle r = new Rectangle(new Point(mid - lineSize.Width / 2, y), lineSize);
				
				// did the user click on a line with a web link,
				// grab the url to display before refreshing...
				if (_clickPt != Point.Empty) {
					if (r.Contains(_clickPt)) {
						String line = _bannerLines[i];
						if (!String.IsNullOrEmpty(line)
						&& line.StartsWith("L]")) {
							// Only a hit on an "L]" line yields a url, taken as the text after the
							// two prefix characters.
							url = line.Substring(2);
						}
					}
				}

				// if the line is visible, draw it...
				if (bannerRect.IntersectsWith(r)
					&& _lineBitmaps[i] != null) {
					// The bitmap background was drawn white, so keying white out leaves only the
					// text on the background image.
					ImageAttributes attr = new ImageAttributes();
					attr.SetColorKey(Color.White, Color.White);
					// The graphics state is saved and restored around the clip, so a line
					// straddling the banner edge is cut off there without affecting later drawing.
					GraphicsState gs = e.Graphics.Save();
					e.Graphics.SetClip(bannerRect);
					// The source rectangle is the bitmap's own size, so the image is drawn
					// unscaled.
					e.Graphics.DrawImage(
						_lineBitmaps[i],
						r,
						0, 0,
						r.Width, r.Height,
						GraphicsUnit.Pixel,
						attr);
					e.Graphics.Restore(gs);
					attr.Dispose();
					}
				// y advances for empty lines too, which turns blank lines into vertical gaps.
				y += lineSize.Height + margins;
				}

			// clear the webpage click point
			_clickPt = Point.Empty;

 			base.OnPaint(e);

			// show the webpage
			if (!String.IsNullOrEmpty(url)) {
				// The page opens only after painting, and the click point was already cleared, so
				// one click opens it once.
				Process.Start(url);
				}
			}

		#region Timer Callback
		private void Timer_Elapsed(Object sender, ElapsedEventArgs e) {
			// Ticks can still arrive after the form is disposed; calling Invoke on it then would
			// throw, so those ticks are dropped.
			if (this.IsDisposed) {
				return;
			}

			if (InvokeRequired) {
				// Invoke runs this method again synchronously on the UI thread, where
				// InvokeRequired is false and the else branch runs.
				Invoke(new ElapsedEventHandler(Timer_Elapsed), sender, e);
			}
			else {
				_scrollPos--;

				// Wraps once the position falls below the negative total height; with a height of
				// 900 it resets after reaching -901. Before the first paint _scrollHeight is 0, so
				// the test is just _scrollPos < 0.
				if (_scrollPos < -_scrollHeight) {
					_scrollPos = _scrollStart;
				}
				// Refresh paints immediately instead of only queueing an invalidation.
				Refresh();
			}

		}
		#endregion

		#region utility members
		private void InitLineSizesAndBitmaps(Graphics g) {
			_lineSizes = new Size[_bannerLines.Count];
			_lineBitmaps = new Image[_bannerLines.Count];
			_scrollHeight = 0;

			int margins = _theme.Integers[_keyLineMargins];

			for (int i = 0; i < _lineSizes.Length; ++i) {
				String s = _bannerLines[i];
				Font f = _theme.Fonts[_keyRegularFont];
				Color color = _theme.Colors[_keyRegularColor];

				// A prefix is recognised only when the trimmed line is longer than two characters
				// and its second character is ']'. Any such prefix is stripped, but only 'B' and
				// 'L' change the style, so "X]text" draws "text" in the regular font.
				if (s.Trim().Length > 2
				&& s[1] == ']') {
					if (s[0] == 'B') {
						f = _theme.Fonts[_keyBoldFont];
						color = _theme.Colors[_keyBoldColor];
					}
					else if (s[0] == 'L') {
						f = _theme.Fonts[_keyUnderlineFont];
						color = _theme.Colors[_keyUnderlineColor];
						}
					s = s.Substring(2);
					}

				bool isEmpty = false;
				if (String.IsNullOrEmpty(s)) {
					isEmpty = true;
					// An empty line is measured as "M" so it gets one text line's height, but no
					// bitmap is made for it.
					s = "M";
					}
				_lineSizes[i] = TextUtils.GetTextExtent(s, g, f);

				if (!isEmpty) {
					Bitmap bmp = new Bitmap(_lineSizes[i].Width, _lineSizes[i].Height);
					// White is the background colour passed to DrawText and is later keyed out
					// when drawn.
					bmp.MakeTransparent(Color.White);
					Graphics bmpGraphics = System.Drawing.Graphics.FromImage(bmp);
					TextUtils.DrawText(
						s,
						bmpGraphics,
						new Rectangle(new Point(0,0), _lineSizes[i]),
						new Rectangle(new Point(0,0), _lineSizes[i]),
						f,
						color,
						DrawTextFlags.DT_SINGLELINE,
						Color.White);
					bmpGraphics.Dispose();
					_lineBitmaps[i] = bmp;
					}
				// One line height plus one margin per line, matching how OnPaint advances y.
				_scrollHeight += _lineSizes[i].Height + margins;
				}
			}

		private void CreateBanner() {
			// Version.ToString gives the four-part major.minor.build.revision form shown on the
			// second line.
			String appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			// Lines scroll in the order they are added, top first.
			_bannerLines.Add("B]ZalroLia");
			_bannerLines.Add("Version " + appVersion);
			_bannerLines.Add("");
			_bannerLines.Add("B]Copyright 2005-2008 Alex Sample and Sample Partner");
			_bannerLines.Add("Architect and Lead Developer: Alex Sample");
			_bannerLines.Add("");
			_bannerLines.Add("");
			_bannerLines.Add("Our thanks to all the developers out there");
			_bannerLines.Add("who make so much great code available. Without");
			_bannerLines.Add("their work, ZalroLia might never have happened.");
			_bannerLines.Add("");
			_bannerLines.Add("ZalroLia uses these technologies...");
			_bannerLines.Add("");
			_bannerLines.Add("B]FreeImage");
			_bannerLines.Add("L]http://freeimage.sourceforge.net/");
			_bannerLines.Add("");
			_bannerLines.Add("B]Puzzle Framework SyntaxBox");
			_bannerLines.Add("L]http://www.puzzleframework.com/");
			_bannerLines.Add("");
			_bannerLines.Add("B]ExifTool");
			_bannerLines.Add("L]http://www.sno.phy.queensu.ca/~phil/exiftool/");
			_bannerLines.Add("");
			_bannerLines.Add("B]SharpZipLib");
			_bannerLines.Add("L]http://www.icsharpcode.net/OpenSource/SharpZipLib/");
			_bannerLines.Add("");
			_bannerLines.Add("B]System.Data.SQLite");
			_bannerLines.Add("L]http://sqlite.phxsoftware.com/");
			_bannerLines.Add("");
			_bannerLines.Add("B]MySql Connector/Net 1.0");
			_bannerLines.Add("L]http://dev.mysql.com/downloads/connector/net/1.0.html");
			_bannerLines.Add("");
			_bannerLines.Add("B]nScriptHost");
			_bannerLines.Add("L]http://sourceforge.net/projects/nscripthost/");
			_bannerLines.Add("");
			_bannerLines.Add("B]Log4Net");
			_bannerLines.Add("L]http://logging.apache.org/log4net/");
			_bannerLines.Add("");
			_bannerLines.Add("");
			_bannerLines.Add("You can't possibly still be reading...");
			_bannerLines.Add("");
			_bannerLines.Add("");
			_bannerLines.Add("");
			_bannerLines.Add("B]If you're stuck and can't figure out how to close");
			_bannerLines.Add("B]the window, try hitting the 'Esc' key.");
			_bannerLines.Add("");
			}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// _lineBitmaps stays null until the first paint; the three fonts are never set.
			if( disposing ) {
				if (_lineBitmaps != null) {
					foreach(Bitmap bmp in _lineBitmaps) {
						if (bmp != null) {
							bmp.Dispose();
							}
						}
					}
				_backgroundImage.Dispose();
				_timer.Dispose();
				if (_regFont != null) _regFont.Dispose();
				if (_boldFont != null) _boldFont.Dispose();
				if (_underlineFont != null) _underlineFont.Dispose();
				if (components != null) components.Dispose();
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
      this.SuspendLayout();
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(600, 480);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AboutForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "AboutForm";
      this.ResumeLayout(false);

    }

    #endregion
  }
}
