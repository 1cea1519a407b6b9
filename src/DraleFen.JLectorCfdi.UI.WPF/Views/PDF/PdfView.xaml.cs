/*
 * Code-behind for the PDF view that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.PDF;

public partial class PdfView : UserControl
{
    public PdfView()
    {
        InitializeComponent();
    }
}
