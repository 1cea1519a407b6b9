/*
 * Contract for asynchronous navigation to a destination identified by string.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Navigation;

public interface INavigationService
{
	Task NavigateAsync(string destination);
}
