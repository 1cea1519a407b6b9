/*
 * Root view model for the main window. Its constructor turns on dark mode and builds the title
 * from the executing assembly's version. It then loads the control panel as the first child view
 * model.
 */
using System.Reflection;
using DraleFen.JLectorCfdi.UI.WPF.Views.ControlPanel;

namespace DraleFen.JLectorCfdi.UI.WPF;

public partial class MainWindowViewModel : ViewModelBase
{
	public MainWindowViewModel()
	{
		this.ModoOscuro = true;

		Version version = Assembly.GetExecutingAssembly().GetName().Version!;
		this.WindowTitle = $"JCFDI ®  {version}  -  J de Jabalí";

		// The discarded task is not awaited, so the constructor returns before the control panel
		// has loaded.
		_ = Task.Run(async () => await NavigateAsync(nameof(ControlPanelViewModel)));
	}

	private bool _modoOscuro;

	public bool ModoOscuro
	{
		get => _modoOscuro;
		set
		{
			SetProperty(ref _modoOscuro, value);
			this.AplicarBase(this.ModoOscuro);
		}
	}

	void AplicarBase(bool aplicarModoOscuro)
	{
	}

	public override Task OnLoadAsync() => Task.CompletedTask;
	public override Task OnUnloadAsync() => Task.CompletedTask; 

	[ObservableProperty] private bool? _isMenuOpen = true;
}
