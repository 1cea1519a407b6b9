namespace DraleFen.JLectorCfdi.UI.WPF;

/// <summary>
/// Interaction logic for SetupProgressWindow.xaml
/// </summary>
public partial class SetupProgressWindow : Window
{
    public SetupProgressWindow()
    {
        // Builds the window from its XAML; no DataContext is set here.
        InitializeComponent();
    }
}
