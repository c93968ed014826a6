/*
 * Re-exposes the Value, Maximum and Minimum of the status bar progress panel it derives from
 * through IProgressBar, so plugins can drive progress through that interface alone.
 */
namespace ZalroLia.PhotoManager
{
	public class ProgressBarWrapper : ZalroLia.Controls.ProgressStatusBarPanel, ZalroLia.PluginLib.IProgressBar
	{
		public ProgressBarWrapper()
		{
		
		}

		#region IProgressBar Members

		public int Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				base.Value = value;
			}
		}

		public int Maximum
		{
			get
			{
				return base.Maximum;
			}
			set
			{
				base.Maximum = value;
			}
		}

		public int Minimum
		{
			get
			{
				return base.Minimum;
			}
			set
			{
				base.Minimum = value;
			}
		}

		#endregion

	}
}
