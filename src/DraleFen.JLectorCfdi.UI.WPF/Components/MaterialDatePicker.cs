/*
 * A DatePicker with a WatermarkText property. The text is copied by reflection into the non-public
 * Watermark property of the inner DatePickerTextBox. The copy happens when the template is applied
 * and again on every change of the text.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DraleFen.JLectorCfdi.UI.WPF.Components;

public class MaterialDatePicker : DatePicker
{
	public string WatermarkText
	{
		get => (string)GetValue(WatermarkTextProperty);
		set => SetValue(WatermarkTextProperty, value);
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		SetWatermark();
	}

	private static void OnWatermarkTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is MaterialDatePicker picker)
		{
			picker.SetWatermark();
		}
	}

	private void SetWatermark()
	{
		// Before the template is applied there is no PART_TextBox, so an early change is skipped;
		// OnApplyTemplate applies the value later.
		if (GetTemplateChild("PART_TextBox") is DatePickerTextBox textBox)
		{
			// Watermark es interna de DatePickerTextBox.
			var watermarkProperty = typeof(DatePickerTextBox).GetProperty("Watermark", BindingFlags.NonPublic | BindingFlags.Instance);
			// If reflection finds no such property, the null-conditional call leaves the watermark
			// unchanged.
			watermarkProperty?.SetValue(textBox, WatermarkText);
		}
	}

	public static readonly DependencyProperty WatermarkTextProperty =
		DependencyProperty.Register(
			nameof(WatermarkText),
			typeof(string),
			typeof(MaterialDatePicker),
			new PropertyMetadata("", OnWatermarkTextChanged)
		);
}
