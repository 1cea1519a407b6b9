/*
 * A button that adds an icon, a text and a ripple effect that starts at the press point.
 * OnApplyTemplate looks up three template pieces: the ellipse "RippleEllipse", the element
 * "containerBorder" and the storyboard "RippleEffect". Only when all three are found does a left
 * press move the ellipse and play the storyboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Material.Icons;
using Ellipse = System.Windows.Shapes.Ellipse;

namespace DraleFen.JLectorCfdi.UI.WPF.Components;

public class MaterialButton : Button
{
	public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
		nameof(Icon), typeof(MaterialIconKind), typeof(MaterialButton),
		new PropertyMetadata(default(MaterialIconKind)));

	public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
		nameof(Text), typeof(string), typeof(MaterialButton),
		new PropertyMetadata(string.Empty));

	private Ellipse? _rippleEllipse;
	private FrameworkElement? _containerBorder;
	private Storyboard? _rippleAnimation;

	static MaterialButton()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialButton),
			new FrameworkPropertyMetadata(typeof(MaterialButton)));
	}

	public MaterialIconKind Icon
	{
		get => (MaterialIconKind)GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// Applying a template again would otherwise stack a second press handler. Removing a
		// handler that was never added does nothing.
		if (_rippleEllipse != null && _containerBorder != null)
		{
			PreviewMouseLeftButtonDown -= OnRippleMouseDown;
		}

		_rippleEllipse = GetTemplateChild("RippleEllipse") as Ellipse;
		_containerBorder = GetTemplateChild("containerBorder") as FrameworkElement;
		// A null Template or a missing resource key yields null, which turns the ripple off.
		_rippleAnimation = Template?.Resources["RippleEffect"] as Storyboard;

		if (_rippleEllipse != null && _containerBorder != null && _rippleAnimation != null)
		{
			// Uses the preview event because Button marks the plain mouse-down as handled, so a
			// normal handler would not run.
			PreviewMouseLeftButtonDown += OnRippleMouseDown;
		}
	}

	private void OnRippleMouseDown(object sender, MouseButtonEventArgs e)
	{
		if (_rippleEllipse != null && _containerBorder != null && _rippleAnimation != null)
		{
			var mousePosition = e.GetPosition(_containerBorder);

			// Centres the ellipse on the cursor. Example: a 40-wide ellipse pressed at X=100 gets
			// Left 80. Canvas.Left only takes effect if the ellipse sits inside a Canvas.
			Canvas.SetLeft(_rippleEllipse, mousePosition.X - (_rippleEllipse.Width / 2));
			Canvas.SetTop(_rippleEllipse, mousePosition.Y - (_rippleEllipse.Height / 2));

			_rippleAnimation.Begin(_rippleEllipse);
		}
	}
}
