/*
 * A TextBox that carries a label, helper text, error text, an error flag and a visual variant for
 * its template to show. It also keeps a read-only HasText flag, set when the template is applied
 * and after every text change. Template triggers can use this flag to react to empty versus filled
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Components;

public class MaterialTextField : TextBox
{
	public static readonly DependencyProperty LabelProperty =
			DependencyProperty.Register(
				nameof(Label),
				typeof(string),
				typeof(MaterialTextField),
				new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty HelperTextProperty =
		DependencyProperty.Register(
			nameof(HelperText),
			typeof(string),
			typeof(MaterialTextField),
			new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty ErrorTextProperty =
		DependencyProperty.Register(
			nameof(ErrorText),
			typeof(string),
			typeof(MaterialTextField),
			new PropertyMetadata(string.Empty));

	public static readonly DependencyProperty IsErrorProperty =
		DependencyProperty.Register(
			nameof(IsError),
			typeof(bool),
			typeof(MaterialTextField),
			new PropertyMetadata(false));

	/// <summary>
	/// Fields use the Filled look unless Variant is set.
	/// </summary>
	public static readonly DependencyProperty VariantProperty =
		DependencyProperty.Register(
			nameof(Variant),
			typeof(MaterialTextFieldVariant),
			typeof(MaterialTextField),
			new PropertyMetadata(MaterialTextFieldVariant.Filled));

	/// <summary>
	/// Registered read-only, so only this class can set it through the key. Bindings and styles can
	/// read HasTextProperty but cannot write it.
	/// </summary>
	private static readonly DependencyPropertyKey HasTextPropertyKey =
		DependencyProperty.RegisterReadOnly(
			nameof(HasText),
			typeof(bool),
			typeof(MaterialTextField),
			new PropertyMetadata(false));

	public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

	static MaterialTextField()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialTextField),
			new FrameworkPropertyMetadata(typeof(MaterialTextField)));
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		// Syncs the flag when the template is applied or reapplied. For example, an initial Text
		// of "abc" gives true.
		HasText = !string.IsNullOrEmpty(Text);
	}

	protected override void OnTextChanged(TextChangedEventArgs e)
	{
		base.OnTextChanged(e);
		// Null and empty both count as no text, but whitespace counts as text: " " gives true.
		HasText = !string.IsNullOrEmpty(Text);
	}

	public string Label
	{
		get => (string)GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	public string HelperText
	{
		get => (string)GetValue(HelperTextProperty);
		set => SetValue(HelperTextProperty, value);
	}

	public string ErrorText
	{
		get => (string)GetValue(ErrorTextProperty);
		set => SetValue(ErrorTextProperty, value);
	}

	public bool IsError
	{
		get => (bool)GetValue(IsErrorProperty);
		set => SetValue(IsErrorProperty, value);
	}

	public MaterialTextFieldVariant Variant
	{
		get => (MaterialTextFieldVariant)GetValue(VariantProperty);
		set => SetValue(VariantProperty, value);
	}

	public bool HasText
	{
		get => (bool)GetValue(HasTextProperty);
		private set => SetValue(HasTextPropertyKey, value);
	}
}
