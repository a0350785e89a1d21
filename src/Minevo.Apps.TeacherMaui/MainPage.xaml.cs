/*
 * Page defined by its XAML; its navigation bar is hidden when shown inside a NavigationPage.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Minevo.Apps.TeacherMaui.Components;

namespace Minevo.Apps.TeacherMaui;

public partial class MainPage : ContentPage
{
	public MainPage()
	{
		InitializeComponent();
		NavigationPage.SetHasNavigationBar(this, false);
	}
}
