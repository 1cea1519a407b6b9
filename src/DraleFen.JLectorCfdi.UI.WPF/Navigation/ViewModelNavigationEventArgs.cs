/*
 * Carries the view model to navigate to and says whether it opens in the main window.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Navigation;

public class ViewModelNavigationEventArgs : EventArgs
{
	public bool IsNavigationOnMainWindow { get; init; }

	public required ViewModelBase ViewModel { get; init; }
}
