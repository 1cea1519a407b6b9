/*
 * Code-behind for the download results dialog; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using DraleFen.JLectorCfdi.UI.WPF;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Dialogs;

public partial class ResultsOfDownloadView : UserControl
{
   public ResultsOfDownloadView()
   {
      InitializeComponent();
   }
}
