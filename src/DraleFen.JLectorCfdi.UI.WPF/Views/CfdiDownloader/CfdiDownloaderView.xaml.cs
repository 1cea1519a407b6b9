/*
 * Code-behind for a WPF user control whose constructor builds the layout declared in its XAML
 * markup.
 */
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader
{
	/// <summary>
	/// Interaction logic for CfdiDownloaderView.xaml
	/// </summary>
	public partial class CfdiDownloaderView : UserControl
	{
		#region Constructors

		public CfdiDownloaderView()
		{
			// Creates the XAML-declared elements, so named controls stay null until this call
			// returns.
			InitializeComponent();
		}

		#endregion Constructors

		#region Methods

		private void TextBox_TextChanged()
		{

		}

		#endregion Methods
	}
}
