using System.Collections.Generic;
using ZalroLia.PluginLib;

namespace ZalroLia.UtilityLib
{
	/// <summary>
	/// Keeps the archive providers that the host registers at start.
	/// </summary>
	public static class FileSystem
	{
		private static List<IArchiveProvider> _providers = new List<IArchiveProvider>();

		public static void AddProvider(IArchiveProvider provider)
		{
			lock (_providers)
			{
				_providers.Add(provider);
			}
		}

		public static IArchiveProvider[] Providers
		{
			get
			{
				lock (_providers)
				{
					return _providers.ToArray();
				}
			}
		}
	}
}
