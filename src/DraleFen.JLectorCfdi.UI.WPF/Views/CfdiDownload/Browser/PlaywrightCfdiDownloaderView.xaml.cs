/*
 * Code-behind that only loads the view's XAML through InitializeComponent.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownload.Browser;

public partial class PlaywrightCfdiDownloaderView : UserControl
{
	public PlaywrightCfdiDownloaderView()
	{
		InitializeComponent();
	}
}
