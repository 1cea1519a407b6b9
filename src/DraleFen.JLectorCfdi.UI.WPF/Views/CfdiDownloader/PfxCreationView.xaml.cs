/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiDownloader;

public partial class PfxCreationView : UserControl
{
    public PfxCreationView()
    {
        InitializeComponent();
    }
}
