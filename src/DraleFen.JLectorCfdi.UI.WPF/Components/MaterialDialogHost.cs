/*
 * Shows dialog content and lets the caller await the answer. ShowDialogAsync sets DialogContent,
 * turns IsOpen on and awaits a TaskCompletionSource. CloseDialogCommand turns IsOpen off and
 * completes that source with the command parameter, so the caller gets whatever the closing
 * control passed. RelayCommand turns an Action into an ICommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraleFen.JLectorCfdi.UI.WPF.Components;

public class MaterialDialogHost : ContentControl
{
	private TaskCompletionSource<object?> _dialogTaskCompletionSource;

	public static readonly DependencyProperty IsOpenProperty =
		DependencyProperty.Register(
			nameof(IsOpen),
			typeof(bool),
			typeof(MaterialDialogHost),
			new PropertyMetadata(false));

	public static readonly DependencyProperty DialogContentProperty =
		DependencyProperty.Register(
			nameof(DialogContent),
			typeof(object),
			typeof(MaterialDialogHost),
			new PropertyMetadata(null));

	static MaterialDialogHost()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialDialogHost),
			new FrameworkPropertyMetadata(typeof(MaterialDialogHost)));
	}

	public MaterialDialogHost()
	{
		CloseDialogCommand = new RelayCommand<object>(CloseDialog);
	}

	public ICommand CloseDialogCommand { get; }

	public bool IsOpen
	{
		get => (bool)GetValue(IsOpenProperty);
		set => SetValue(IsOpenProperty, value);
	}

	public object DialogContent
	{
		get => GetValue(DialogContentProperty);
		set => SetValue(DialogContentProperty, value);
	}

	public async Task<object?> ShowDialogAsync(object content)
	{
		// Each call creates a fresh completion source, and CloseDialog completes only the newest
		// one.
		_dialogTaskCompletionSource = new TaskCompletionSource<object?>();
		DialogContent = content;
		IsOpen = true;
		return await _dialogTaskCompletionSource.Task;
	}

	private void CloseDialog(object? parameter)
	{
		IsOpen = false;
		// TrySetResult ignores a second close of the same dialog instead of throwing. The null
		// check covers a close before any dialog was shown.
		_dialogTaskCompletionSource?.TrySetResult(parameter);
	}
}

public class RelayCommand<T> : ICommand
{
	private readonly Action<T?> _execute;

	public event EventHandler? CanExecuteChanged;

	public RelayCommand(Action<T?> execute)
	{
		_execute = execute;
	}

	/// <summary>
	/// The command can always run, and CanExecuteChanged is never raised.
	/// </summary>
	public bool CanExecute(object? parameter) => true;

	/// <summary>
	/// For T=object any parameter passes. For other types a parameter of the wrong type throws
	/// InvalidCastException.
	/// </summary>
	public void Execute(object? parameter) => _execute((T?)parameter);
}
