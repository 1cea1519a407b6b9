/*
 * Base for view models that host one child view model and pass navigation requests between levels.
 * Each instance owns a toast notifier tied to the application's main window, which Dispose
 * releases. A navigation either replaces the child directly by name or raises NavigationChanged
 * for the parent to handle. Requests flagged for the main window are forwarded upward until
 * MainWindowViewModel handles them.
 */
using DraleFen.JLectorCfdi.UI.WPF.Navigation;
using System.Diagnostics.CodeAnalysis;

namespace DraleFen.JLectorCfdi.UI.WPF;

public abstract partial class ViewModelBase : ObservableObject, INavigationService, IDisposable
{
	/// <summary>
	/// Reads Application.Current.MainWindow and its Dispatcher when each instance is created, so
	/// both must exist by then; toasts appear at the bottom right, last five seconds, and at most
	/// five are shown.
	/// </summary>
	private readonly Notifier _notifier = new(cfg =>
	{
		cfg.PositionProvider = new WindowPositionProvider(
			parentWindow: System.Windows.Application.Current.MainWindow,
			corner: Corner.BottomRight,
			offsetX: 15,
			offsetY: 15);

		cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
			notificationLifetime: TimeSpan.FromSeconds(5),
			maximumNotificationCount: MaximumNotificationCount.FromCount(5));

		cfg.Dispatcher = System.Windows.Application.Current.Dispatcher;
	});

	/// <summary>
	/// Starts with an empty handler, so raising the event needs no null check.
	/// </summary>
	public event EventHandler<ViewModelNavigationEventArgs> NavigationChanged = (sender, e) => { };
	[ObservableProperty] private string _windowTitle = string.Empty;
	[ObservableProperty] private ViewModelBase? _currentViewModel;

	protected ViewModelBase()
	{ }

	public abstract Task OnLoadAsync();
	public abstract Task OnUnloadAsync();

	public void ShowSuccess(string message) => _notifier.ShowSuccess(message);
	public void ShowInfo(string message) => _notifier.ShowInformation(message);
	public void ShowWarning(string message) => _notifier.ShowWarning(message);
	public void ShowError(string message) => _notifier.ShowError(message);

	public virtual void RaiseNavigationChanged(ViewModelNavigationEventArgs args) =>
		NavigationChanged(this, args);

	[RelayCommand]
	public async Task NavigateAsync(string viewModelName)
	{
		// The outgoing child is unloaded, unsubscribed and disposed before its replacement is
		// located.
		if (CurrentViewModel is not null)
		{
			await CurrentViewModel.OnUnloadAsync();
			CurrentViewModel.NavigationChanged -= this.OnNavigationChanged;
			CurrentViewModel.Dispose();
		}

		// Lookup and load run on the UI dispatcher; Unwrap makes the returned task finish when
		// OnLoadAsync does, not when the lambda first yields; a load failure becomes an error
		// toast.
		await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
		{
			ViewModelBase viewModel = ViewModelLocator.Instance.Find(viewModelName);
			CurrentViewModel = viewModel;
			CurrentViewModel.NavigationChanged += this.OnNavigationChanged;
			try
			{
				await CurrentViewModel.OnLoadAsync();
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}).Task.Unwrap();
	}

	private async void OnNavigationChanged(object? sender, ViewModelNavigationEventArgs e)
	{
		// La navegación a la ventana principal pasa hacia arriba hasta llegar a ella.
		if (e.IsNavigationOnMainWindow && this is not MainWindowViewModel)
		{
			RaiseNavigationChanged(e);
			return;
		}

		// Unlike NavigateAsync, this path does not dispose the replaced child.
		await System.Windows.Application.Current.Dispatcher.Invoke(async () =>
		{
			if (CurrentViewModel is not null)
			{
				CurrentViewModel.NavigationChanged -= this.OnNavigationChanged;
				await CurrentViewModel.OnUnloadAsync();
			}

			CurrentViewModel = e.ViewModel;
			await CurrentViewModel.OnLoadAsync();
			CurrentViewModel.NavigationChanged += this.OnNavigationChanged;
		});
	}

	[RelayCommand]
	public async Task NavigateFromChildViewModelAsync(string viewModelName)
	{
		ViewModelBase viewModelChild = ViewModelLocator.Instance.Find(viewModelName);
		// Raised on this instance, so the parent's OnNavigationChanged swaps the found view model
		// in as the parent's child.
		this.RaiseNavigationChanged(new ViewModelNavigationEventArgs
		{
			IsNavigationOnMainWindow = false,
			ViewModel = viewModelChild
		});
	}

	[RelayCommand]
	public async Task NavigateFromChildViewModelToMainWindowAsync(string viewModelName)
	{
		ViewModelBase viewModelChild = ViewModelLocator.Instance.Find(viewModelName);
		this.RaiseNavigationChanged(new ViewModelNavigationEventArgs
		{
			IsNavigationOnMainWindow = true,
			ViewModel = viewModelChild
		});
	}

	private bool _disposedValue;

	protected virtual void Dispose(bool disposing)
	{
		// The flag makes repeated Dispose calls do nothing.
		if (!_disposedValue)
		{
			if (disposing)
			{
				_notifier.Dispose();
			}

			_disposedValue = true;
		}
	}

	public void Dispose()
	{
		this.Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
