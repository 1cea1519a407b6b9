/*
 * Opens dialog view models in the first MaterialDialogHost found by a depth-first walk of the main
 * window's visual tree, always working through the UI dispatcher. The awaiting overloads finish
 * when the host's dialog task completes. The void overloads start the same call and discard its
 * task.
 */
using System.Windows.Media;
using DraleFen.JLectorCfdi.UI.WPF.Components;

namespace DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;

/// <summary>
/// Shows the dialog view models in the main window's <see cref="MaterialDialogHost"/>; the answer is the
/// parameter of the host's CloseDialogCommand.
/// </summary>
public class DialogService : IDialogService
{
	public async Task<TResult> ShowDialogAsync<TViewModel, TResult>(TViewModel viewModel)
		where TViewModel : IDialogViewModel<TResult>
	{
		object? result = await OpenAsync(viewModel);
		// A host result of type TResult is the answer. Otherwise, when the result is null, of
		// another type, or there is no host, the view model's own DialogResult is returned.
		return result is TResult answer ? answer : viewModel.DialogResult;
	}

	public async Task ShowDialogAsync<TViewModel>(TViewModel viewModel)
		where TViewModel : IDialogViewModel
		=> await OpenAsync(viewModel);

	/// <summary>
	/// This is fire-and-forget: the task is discarded, so the caller never observes its failures.
	/// </summary>
	public void ShowDialog<TViewModel, TResult>(TViewModel viewModel)
		where TViewModel : IDialogViewModel<TResult>
		=> _ = OpenAsync(viewModel);

	public void ShowDialog<TViewModel>(TViewModel viewModel)
		where TViewModel : IDialogViewModel
		=> _ = OpenAsync(viewModel);

	/// <summary>
	/// Invoke runs synchronously on the UI thread. If no host is found, nothing happens.
	/// </summary>
	public void Close()
		=> System.Windows.Application.Current.Dispatcher.Invoke(() => FindHost()?.CloseDialogCommand.Execute(null));

	private static async Task<object?> OpenAsync(object viewModel)
	{
		// InvokeAsync yields the host's task from the UI thread, and the second await waits for
		// the dialog to close. With no host, the result is null at once.
		Task<object?> dialog = await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
			FindHost()?.ShowDialogAsync(viewModel) ?? Task.FromResult<object?>(null));
		return await dialog;
	}

	private static MaterialDialogHost? FindHost() => Find(System.Windows.Application.Current.MainWindow);

	private static MaterialDialogHost? Find(DependencyObject? parent)
	{
		// Children are searched in order, depth first, and the first host found wins. A null
		// parent ends that branch.
		if (parent is null or MaterialDialogHost)
			return parent as MaterialDialogHost;

		for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
		{
			if (Find(VisualTreeHelper.GetChild(parent, i)) is { } host)
				return host;
		}

		return null;
	}
}
