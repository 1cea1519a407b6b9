/*
 * Code-behind for the manual view; its constructor only loads the XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using DraleFen.JLectorCfdi.UI.WPF;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Manual;

public partial class ManualView : UserControl
{
   public ManualView()
   {
      InitializeComponent();
   }
}
