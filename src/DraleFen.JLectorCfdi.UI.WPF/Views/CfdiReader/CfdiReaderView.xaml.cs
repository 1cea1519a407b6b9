/*
 * Code-behind for the CFDI reader user control; its constructor only builds the XAML-defined tree.
 */
using System.Windows.Controls;
using DraleFen.JLectorCfdi.UI.WPF.Views.CfdiReader;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.CfdiReader;

public partial class CfdiReaderView : UserControl
{
    public CfdiReaderView()
    {
        InitializeComponent();
    }
}
