using System.Windows.Forms;

namespace ZalroLia.PhotoManager
	{
	using ZalroLia.PluginLib;

	/// <summary>
	/// This is a user interface control that enables you to host
	/// controls in standard .Net container style interface mechanism.
	/// </summary>
	public class HostControlTabPage : HostTabPage
		{
		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public HostControlTabPage(IControlTab plugin) : base(plugin)
			{
			}
		#endregion // Constructors
		}
	}
