/*
 * Code-behind that only loads the view's XAML through InitializeComponent.
 */
namespace DraleFen.JLectorCfdi.UI.WPF.Views.About;

public partial class AboutView : UserControl
{
	public AboutView()
	{
		InitializeComponent();
	}
}
