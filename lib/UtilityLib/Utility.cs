using System.IO;
using System.Reflection;

namespace ZalroLia.UtilityLib
{
	/// <summary>
	/// Small helpers shared by the host and plugins.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// The resources of the given assembly, read from its "&lt;AssemblyName&gt;.Resources" table.
		/// </summary>
		public static ResourceHelper GetResourceHelper(Assembly assembly)
		{
			return new ResourceHelper(assembly);
		}

		/// <summary>
		/// The folder with exactly one trailing directory separator.
		/// </summary>
		public static string NormalizePath(string path)
		{
			return path.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
		}
	}
}
