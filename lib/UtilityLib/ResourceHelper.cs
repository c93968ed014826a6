using System.Drawing;
using System.Reflection;
using System.Resources;

namespace ZalroLia.UtilityLib
{
	/// <summary>
	/// Reads strings and images from an assembly's own resource table.
	/// </summary>
	public class ResourceHelper
	{
		private ResourceManager _resources;

		internal ResourceHelper(Assembly assembly)
		{
			_resources = new ResourceManager(assembly.GetName().Name + ".Resources", assembly);
		}

		public string GetString(string name)
		{
			return _resources.GetString(name);
		}

		public Image GetImage(string name)
		{
			return _resources.GetObject(name) as Image;
		}
	}
}
