/*
 * Code-behind for the control panel user control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using DraleFen.JLectorCfdi.UI.WPF;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.ControlPanel;

public partial class ControlPanelView : UserControl
{
   public ControlPanelView()
   {
      InitializeComponent();
   }
}
