/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Styles;

public partial class CustomNotificationView : UserControl
{
    public CustomNotificationView()
    {
        InitializeComponent();
    }
}
