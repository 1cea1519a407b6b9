namespace DraleFen.JLectorCfdi.UI.WPF;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow(MainWindowViewModel viewModel)
    {
        InitializeComponent();
        // Bindings declared in the XAML resolve against this supplied view model.
        DataContext = viewModel;
    }
}
