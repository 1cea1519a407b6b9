using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace DraleFen.JLectorCfdi.UI.WPF.Navigation;

/// <summary>
/// Finds the view models by their class name among those registered in the application's host.
/// </summary>
public class ViewModelLocator
{
	public static ViewModelLocator Instance =>
		DraleFen.LectorCfdi.UI.WPF.App.AppHost!.Services.GetRequiredService<ViewModelLocator>();

	public ViewModelBase Find(string viewModelName)
	{
		// Matches the simple class name only. With two view models of one name, whichever GetTypes
		// lists first wins.
		Type viewModelType = Assembly.GetExecutingAssembly().GetTypes()
			.FirstOrDefault(type => type.Name == viewModelName && typeof(ViewModelBase).IsAssignableFrom(type))
			?? throw new InvalidOperationException($"No existe la vista {viewModelName}.");

		// The type must also be registered in the host, or GetRequiredService throws.
		return (ViewModelBase)DraleFen.LectorCfdi.UI.WPF.App.AppHost!.Services.GetRequiredService(viewModelType);
	}
}
