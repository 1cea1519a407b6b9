/*
 * Selects the visual style of a text field: Filled or Outlined.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Components;

public enum MaterialTextFieldVariant
{
	Filled,
	Outlined
}
