/*
 * A side navigation bar built on ItemsControl. Each item is wrapped in a NavigationRailItem radio
 * button, and the bar offers header and footer slots plus a GroupName. Changing IsExpanded
 * animates Width toward MaxWidth, or toward 200 when MaxWidth is unset, and collapsing animates it
 * toward MinWidth. NavigationRailItem copies its checked state into a read-only IsActive flag that
 * styles can use.
 */
using Material.Icons;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DraleFen.JLectorCfdi.UI.WPF.Components;

public class NavigationRail : ItemsControl
{
	public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
		nameof(Header), typeof(object), typeof(NavigationRail), new PropertyMetadata(null));

	public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(
		nameof(HeaderTemplate), typeof(DataTemplate), typeof(NavigationRail), new PropertyMetadata(null));

	public static readonly DependencyProperty FooterProperty = DependencyProperty.Register(
		nameof(Footer), typeof(object), typeof(NavigationRail), new PropertyMetadata(null));

	public static readonly DependencyProperty FooterTemplateProperty = DependencyProperty.Register(
		nameof(FooterTemplate), typeof(DataTemplate), typeof(NavigationRail), new PropertyMetadata(null));

	public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
		nameof(GroupName), typeof(string), typeof(NavigationRail),
		new PropertyMetadata(string.Empty));

	/// <summary>
	/// Starts collapsed. Only real changes of the value trigger the width animation.
	/// </summary>
	public static readonly DependencyProperty IsExpandedProperty =
		DependencyProperty.Register(
			nameof(IsExpanded),
			typeof(bool),
			typeof(NavigationRail),
			new PropertyMetadata(false, OnIsExpandedChanged));

	static NavigationRail()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationRail),
			new FrameworkPropertyMetadata(typeof(NavigationRail)));
	}

	public object Header
	{
		get => GetValue(HeaderProperty);
		set => SetValue(HeaderProperty, value);
	}

	public DataTemplate HeaderTemplate
	{
		get => (DataTemplate)GetValue(HeaderTemplateProperty);
		set => SetValue(HeaderTemplateProperty, value);
	}

	public object Footer
	{
		get => GetValue(FooterProperty);
		set => SetValue(FooterProperty, value);
	}

	public DataTemplate FooterTemplate
	{
		get => (DataTemplate)GetValue(FooterTemplateProperty);
		set => SetValue(FooterTemplateProperty, value);
	}

	public string GroupName
	{
		get => (string)GetValue(GroupNameProperty);
		set => SetValue(GroupNameProperty, value);
	}

	/// <summary>
	/// Items that are already NavigationRailItem are used as they are. Any other item, such as a
	/// data object, gets a new container from GetContainerForItemOverride.
	/// </summary>
	protected override bool IsItemItsOwnContainerOverride(object item)
	{
		return item is NavigationRailItem;
	}

	protected override DependencyObject GetContainerForItemOverride()
	{
		return new NavigationRailItem();
	}

	public bool IsExpanded
	{
		get => (bool)GetValue(IsExpandedProperty);
		set => SetValue(IsExpandedProperty, value);
	}

	private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is NavigationRail control)
		{
			bool isExpanded = (bool)e.NewValue;
			control.AnimateWidth(isExpanded);
		}
	}

	private void AnimateWidth(bool isExpanded)
	{
		// Example: expanded with MaxWidth unset (infinity) gives 200, and MaxWidth 240 gives 240.
		// Collapsed with the default MinWidth gives 0.
		double targetWidth = isExpanded ? double.IsPositiveInfinity(MaxWidth) ? 200 : MaxWidth : MinWidth;

		// No From is set, so the animation starts from the current width. A toggle during the
		// animation therefore reverses smoothly from where the bar is.
		var animation = new DoubleAnimation
		{
			To = targetWidth,
			Duration = TimeSpan.FromSeconds(0.25),
			EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
		};

		// The default HoldEnd fill keeps the animated value, so setting Width directly later has
		// no visible effect while the animation holds.
		BeginAnimation(WidthProperty, animation);
	}
}

public class NavigationRailItem : RadioButton
{
	public static readonly DependencyProperty IconProperty =
			DependencyProperty.Register(
				nameof(Icon),
				typeof(MaterialIconKind),
				typeof(NavigationRailItem),
				new PropertyMetadata(default(MaterialIconKind)));

	/// <summary>
	/// The setter is protected and uses the key, so only this class and its subclasses can change
	/// IsActive.
	/// </summary>
	private static readonly DependencyPropertyKey IsActivePropertyKey =
		DependencyProperty.RegisterReadOnly(
			nameof(IsActive),
			typeof(bool),
			typeof(NavigationRailItem),
			new FrameworkPropertyMetadata(false));

	public static readonly DependencyProperty IsActiveProperty = IsActivePropertyKey.DependencyProperty;

	static NavigationRailItem()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationRailItem),
			new FrameworkPropertyMetadata(typeof(NavigationRailItem)));
	}

	public MaterialIconKind Icon
	{
		get => (MaterialIconKind)GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

	public bool IsActive
	{
		get => (bool)GetValue(IsActiveProperty);
		protected set => SetValue(IsActivePropertyKey, value);
	}

	/// <summary>
	/// IsActive follows IsChecked: true here and false on uncheck. An indeterminate (null) state
	/// calls neither method, so IsActive keeps its old value.
	/// </summary>
	protected override void OnChecked(RoutedEventArgs e)
	{
		base.OnChecked(e);
		IsActive = true;
	}

	protected override void OnUnchecked(RoutedEventArgs e)
	{
		base.OnUnchecked(e);
		IsActive = false;
	}
}
