/*
 * Main page whose constructor only loads its XAML-defined layout.
 */
namespace Minevo.Apps.SupervisorMaui;

public partial class MainPage : ContentPage
{
	public MainPage() => InitializeComponent();
}
