/*
 * Code-behind for the configuration user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;
using DraleFen.JLectorCfdi.UI.WPF.Views.Configuration;

namespace DraleFen.JLectorCfdi.UI.WPF.Views.Configuration;

public partial class ConfigurationView : UserControl
{
    public ConfigurationView()
    {
        InitializeComponent();
    }
}
