/*
 * Loads theme values from an XML resource embedded in an assembly into one process-wide Themes
 * object, under keys made of the assembly name and each element's key. LoadThemeData parses the
 * whole resource first, then writes the five dictionaries while holding a lock on that Themes
 * object. Readers reach the dictionaries directly through ThemeManager.Themes, and the Themes
 * getters take no lock.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ZalroLia.Controls.Theme
{
	/// <summary>
	/// The fonts, colours, points, sizes and integers of the loaded themes, by
	/// "&lt;AssemblyName&gt;:&lt;key&gt;".
	/// </summary>
	public class Themes
	{
		private Dictionary<string, Font> _fonts = new Dictionary<string, Font>();
		private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		private Dictionary<string, Point> _points = new Dictionary<string, Point>();
		private Dictionary<string, Size> _sizes = new Dictionary<string, Size>();
		private Dictionary<string, int> _integers = new Dictionary<string, int>();

		public Dictionary<string, Font> Fonts { get { return _fonts; } }
		public Dictionary<string, Color> Colors { get { return _colors; } }
		public Dictionary<string, Point> Points { get { return _points; } }
		public Dictionary<string, Size> Sizes { get { return _sizes; } }
		public Dictionary<string, int> Integers { get { return _integers; } }
	}

	/// <summary>
	/// Loads each assembly's theme data, the embedded XML "&lt;AssemblyName&gt;.Theme.xml":
	/// &lt;Theme&gt; with Font (family, size, style), Color (value), Point (x, y), Size (width,
	/// height) and Integer (value) elements, each with a key.
	/// </summary>
	public class ThemeManager
	{
		/// <summary>
		/// Created when the class is first used, so Instance and Themes always return the same
		/// object.
		/// </summary>
		private static ThemeManager _instance = new ThemeManager();
		private Themes _themes = new Themes();

		public static ThemeManager Instance
		{
			get { return _instance; }
		}

		public static Themes Themes
		{
			get { return _instance._themes; }
		}

		public void LoadThemeData(Assembly assembly)
		{
			string name = assembly.GetName().Name;
			Stream stream = assembly.GetManifestResourceStream(name + ".Theme.xml");
			// An assembly without the resource loads nothing and raises no error.
			if (stream == null)
				return;

			XmlDocument doc = new XmlDocument();
			// Load finishes before the lock is taken, so malformed XML throws before any theme
			// value changes.
			using (stream)
			{
				doc.Load(stream);
			}

			lock (_themes)
			{
				foreach (XmlElement e in doc.DocumentElement.SelectNodes("*"))
				{
					// The assembly prefix lets two assemblies use the same key: key "Title" in
					// assembly "Foo" becomes "Foo:Title". A repeated key of the same kind in one
					// assembly replaces the earlier value.
					string key = name + ":" + e.GetAttribute("key");
					// Elements with any other name are skipped.
					switch (e.Name)
					{
						case "Font":
							FontStyle style = FontStyle.Regular;
							// Enum.Parse also accepts a comma-separated list such as "Bold,
							// Italic", which combines the flags; without the attribute the style
							// stays Regular.
							if (e.HasAttribute("style"))
								style = (FontStyle)System.Enum.Parse(typeof(FontStyle), e.GetAttribute("style"));
							_themes.Fonts[key] = new Font(e.GetAttribute("family"), Number(e, "size"), style);
							break;
						case "Color":
							_themes.Colors[key] = ColorTranslator.FromHtml(e.GetAttribute("value"));
							break;
						case "Point":
							// Values are parsed as float and the cast truncates toward zero, so
							// x="12.7" gives 12.
							_themes.Points[key] = new Point((int)Number(e, "x"), (int)Number(e, "y"));
							break;
						case "Size":
							_themes.Sizes[key] = new Size((int)Number(e, "width"), (int)Number(e, "height"));
							break;
						case "Integer":
							_themes.Integers[key] = (int)Number(e, "value");
							break;
					}
				}
			}
		}

		private static float Number(XmlElement e, string attribute)
		{
			// InvariantCulture makes "10.5" parse the same under any user locale. A missing
			// attribute yields an empty string, which float.Parse rejects with a FormatException.
			return float.Parse(e.GetAttribute(attribute), CultureInfo.InvariantCulture);
		}
	}
}
