namespace Minevo.Apps.ParentMaui;

public class App : Application
{
    // MainPage hides the bar of the NavigationPage it sits in.
    protected override Window CreateWindow(IActivationState? activationState) => new(new NavigationPage(new MainPage()));
}
