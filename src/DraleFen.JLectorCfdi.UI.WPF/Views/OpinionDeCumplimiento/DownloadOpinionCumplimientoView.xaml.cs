/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.OpinionDeCumplimiento
{
    /// <summary>
    /// Interaction logic for DownloadOpinionCumplimientoView.xaml
    /// </summary>
    public partial class DownloadOpinionCumplimientoView : UserControl
    {
        public DownloadOpinionCumplimientoView()
        {
            InitializeComponent();
        }
    }
}
