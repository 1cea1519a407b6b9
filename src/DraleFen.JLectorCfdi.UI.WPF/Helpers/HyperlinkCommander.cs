/*
 * A Hyperlink whose click runs Command with a null parameter instead of the base click behaviour.
 */
using System.Windows.Documents;

namespace DraleFen.JLectorCfdi.UI.WPF.Helpers;

public class HyperlinkCommander : Hyperlink
{
	protected override void OnClick()
	{
		Command.Execute(null);
	}
}
