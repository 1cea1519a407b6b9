/*
 * WPF user control code-behind whose constructor just builds the XAML-declared content.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;

public partial class DownloadSchedulesView : System.Windows.Controls.UserControl
{
    public DownloadSchedulesView()
    {
        // Loads the control's XAML markup; without it the view renders empty.
        this.InitializeComponent();
    }
}
