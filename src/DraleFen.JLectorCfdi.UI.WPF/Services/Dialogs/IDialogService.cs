/*
 * Defines a service that shows dialogs bound to view models, in awaitable or synchronous form,
 * optionally returning a typed result.
 */
using System.Windows.Input;

namespace DraleFen.JLectorCfdi.UI.WPF.Services.Dialogs;

public interface IDialogService
{
	/// <summary>
	/// The constraint ties TResult to the view model's DialogResult type.
	/// </summary>
	Task<TResult> ShowDialogAsync<TViewModel, TResult>(TViewModel viewModel)
		where TViewModel : IDialogViewModel<TResult>;

	Task ShowDialogAsync<TViewModel>(TViewModel viewModel)
		where TViewModel : IDialogViewModel;

	void ShowDialog<TViewModel, TResult>(TViewModel viewModel)
		where TViewModel : IDialogViewModel<TResult>;

	void ShowDialog<TViewModel>(TViewModel viewModel)
		where TViewModel : IDialogViewModel;

	void Close();
}

/// <summary>
/// Every dialog view model exposes a title, a message and a close command.
/// </summary>
public interface IDialogViewModel
{
	string Title { get; }
	string Message { get; }
	ICommand CloseCommand { get; }
}

public interface IDialogViewModel<TResult> : IDialogViewModel
{
	TResult DialogResult { get; }
}
