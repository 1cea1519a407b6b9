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
		if (GetTemplateChild("PART_TextBox") is DatePickerTextBox textBox)
		{
			var watermarkProperty = typeof(DatePickerTextBox).GetProperty("Watermark");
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
