/*
 * Has no behaviour of its own; its whole look comes from the default style keyed to Card.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraleFen.JLectorCfdi.UI.WPF.Components;

internal class Card : ContentControl
{
	static Card()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
	}
}
