/*
 * Code-behind for the SAT review view that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.RevisionSat;

public partial class RevisionSatView : UserControl
{
    public RevisionSatView()
    {
        InitializeComponent();
    }
}
