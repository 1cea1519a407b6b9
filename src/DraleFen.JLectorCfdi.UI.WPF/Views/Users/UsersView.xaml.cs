namespace DraleFen.JLectorCfdi.UI.WPF.Views.Users;

/// <summary>
/// Interaction logic for UsersView.xaml
/// </summary>
public partial class UsersView : UserControl
{
    public UsersView()
    {
        // Builds the control from XAML; without its own DataContext it inherits its parent's.
        InitializeComponent();
    }
}
