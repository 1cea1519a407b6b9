/*
 * Provides three attached properties, Loaded, Unloaded and SelectionChanged, that let XAML bind an
 * ICommand to those events. Setting a property on an element subscribes a handler to the event.
 * That handler reads the property's current value when the event fires and executes it with a null
 * parameter. Because of this, a later change of the bound command takes effect without another
 * subscription.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

/// <summary>Runs a view model's command when an element is loaded or unloaded, or when its selection changes.</summary>
public static class EventCommands
{
	/// <summary>
	/// The handler is attached only when the old value is null, so replacing one command with
	/// another does not subscribe a second time. The element must be a FrameworkElement, or the
	/// cast throws.
	/// </summary>
	public static readonly DependencyProperty LoadedProperty = DependencyProperty.RegisterAttached(
		"Loaded", typeof(ICommand), typeof(EventCommands),
		new PropertyMetadata(null, (d, e) => { if (e.OldValue is null) ((FrameworkElement)d).Loaded += (s, _) => GetLoaded((DependencyObject)s)?.Execute(null); }));

	public static readonly DependencyProperty UnloadedProperty = DependencyProperty.RegisterAttached(
		"Unloaded", typeof(ICommand), typeof(EventCommands),
		new PropertyMetadata(null, (d, e) => { if (e.OldValue is null) ((FrameworkElement)d).Unloaded += (s, _) => GetUnloaded((DependencyObject)s)?.Execute(null); }));

	/// <summary>
	/// Only Selector controls can take this property. The SelectionChanged arguments are not passed
	/// on, and the command receives null.
	/// </summary>
	public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.RegisterAttached(
		"SelectionChanged", typeof(ICommand), typeof(EventCommands),
		new PropertyMetadata(null, (d, e) => { if (e.OldValue is null) ((Selector)d).SelectionChanged += (s, _) => GetSelectionChanged((DependencyObject)s)?.Execute(null); }));

	/// <summary>
	/// These Get/Set pairs follow the attached-property naming pattern, which XAML needs in order
	/// to resolve EventCommands.Loaded, EventCommands.Unloaded and EventCommands.SelectionChanged.
	/// </summary>
	public static ICommand? GetLoaded(DependencyObject element) => (ICommand?)element.GetValue(LoadedProperty);

	public static void SetLoaded(DependencyObject element, ICommand? value) => element.SetValue(LoadedProperty, value);

	public static ICommand? GetUnloaded(DependencyObject element) => (ICommand?)element.GetValue(UnloadedProperty);

	public static void SetUnloaded(DependencyObject element, ICommand? value) => element.SetValue(UnloadedProperty, value);

	public static ICommand? GetSelectionChanged(DependencyObject element) => (ICommand?)element.GetValue(SelectionChangedProperty);

	public static void SetSelectionChanged(DependencyObject element, ICommand? value) => element.SetValue(SelectionChangedProperty, value);
}
