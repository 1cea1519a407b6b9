using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;

/// <summary>
/// Interaction logic for XmlExtractionView.xaml
/// </summary>
public partial class XmlExtractionView : UserControl
{
    public XmlExtractionView()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }
}
